using System;

namespace ZALRIVO.Common.Ui.WindowsForms.Workarounds {
  /// <summary>
  /// Represents an object which can handle window messages.
  /// </summary>
  public interface IWindowMessageHandler {
    /// <summary>
    /// Handles a window message.
    /// </summary>
    /// <param name="hWnd">The handle of the window receiving the message.</param>
    /// <param name="messageId">The identifier of the message.</param>
    /// <param name="wParam">The first message parameter.</param>
    /// <param name="lParam">The second message parameter.</param>
    /// <param name="result">Gets filled with the result of the message.</param>
    /// <returns>true if the message has been handled, false otherwise.</returns>
    bool HandleWindowMessage(IntPtr hWnd, uint messageId, IntPtr wParam, IntPtr lParam, out IntPtr result);
  }
}
