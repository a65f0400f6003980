using System;
using System.Diagnostics.CodeAnalysis;

namespace ZALRIVO.Common.Editing.Actions {
	/// <summary>
	/// Wraps an existing <see cref="IAction{TContext}"/> and allows to insert custom handling code.
	/// By default, it reports 'Success' for the additional code and mirrors the actual action's <see cref="ActionResult"/>
	/// in the returned <see cref="ActionResult"/> value.
	/// The extension methods are only executed at the first DO - the inner action can be redone or undone but this will
	/// not execute the extension methods.
	/// </summary>
	public abstract class AbstractActionExtension<TContext> : AbstractAction<TContext> {
		/// <summary>
		/// Set by BeginDo when OnBeforeDo has already run, so the following DoInternal does not run
		/// it a second time.
		/// </summary>
		private bool skipNextOnBeforeDo;

		/// <summary>
		/// The contained modification - to be set by derived classes
		/// </summary>
		protected IAction<TContext> Action { get; private set; }

		/// <summary>
		/// Parameterless constructors, the action must be given as soon as known via BeginDo() and EndDo()
		/// </summary>
		protected AbstractActionExtension() {}

		/// <summary>
		/// Derived classes can be started by this, then the action must be specified via EndDo()
		/// </summary>
		protected ActionResult BeginDo(IActionManager<TContext> actionManager) {
			// BeginDo and EndDo only fit the parameterless constructor; with an action already set
			// both throw.
			if (Action != null) {
				throw new InvalidOperationException("Begin() can't be called, when there's already an action in place");
			}

			skipNextOnBeforeDo = true;

			return OnBeforeDo(actionManager);
		}

		protected void EndDo(IActionManager<TContext> actionManager, IAction<TContext> action) {
			if (Action != null) {
				throw new InvalidOperationException("End() can't be called, when there's already an action in place");
			}

			Action = action;
		}

		/// <summary>
		/// Only undoes a started BeginDo: OnAfterDo is called with the given result and the flag is
		/// reset; otherwise nothing happens.
		/// </summary>
		protected void CancelDo(IActionManager<TContext> actionManager, ActionResult actionResult) {
			if (skipNextOnBeforeDo) {
				// Call OnAfterDo to remove all temporary objects
				OnAfterDo(actionManager, actionResult);

				// Restore state for another usage
				skipNextOnBeforeDo = false;
			}
		}

		protected AbstractActionExtension(IAction<TContext> action) {
			if (action == null) {
				throw new ArgumentNullException();
			}

			Action = action;
		}

		[ExcludeFromCodeCoverage]
		public override string GetDescription(IActionManager<TContext> actionManager) {
			return Action.GetDescription(actionManager);
		}

		/// <summary>
		/// The flag is cleared whether or not it was set, so only a Do that immediately follows
		/// BeginDo skips OnBeforeDo.
		/// </summary>
		protected sealed override ActionResult DoInternal(IActionManager<TContext> actionManager) {
			// Only execute pre-actions this first time
			if (!skipNextOnBeforeDo) {
				var preActionResult = OnBeforeDo(actionManager);

				// Standard case: No problems
				if (preActionResult == ActionResult.Success) {
					// Continue
				} else {
					// -> Don't execute original action!
					return preActionResult;
				}
			}
			skipNextOnBeforeDo = false;

			switch (Action.State) {
				case ActionState.Pending:
				case ActionState.Reverted: {
						// Execute inner action
						var actionResult = Action.Do(actionManager);
						OnAfterDo(actionManager, actionResult);
						return actionResult;
					}

				// An inner action committed elsewhere is not run again, and the extension reports
				// Success.
				case ActionState.Committed: {
						// Inner action already executed - don't execute it again
						OnAfterDo(actionManager, ActionResult.Success);
						return ActionResult.Success;
					}

				// An inner action in Error is not run; OnAfterDo still runs so any temporary
				// objects can be cleaned up.
				default: {   // Error
						OnAfterDo(actionManager, ActionResult.Error);
						return ActionResult.Error;
					}
			}
		}

		/// <summary>
		/// If OnBeforeUndo fails, the inner action is not undone and its result is returned
		/// directly.
		/// </summary>
		protected sealed override ActionResult UndoInternal(IActionManager<TContext> actionManager) {
			var preResult = OnBeforeUndo(actionManager);
			if (preResult == ActionResult.Success) {
				var actionResult = Action.Undo(actionManager);
				OnAfterUndo(actionManager, actionResult);
				return actionResult;
			}
			return preResult;
		}

		/// <summary>
		/// Redo bypasses the state switch in DoInternal and calls the inner Redo directly.
		/// </summary>
		protected sealed override ActionResult RedoInternal(IActionManager<TContext> actionManager) {
			// Redo should work, even if there is issues with the Do()-phase.
			// Otherwise, the editing process can end up in an inconsistent/locked state.
			var preResult = OnBeforeRedo(actionManager);
			if (preResult == ActionResult.Success) {
				var actionResult = Action.Redo(actionManager);
				OnAfterRedo(actionManager, actionResult);
				return actionResult;
			}
			return preResult;
		}

		/// <summary>
		/// This method is called before <see cref="IAction.Do"/>..
		/// </summary>
		/// <returns>Success if the pre-procedure is successful, otherwise the result to report, in which case the action is not performed at all</returns>
		protected virtual ActionResult OnBeforeDo(IActionManager<TContext> actionManager) {
			return ActionResult.Success;
		}

		/// <summary>
		/// This is called after executing the action (Do, Redo).
		/// </summary>
		/// <param name="actionResult">The result type the action has finished with.</param>
		protected virtual ActionResult OnAfterDo(IActionManager<TContext> actionManager, ActionResult actionResult) {
			return ActionResult.Success;
		}

		protected virtual ActionResult OnBeforeUndo(IActionManager<TContext> actionManager) {
			return ActionResult.Success;
		}

		protected virtual ActionResult OnAfterUndo(IActionManager<TContext> actionManager, ActionResult actionResult) {
			return ActionResult.Success;
		}

		/// <summary>
		/// By default redo repeats the Do pre-step; override to run something different on redo.
		/// </summary>
		protected virtual ActionResult OnBeforeRedo(IActionManager<TContext> actionManager) {
			return OnBeforeDo(actionManager);
		}

		protected virtual ActionResult OnAfterRedo(IActionManager<TContext> actionManager, ActionResult actionResult) {
			return OnAfterDo(actionManager, actionResult);
		}
	}
}
