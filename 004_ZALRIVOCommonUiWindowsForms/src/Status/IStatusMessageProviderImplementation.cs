using System;

namespace ZALRIVO.Common.Ui.WindowsForms.Status {

  /// <summary>
  /// Represents an object which can provide status change information.
  /// </summary>
  public interface IStatusMessageProviderImplementation {
    
    /// <summary>
    /// Raised when the state of the control has changed.
    /// </summary>
    event EventHandler StatusInfoChanged;

    /// <summary>
    /// Returns the status information for a window control.
    /// </summary>
    /// <param name="info">The <see cref="StatusInfo"/> object.</param>
    /// <returns>True if status information have been provided.</returns>
    bool UpdateStatusInfo(out StatusInfo info);
    
  }

}
