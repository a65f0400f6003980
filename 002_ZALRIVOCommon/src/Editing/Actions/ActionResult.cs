namespace ZALRIVO.Common.Editing.Actions
{
  /// <summary>
  /// The result of an action operation (Do(), Redo(), Undo()).
  /// </summary>
  public enum ActionResult
  {
    /// <summary>
    /// The action was executed or reverted successfully.
    /// </summary>
    Success,

    /// <summary>
    /// The action execution failed. The corresponding action manager carries information about why it failed.
    /// </summary>
    Error,

    /// <summary>
    /// The action execution was skipped due to the nature of the action. This is not an error.
    /// </summary>
    Skipped,

    /// <summary>
    /// The action execution was canceled by an external trigger.
    /// </summary>
    Canceled
  }
}
