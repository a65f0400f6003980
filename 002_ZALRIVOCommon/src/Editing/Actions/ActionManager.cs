/*
 * Concrete action manager that adds saved-state tracking and undo/redo descriptions. OnSaved
 * records the current history index. ContainsUnsavedChanges compares that index with the current
 * one. The saved index is dropped once a new action discards the entries that contained it.
 */
using System;

namespace ZALRIVO.Common.Editing.Actions
{
	public class ActionManager<TContext> : AbstractActionManager<TContext>
	{
		public ActionManager(TContext context)
			: base(context)
		{
			// -1 matches the initial LastExecutedActionIndex, so a new manager reports no unsaved
			// changes.
			SavedActionIndex = -1;
		}

		protected override void OnRevertedActionsRemoved(bool emitChangedEvent)
		{
			// Example: saved at index 2 of 3 actions, then two undos, then a new action truncates
			// the list to 1 entry; 2 >= 1, so the saved state is unreachable and becomes null. A
			// value of -1 is never cleared.
			if ( SavedActionIndex >= 0 && SavedActionIndex >= Actions.Count )
			{
				SavedActionIndex = null;

				if ( emitChangedEvent )
				{
					EmitChanged();
				}
			}

			base.OnRevertedActionsRemoved(emitChangedEvent);
		}

		public bool ContainsUnsavedChanges
		{
			get
			{
				// If we don't have a saved state, everything is "unsaved"
				if ( SavedActionIndex == null )
					return true;

				// If we're currently not in the saved state, everything is "unsaved"
				if ( LastExecutedActionIndex != SavedActionIndex.Value )
					return true;

				return false;
			}
		}

		public void OnSaved()
		{
			var savedActionIndex = SavedActionIndex;
			// Changed fires only when the saved position actually moves.
			if ( savedActionIndex == null || savedActionIndex.Value != LastExecutedActionIndex )
			{
				SavedActionIndex = LastExecutedActionIndex;
				EmitChanged();
			}
		}

		public string UndoDescription
		{
			get
			{
				var action = GetAction(0);
				if ( action != null )
					return action.GetDescription(this);
				return null;
			}
		}

		public string RedoDescription
		{
			get
			{
				var action = GetAction(1);
				if ( action != null )
					return action.GetDescription(this);
				return null;
			}
		}

		protected int? SavedActionIndex { get; private set; }
	}
}
