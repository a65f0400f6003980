namespace ZALRIVO.Common.Helpers
{
  /// <summary>
  ///   This enumeration describes the different options for error recovery during <see cref="CopyFile"/>.
  /// </summary>
  public enum CopyFileErrorRecovery
  {
    /// <summary>
    ///   Assume the error is transitional and attempt to re-execute <see cref="CopyFile"/>
    /// </summary>
    Retry,

    /// <summary>
    ///   Abort this operation and return without taking further action.
    /// </summary>
    Abort,

    /// <summary>
    ///   Assume that the hadling was sucessful and return without taking further actions.
    /// </summary>
    /// <remarks>
    ///   Use this with caution. If you do use it, ensure that you have handled this eror correctly (e.g. by deleting a corrupt destination
    ///   file or something similar). Otherwise, a corrupt state can remain.
    /// </remarks>
    Success,

    /// <summary>
    ///   Pass the exception to the outside world.
    /// </summary>
    Throw
  }
}
