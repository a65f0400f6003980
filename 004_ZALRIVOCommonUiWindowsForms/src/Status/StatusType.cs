namespace ZALRIVO.Common.Ui.WindowsForms.Status {
  /// <summary>
  /// The type of a status message.
  /// </summary>
  public enum StatusType {
    /// <summary>
    /// None is the zero default, meaning no status message.
    /// </summary>
    None,
    Info,
    Warning,
    Error
  }
}
