/*
 * Base action contract exposing its current state and whether it can be reverted.
 */
namespace ZALRIVO.Common.Editing.Actions
{
  public interface IAction
  {
    ActionState State { get; }
    bool IsRevertable { get; }
  }
}
