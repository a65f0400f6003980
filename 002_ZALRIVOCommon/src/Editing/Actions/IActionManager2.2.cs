/*
 * Obsolete generic manager whose own type is a type parameter; it adds and runs actions and groups
 * them into transactions that are committed or rolled back.
 */
using System;

namespace ZALRIVO.Common.Editing.Actions
{
  [Obsolete]
  public interface IActionManager2<TActionManager, in TAction> : IActionManager2
    where TActionManager : IActionManager2<TActionManager, TAction>
    where TAction : IAction2
  {
    void AddAndExecuteAction(TAction action);
    void AddExecutedAction(TAction action);

    TActionManager BeginTransaction();
    void CommitTransaction(string description);
    void RollbackTransaction();
  }
}
