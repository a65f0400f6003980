/*
 * Obsolete generic action contract whose constraints make the action and manager types refer to
 * each other; it executes, redoes and reverts against a manager and exposes its transaction
 * manager.
 */
using System;

namespace ZALRIVO.Common.Editing.Actions
{
  [Obsolete]
  public interface IAction2<TActionManager, TAction> : IAction2
    where TActionManager : IActionManager2<TActionManager, TAction>
    where TAction : IAction2<TActionManager, TAction>

  {
    TActionManager Transaction { get; }

    ActionExecuteResult Execute(TActionManager actionManager);
    ActionExecuteResult Redo(TActionManager actionManager);
    void Revert(TActionManager actionManager);

    string GetDescription(TActionManager actionManager);
  }
}
