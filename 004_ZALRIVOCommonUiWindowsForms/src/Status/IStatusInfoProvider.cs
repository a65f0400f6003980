namespace ZALRIVO.Common.Ui.WindowsForms.Status {

  /// <summary>
  /// Represents an object which can provide status information objects for children status block objects.
  /// </summary>
  public interface IStatusInfoProvider {
    /// <summary>
    /// The provider that child status blocks query for their status message.
    /// </summary>
    IStatusMessageProviderImplementation StatusMessage { get; }
  }
}
