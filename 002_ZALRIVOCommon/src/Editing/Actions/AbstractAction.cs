using System;
using ZALRIVO.Common.Logging;
using System.Diagnostics.CodeAnalysis;

namespace ZALRIVO.Common.Editing.Actions {
	/// <summary>
	/// A base <see cref="IAction{TContext}"/> implementation
	/// that handles state management (transitions) transparently
	/// by allowing for state change only during Do() and Undo()
	/// invocations.
	/// </summary>
	public abstract class AbstractAction<TContext> : IAction<TContext> {
		/// <summary>
		/// Returns a description of the action, i.e. 'Delete File' or 'Set AccessCode', but never 'Undo Delete file' - it has
		/// to be the description of the action itself, not the undo action.
		/// </summary>
		public abstract string GetDescription(IActionManager<TContext> actionManager);

		/// <summary>
		/// Contains the actual (internal) logic of Do()
		/// </summary>
		protected abstract ActionResult DoInternal(IActionManager<TContext> actionManager);

		/// <summary>
		/// Contains the actual (internal) logic of Undo()
		/// </summary>
		protected abstract ActionResult UndoInternal(IActionManager<TContext> actionManager);

		protected AbstractAction() {
			State = ActionState.Pending; // I.E. Not yet executed
		}

		protected AbstractAction(ActionState initialState) {
			State = initialState;
		}

		/// <summary>
		/// The current state of this action (current at the time the property is read)
		/// </summary>
		public ActionState State { get; private set; }

		/// <summary>
		/// Returns true only if the action can be reverted. Check this before reverting as it can be overridden as required.
		/// (<see cref="State"/> == <see cref="ActionState.Committed"/>)
		/// </summary>
		public virtual bool IsRevertable {
			get {
				return State == ActionState.Committed;
			}
		}

		/// <summary>
		/// Exceptions from DoInternal are logged and turned into Error; callers only ever see a
		/// result, never an exception.
		/// </summary>
		public ActionResult Do(IActionManager<TContext> actionManager) {
			try {
				var result = ActionResult.Success;

				switch (State) {
					case ActionState.Pending:
						result = DoInternal(actionManager);

						break;

					// A reverted action goes through RedoInternal, which derived types can
					// override; by default it reruns DoInternal.
					case ActionState.Reverted:
						result = RedoInternal(actionManager);

						break;

					// Thrown here but caught below, so a second Do on a committed action returns
					// Error and leaves the action in Error state.
					case ActionState.Committed:
						throw new InvalidOperationException("Action in committed state can't be executed");

					case ActionState.Error:
						throw new InvalidOperationException("Action in error state can't be executed");

					default:
						throw new ActionException(
							ActionException.INVALID_ACTION_STATE); // Cannot Do from a state that is not (Pending or Reverted)
				}

				switch (result) {
					case ActionResult.Success:
						State = ActionState.Committed;
						break;
					case ActionResult.Error:
						State = ActionState.Error;
						break;
					// Skipped and Canceled still count as committed, so the action becomes
					// undoable afterwards.
					case ActionResult.Skipped:
					case ActionResult.Canceled:
						State = ActionState.Committed;
						break;
					default:
						throw new ActionException(ActionException.INVALID_ACTION_RESULT);
				}

				return result;
			}
			catch (Exception ex) {
				ZALRIVO.Common.Logging.Logger.Error(ex, "Exception on {0}.Do(): {1}", GetType().Name, ex.Message);
				State = ActionState.Error;
			}

			return ActionResult.Error;
		}

		public ActionResult Redo(IActionManager<TContext> actionManager) {
			return Do(actionManager);
		}

		/// <summary>
		/// Only Committed actions may be undone; any other state is logged, the action moves to
		/// Error, and Error is returned.
		/// </summary>
		public ActionResult Undo(IActionManager<TContext> actionManager) {
			try {
				var stateTransition = State;

				if (stateTransition == ActionState.Committed) {
					// Is revertable?

					if (!IsRevertable) {
						throw new InvalidOperationException(
							"Revert cannot be called on a nonrevertable action."); // Shouldn't generally occur. Only to guard against developer error.
					}
					var result = UndoInternal(actionManager);

					switch (result) {
						case ActionResult.Success:
						case ActionResult.Skipped:
							State = ActionState.Reverted;
							break;
						case ActionResult.Error:
							State = ActionState.Error;
							break;
						// A canceled undo leaves the action committed, so it can be undone again
						// later.
						case ActionResult.Canceled:
							// Stays Committed
							break;
						default:
							// An unknown result leaves the state unchanged but is still returned
							// to the caller.
							Logger.ProgrammingError("Invalid ActionResult '{0}' returned by {1}.UndoInternal()",
								result, this.GetType().Name);
							break;
					}

					return result;
				} else {
					throw new InvalidOperationException(string.Format("Action in state '{0}' can't be reverted", State));
				}
			}
			catch (Exception ex) {
				ZALRIVO.Common.Logging.Logger.Error(ex, "Exception in {0}.Undo(): {1}", GetType().Name, ex.Message);
				State = ActionState.Error;
			}

			return ActionResult.Error;
		}

		protected virtual ActionResult RedoInternal(IActionManager<TContext> actionManager) {
			return DoInternal(actionManager);
		}
	}
}
