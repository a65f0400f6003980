using System;

namespace ZALRIVO.Common.Ui.WindowsForms
{
  /// <summary>
  /// Process-wide UI requests, like ApplicationBroadcast; subscribers must unsubscribe themselves.
  /// </summary>
  public static class UiBroadcast
  {
    public static event EventHandler FinishEditingRequest;

    public static void RequestFinishEditing()
    {
      EventHandler finishEditingRequest = FinishEditingRequest;
      if (finishEditingRequest != null)
      {
        finishEditingRequest(null, EventArgs.Empty);
      }
    }
  }
}
