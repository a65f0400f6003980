namespace ZALRIVO.Common
{
  /// <summary>
  /// Provides functions to show dialogs in the user interface from code in the functional interface.
  /// </summary>
  public interface IDialog
  {
    /// <summary>
    /// The message is a format string filled from the parameters.
    /// </summary>
    void ShowError(string title, string messageFormat, params object[] parameters);
  }
}
