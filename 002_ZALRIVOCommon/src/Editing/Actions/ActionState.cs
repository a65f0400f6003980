/*
 * Lifecycle states an action reports through its State property.
 */
namespace ZALRIVO.Common.Editing.Actions
{
  public enum ActionState
  {
    Pending,
    Reverted,
    Committed,
    Error
  }
}
