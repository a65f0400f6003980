/*
 * Nested action manager used during a transaction: actions added to it run at once and build up in
 * its own history. Commit packs the executed actions into one Committed action, or a single
 * unwrapped one, and hands it to the parent, which records it as already done or runs it if it is
 * still Pending. Rollback undoes this manager's history. Dispose before commit makes the parent
 * roll the transaction back. State goes from Pending to Committed on either form of Commit.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.Common.Helpers;

namespace ZALRIVO.Common.Editing.Actions
{
	public class Transaction<TContext> : AbstractActionManager<TContext>, ITransaction<TContext>, IActionManager<TContext>
	{
		private readonly IActionManager<TContext> actionManager;

		public ActionState State { get; private set; }

		public Transaction(IActionManager<TContext> actionManager, TContext context)
			: base(context)
		{
			this.actionManager = actionManager;
			State = ActionState.Pending;
		}

		public Transaction(IActionManager<TContext> actionManager, TContext context, Dictionary<Type, object> contextObjects)
			: base(context, contextObjects)
		{
			this.actionManager = actionManager;
			State = ActionState.Pending;
		}

		private IEnumerable<IAction<TContext>> EnumerateActions()
		{
			foreach (var action in Actions)
			{
				// Stop at the first uncommitted action. This can happen, when in a transaction an undo is called,
				// after details of the action have already been undone in another action manager.
				if ( action.State != ActionState.Committed )
				{
					yield break;
				}

				yield return action;
			}
		}

		public virtual void Commit(IActionManager<TContext> parentActionManager, string description)
		{
			// An index of -1 means no executed action remains; marking the transaction Committed
			// first keeps Dispose from rolling it back through the parent.
			if (LastExecutedActionIndex < 0)
			{
				State = ActionState.Committed;

				// We don't have anything to commit - just revert and get out
				Rollback();
				return;
			}

			// The sub-actions have already run here, so a Committed action is only recorded in the
			// parent, while a Pending one is executed there.
			var action = CreateCombinedAction(description);
			if (action != null)
			{
				if (action.State == ActionState.Pending)
				{
					parentActionManager.AddAndExecuteAction(action);
				}
				else
				{
					parentActionManager.AddExecutedAction(action);
				}
			}

			State = ActionState.Committed;
		}

		protected virtual IAction<TContext> CreateCombinedAction(string description)
		{
			return CombinedAction<TContext>.CreateIfRequired(ActionState.Committed, description, EnumerateActions());
		}

		public void Commit(IActionManager<TContext> parentActionManager, string description, Func<IAction<TContext>, IAction<TContext>> createSurroundingActionFunc)
		{
			if (LastExecutedActionIndex < 0)
			{
				State = ActionState.Committed;

				// We don't have anything to commit - just revert and get out
				Rollback();
				return;
			}

			var tempAction = CreateCombinedAction(description);
			if (tempAction != null)
			{
				// A null from the wrapper falls back to the combined action. A new Pending wrapper
				// is executed by the parent; anything else is recorded as already done.
				var action = createSurroundingActionFunc(tempAction) ?? tempAction;
				if (action != tempAction && action.State == ActionState.Pending)
				{
					parentActionManager.AddAndExecuteAction(action);
				}
				else
				{
					parentActionManager.AddExecutedAction(action);
				}
			}

			State = ActionState.Committed;
		}

		public virtual void Rollback()
		{
			// Undoes from the newest action backwards until CanUndo turns false.
			while (CanUndo)
			{
				Undo();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if ( disposing )
			{
				// The parent's RollbackTransaction clears its active transaction and then calls
				// Rollback on it.
				if ( State != ActionState.Committed )
					actionManager.RollbackTransaction();
			}

			base.Dispose(disposing);
		}
	}
}
