/*
 * Manages undo and redo of actions within a context and groups actions into transactions.
 * BeginTransaction returns a manager for the new transaction, which is closed later by
 * CommitTransaction or RollbackTransaction. Actions are either executed by the manager or
 * registered after running elsewhere, and failures are recorded as the last error.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Editing.Actions
{
  public interface IActionManager<TContext> : IDisposable
  {
    TContext Context { get; }
    TSpecificContext GetContext<TSpecificContext>(bool throwException = false);

    bool CanUndo { get; }
    bool CanRedo { get; }

    void Undo();
    void Redo();

    IActionManager<TContext> BeginTransaction();

    IActionManager<TContext> BeginTransaction<TTransaction>(Func<IActionManager<TContext>, TContext, Dictionary<Type, object>, TTransaction> createTransactionFunction)
      where TTransaction : ITransaction<TContext>;
    void CommitTransaction(string description);
    void CommitTransaction(string description, Func<IAction<TContext>, IAction<TContext>> createSurroundingActionFunc);
    void RollbackTransaction();

    ActionResult AddAndExecuteAction(IAction<TContext> action);
    void AddExecutedAction(IAction<TContext> action);

    ActionErrorInfo LastError { get; }

    void SetError(IAction action, ActionErrorInfo errorInfo);
  }
}
