namespace ZALRIVO.Common.Events
{
  /// <summary>
  /// The behavior of the event accumulator.
  /// </summary>
  public enum EventAccumulatorMode
  {
    /// <summary>
    /// Events are emitted immediately.
    /// </summary>
    Emit,

    /// <summary>
    /// Events are accumulated to be emitted at a later point in time.
    /// </summary>
    Accumulate,

    /// <summary>
    /// Events are ignored.
    /// </summary>
    Ignore
  }
}
