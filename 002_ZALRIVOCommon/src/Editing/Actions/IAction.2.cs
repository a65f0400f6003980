/*
 * Extends an action with context-typed Do, Redo and Undo steps, each run against an action manager
 * and returning a result.
 */
namespace ZALRIVO.Common.Editing.Actions
{
  public interface IAction<TContext> : IAction
  {
    ActionResult Do(IActionManager<TContext> actionManager);
    ActionResult Redo(IActionManager<TContext> actionManager);
    ActionResult Undo(IActionManager<TContext> actionManager);

    string GetDescription(IActionManager<TContext> actionManager);
  }
}
