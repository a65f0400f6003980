/*
 * A transaction is itself an action manager; it is committed into another manager with a
 * description, optionally wrapped in a surrounding action, or rolled back.
 */
using System;

namespace ZALRIVO.Common.Editing.Actions
{
  public interface ITransaction<TContext> : IActionManager<TContext>, IDisposable
  {
    void Commit(IActionManager<TContext> actionManager, string description);
    void Commit(IActionManager<TContext> actionManager, string description, Func<IAction<TContext>, IAction<TContext>> createSurroundingActionFunc);
    void Rollback();
  }
}
