/*
 * Base for an action built from sub-actions that a subclass runs one by one through
 * AddAndExecuteAction while it executes. Sub-actions are kept in order and then replayed as a
 * group. Do and Redo walk them forward, and Undo walks them backward. Each walk stops at the first
 * result that isn't Success and returns that result.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ZALRIVO.Common.Logging;

namespace ZALRIVO.Common.Editing.Actions
{
	public abstract class AbstractCombinedAction<TContext> : AbstractAction<TContext>
	{
		private readonly List<IAction<TContext>> actions = new List<IAction<TContext>>();

		protected AbstractCombinedAction()
		{
		}

		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1"), SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		protected ActionResult AddAndExecuteAction(IActionManager<TContext> actionManager, IAction<TContext> action)
		{
			// The sub-action runs at once; every result other than Skipped, including Error, is
			// recorded and later replayed or undone with the rest.
			var result = action.Do(actionManager);
			if (result != ActionResult.Skipped)
			{
				actions.Add(action);
			}
			return result;
		}

		protected override ActionResult DoInternal(IActionManager<TContext> actionManager)
		{
			// Stops at the first result that isn't Success, leaving the later sub-actions
			// unexecuted.
			foreach (var innerAction in actions)
			{
				switch(innerAction.Do(actionManager))
				{
					case ActionResult.Success: break;
					case ActionResult.Skipped: return ActionResult.Skipped;
					case ActionResult.Error: return ActionResult.Error;
					default:
						Logger.Tsnbp("Invalid enum value");
						return ActionResult.Error;
				}
			}
			return ActionResult.Success;
		}

		protected override ActionResult RedoInternal(IActionManager<TContext> actionManager)
		{
			foreach (var innerAction in actions)
			{
				// Redo runs Redo on each sub-action, in the original order.
				switch (innerAction.Redo(actionManager))
				{
					case ActionResult.Success: break;
					case ActionResult.Skipped: return ActionResult.Skipped;
					case ActionResult.Error: return ActionResult.Error;
					default:
						Logger.Tsnbp("Invalid enum value");
						return ActionResult.Error;
				}
			}
			return ActionResult.Success;
		}

		protected override ActionResult UndoInternal(IActionManager<TContext> actionManager)
		{
			// Select(a => a) makes Reverse bind to the LINQ operator rather than to
			// List<T>.Reverse, which would reverse the stored list in place. Sub-actions A, B, C
			// are undone as C, B, A.
			foreach (var innerAction in actions.Select(a => a).Reverse())
			{
				switch (innerAction.Undo(actionManager))
				{
					case ActionResult.Success: break;
					case ActionResult.Skipped: return ActionResult.Skipped;
					case ActionResult.Error: return ActionResult.Error;
					default:
						Logger.Tsnbp("Invalid enum value");
						return ActionResult.Error;
				}
			}
			return ActionResult.Success;
		}

		protected bool HasSubActions
		{
			get
			{
				return actions.Count > 0;
			}
		}

		/// <summary>
		/// Yields one element at a time, so callers cannot reach or change the underlying list.
		/// </summary>
		protected IEnumerable<IAction<TContext>> EnumerateActions()
		{
			foreach (var action in actions)
			{
				yield return action;
			}
		}
	}
}
