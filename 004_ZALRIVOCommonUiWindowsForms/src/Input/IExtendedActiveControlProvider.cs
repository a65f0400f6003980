using System.Windows.Forms;

namespace ZALRIVO.Common.Ui.WindowsForms.Input {
  /// <summary>
  /// Represents an object which can provide access to <see cref="Control"/> objects.
  /// </summary>
  public interface IExtendedActiveControlProvider {
    /// <summary>
    /// Returns the most nested active <see cref="Control"/>.
    /// </summary>
    /// <returns>The most nested active <see cref="Control"/>.</returns>
    Control GetActiveControl();
  }
}
