/*
 * Keeps a linear undo history: actions are run or recorded, and an index marks the last one that
 * is in effect. AddAndExecuteAction runs an action's Do and records it on Success, while
 * AddExecutedAction only records an action that has already run. Undo and Redo call the action at
 * or after the index and move the index one step on Success. Recording a new action drops any
 * undone tail. Context objects are looked up by exact type before the main context. At most one
 * nested Transaction may be open; it collects actions and is later committed into, or rolled back
 * from, this manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ZALRIVO.Common.Events;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Logging;

namespace ZALRIVO.Common.Editing.Actions
{
	public abstract class AbstractActionManager<TContext> : AbstractDisposable, IActionManager<TContext>
	{
		public event EventHandler<AddedEventArgs<IAction<TContext>>> Added;
		public event EventHandler Changed;
		/// <summary>
		/// Entries after LastExecutedActionIndex are undone steps kept for redo; the index is -1
		/// when nothing is in effect. For example, with 3 actions and index 1, Undo targets
		/// Actions[1] and Redo targets Actions[2].
		/// </summary>
		protected List<IAction<TContext>> Actions { get; private set;}
		protected int LastExecutedActionIndex { get; private set; }
		/// <summary>
		/// Non-null only between BeginTransaction and the matching commit or rollback.
		/// </summary>
		protected ITransaction<TContext> Transaction { get; private set; }

		protected AbstractActionManager(TContext context) :
			this(context, null)
		{
		}

		protected AbstractActionManager(TContext context, Dictionary<Type, object> contextObjects)
		{
			Context = context;
			Actions = new List<IAction<TContext>>();
			LastExecutedActionIndex = -1;
			this.contextObjects = contextObjects;
		}

		public TContext Context { get; private set; }
		/// <summary>
		/// Keyed by exact Type and may be null when the constructor got none; Add and Remove go
		/// through DictionaryHelper and keep whatever dictionary it returns.
		/// </summary>
		private Dictionary<Type, object> contextObjects;

		public void AddContext(Type type, object contextObject)
		{
			// IsInstanceOfType returns false for null, so a null contextObject is also rejected
			// here.
			if (!type.IsInstanceOfType(contextObject))
				throw new ArgumentException("contextObject must be an instance of the specified type", "contextObject");

			contextObjects = DictionaryHelper.Add(contextObjects, type, contextObject);
		}

		public void RemoveContext(Type type)
		{
			contextObjects = DictionaryHelper.Remove(contextObjects, type);
		}

		public virtual TSpecificContext GetContext<TSpecificContext>(bool throwException = false)
		{
			var type = typeof(TSpecificContext);

			// Try the context objects first
			object contextObject;
			if (contextObjects.GetCount() > 0 && DictionaryHelper.TryGetValue(contextObjects, type, out contextObject))
				return (TSpecificContext)contextObject;

			// Check whether the context is directly of the requested type
			if ( Context is TSpecificContext )
				return (TSpecificContext)(object)Context;

			if ( throwException )
				throw new ActionException(ActionException.REQUESTED_CONTEXT_DOESNT_EXIST);

			// The logger is looked up only when the missing type isn't ILogger; otherwise a failed
			// ILogger lookup would ask for ILogger again and recurse without end.
			var logger = type != typeof(ILogger) ? GetContext<ILogger>(false) : null;
			if ( logger != null )
				logger.ProgrammingError("The ActionManager doesn't have a context object of type '{0}'", type.Name);
			else
				Logger.ProgrammingError("The ActionManager doesn't have a context object of type '{0}'", type.Name);

			// Reached only when throwException is false; reference types yield null.
			return default(TSpecificContext);
		}

		protected IAction<TContext> GetAction(int relativeIndex)
		{
			// relativeIndex 0 picks the undo candidate and 1 the redo candidate; an out-of-range
			// index gives null rather than throwing.
			var index = LastExecutedActionIndex + relativeIndex;
			if (index >= 0 && index < Actions.Count)
				return Actions[index];
			return null;
		}

		public bool CanUndo
		{
			get
			{
				var action = GetAction(0);
				// A non-revertable action at the index blocks undo of itself and of everything
				// before it.
				return action != null && action.IsRevertable;
			}
		}

		public bool CanRedo
		{
			get
			{
				// Counts the undone entries past the index; unlike CanUndo, it does not check
				// IsRevertable.
				var redoActionCount = Actions.Count - (LastExecutedActionIndex + 1);
				if ( redoActionCount > 0 )
					return true;
				return false;
			}
		}

		public void Undo()
		{
			var action = GetAction(0);
			if ( action != null )
			{
				// Cleared so that an error left by an earlier call isn't logged for this one; the
				// action fills it through SetError.
				LastError = null;
				var result = action.Undo(this);
				switch ( result )
				{
					case ActionResult.Success:
						// Only Success moves the index and raises Changed; Error and Skipped leave
						// the history where it was.
						LastExecutedActionIndex--;
						EmitChanged();
						break;

					case ActionResult.Error:
						if ( LastError != null )
							Logger.Error("{0}.Undo() returned error [{1}]: {2}", action.GetType().Name, LastError.Code, LastError.Message);
						else
							Logger.Error("{0}.Undo() returned '{1}'. No details available", action.GetType().Name, result);
						break;

					case ActionResult.Skipped:
						Logger.ProgrammingError("{0}.Undo() shouldn't return '{1}'", action.GetType().Name, result);
						break;

					default:
						Logger.ProgrammingError("{0}.Undo() returned invalid result '{1}'", action.GetType().Name, result);
						break;
				}
			}
		}

		public void Redo()
		{
			var action = GetAction(1);
			if ( action != null )
			{
				LastError = null;
				var result = action.Redo(this);
				switch ( result )
				{
					case ActionResult.Success:
						LastExecutedActionIndex++;
						EmitChanged();
						break;

					case ActionResult.Error:
						if ( LastError != null )
							Logger.Error("{0}.Redo() returned error [{1}]: {2}", action.GetType().Name, LastError.Code, LastError.Message);
						else
							Logger.Error("{0}.Redo() returned '{1}'. No details available", action.GetType().Name, result);
						break;

					case ActionResult.Skipped:
						Logger.ProgrammingError("{0}.Redo() shouldn't return '{1}'", action.GetType().Name, result);
						break;

					default:
						Logger.ProgrammingError("{0}.Redo() returned invalid result '{1}'", action.GetType().Name, result);
						break;
				}
			}
		}

		public ActionResult AddAndExecuteAction(IAction<TContext> action)
		{
			Debug.Assert(action != null);

			try
			{
				LastError = null;
				var result = action.Do(this);
				switch ( result )
				{
					case ActionResult.Success:
						// Only successful actions enter the history; a Skipped action leaves no
						// trace and is not logged.
						AddExecutedAction(action);
						break;

					case ActionResult.Error:
						if ( LastError != null )
							Logger.Error("{0}.Do() returned [{1}]: {2}", action.GetType().Name, LastError.Code, LastError.Message);
						else
							Logger.Error("{0}.Do() returned '{1}'. No details available", action.GetType().Name, result);
						break;

					case ActionResult.Skipped:
						break;

					default:
						Logger.ProgrammingError("{0}.Do() returned invalid result '{1}'", action.GetType().Name, result);
						break;
				}

				return result;
			}
			catch (Exception ex)
			{
				// Exceptions from Do, from AddExecutedAction or from event handling reach the
				// caller as Error instead of propagating.
				Logger.Error(ex, "Exception during action execution");
				return ActionResult.Error;
			}
		}

		public void AddExecutedAction(IAction<TContext> action)
		{
			Debug.Assert(action != null);

			// Recording after an undo discards the redo tail: with 4 actions and index 1,
			// RemoveRange(2, 2) drops two entries, and the new action then becomes index 2.
			var currentRedoCount = Actions.Count - (LastExecutedActionIndex + 1);
			if (currentRedoCount > 0)
			{
				Actions.RemoveRange(LastExecutedActionIndex + 1, currentRedoCount);

				// Called after the removal and before Add, so overrides see the truncated count;
				// false because Changed is raised below in any case.
				OnRevertedActionsRemoved(false);
			}

			Actions.Add(action);
			LastExecutedActionIndex++;

			EmitAdded(action);

			EmitChanged();
		}

		public ActionErrorInfo LastError { get; private set; }

		/// <summary>
		/// Actions call this during Do, Undo or Redo; the manager reads LastError only to add
		/// detail to the log when the result is Error.
		/// </summary>
		public void SetError(IAction action, ActionErrorInfo errorInfo)
		{
			LastError = errorInfo;
		}

		protected void EmitAdded(IAction<TContext> action)
		{
			// The handler is copied to a local before the null check so the check and the call use
			// the same delegate; subscriber exceptions are logged and swallowed, so the history
			// change already applied stands.
			var handler = Added;
			if (handler != null)
			{
				try
				{
					handler(this, new AddedEventArgs<IAction<TContext>>(action));
				}
				catch (Exception ex)
				{
					Logger.Error(ex, "Event handler for ActionManager.Added threw an exception");
				}
			}
		}

		protected void EmitChanged()
		{
			var handler = Changed;
			if ( handler != null )
			{
				try
				{
					handler(this, EventArgs.Empty);
				}
				catch (Exception ex)
				{
					Logger.Error(ex, "Event handler for ActionManager.Changed threw an exception");
				}
			}
		}

		protected virtual void OnRevertedActionsRemoved(bool emitChangedEvent)
		{
		}

		public IActionManager<TContext> BeginTransaction()
		{
			if (Transaction != null)
			{
				throw new ActionException(ActionException.MULTIPLE_TRANSACTIONS_ERROR);
			}

			// The transaction is itself an action manager, given this manager as its parent and
			// the current context objects.
			Transaction = new Transaction<TContext>(this, Context, contextObjects);
			return Transaction;
		}

		public IActionManager<TContext> BeginTransaction<TTransaction>(Func<IActionManager<TContext>, TContext, Dictionary<Type, object>, TTransaction> createTransactionFunction) where TTransaction : ITransaction<TContext>
		{
			if (Transaction != null)
			{
				throw new ActionException(ActionException.MULTIPLE_TRANSACTIONS_ERROR);
			}

			if (createTransactionFunction == null)
			{
				throw new ArgumentNullException("createTransactionFunction");
			}

			Transaction = createTransactionFunction(this, Context, contextObjects);
			return Transaction;
		}

		public void CommitTransaction(string description)
		{
			var transaction = Transaction;
			if (transaction == null)
			{
				throw new ActionException(ActionException.NO_ACTIVE_TRANSACTION);
			}

			// Cleared before Commit so that a new transaction can begin afterwards, even if Commit
			// throws.
			Transaction = null;
			transaction.Commit(this, description);
		}

		public void CommitTransaction(string description, Func<IAction<TContext>, IAction<TContext>> createSurroundingActionFunc)
		{
			var transaction = Transaction;
			if (transaction == null)
			{
				throw new ActionException(ActionException.NO_ACTIVE_TRANSACTION);
			}

			Transaction = null;
			transaction.Commit(this, description, createSurroundingActionFunc);
		}

		public void RollbackTransaction()
		{
			var transaction = Transaction;
			if (transaction == null)
			{
				throw new ActionException(ActionException.NO_ACTIVE_TRANSACTION);
			}

			Transaction = null;
			transaction.Rollback();
		}

		protected override void Dispose(bool disposing)
		{
			if ( disposing )
			{
				// An open transaction is rolled back on dispose, which undoes the actions it had
				// executed.
				var transaction = Transaction;
				if ( transaction != null )
				{
					Transaction = null;
					transaction.Rollback();
				}
			}
		}
	}
}
