/*
 * Fixed group of actions treated as one undo step and described by a single text. Do runs the
 * inner actions in order, and Undo runs them in reverse. Either walk stops at the first result
 * that isn't Success. CreateIfRequired avoids wrapping when there are fewer than two actions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ZALRIVO.Common.Logging;

namespace ZALRIVO.Common.Editing.Actions
{
	public class CombinedAction<TContext> : AbstractAction<TContext>
	{
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "2")]
		public static IAction<TContext> CreateIfRequired(ActionState initialState, string description, IEnumerable<IAction<TContext>> actions)
		{
			// One action is returned unchanged, with initialState and description ignored; an
			// empty sequence yields null.
			var innerActions = actions.ToArray();
			var actionCount = innerActions.Length;
			if (actionCount > 1)
				return new CombinedAction<TContext>(initialState, description, innerActions);

			if (actionCount > 0)
				return innerActions[0];

			return null;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "2")]
		public CombinedAction(ActionState initialState, string description, IEnumerable<IAction<TContext>> actions)
			: base(initialState)
		{
			this.description = description;
			// ToArray takes a snapshot, so later changes to the source sequence don't affect this
			// action.
			this.actions = actions.ToArray();
		}

		[SuppressMessage("Microsoft.Usage", "CA2237")]
		[ExcludeFromCodeCoverage]
		public override string GetDescription(IActionManager<TContext> actionManager)
		{
			return description;
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		protected override ActionResult DoInternal(IActionManager<TContext> actionManager)
		{
			// Example: with A, B, C, if B returns Skipped, C is not run and Skipped is returned.
			foreach (var action in actions)
			{
				switch(action.Do(actionManager))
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

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		protected override ActionResult UndoInternal(IActionManager<TContext> actionManager)
		{
			// Undo runs newest first, so C, B, A; a failure leaves the earlier actions still
			// applied.
			foreach (var action in actions.Reverse())
			{
				switch(action.Undo(actionManager))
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

		private readonly string description;
		private readonly IAction<TContext>[] actions;
	}
}
