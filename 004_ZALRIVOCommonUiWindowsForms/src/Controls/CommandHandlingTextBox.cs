/*
 * Wires the standard edit commands (cut, copy, paste, delete, select all) to a Windows Forms text
 * box through a command handler table. The constructor looks up each command's numeric id by name
 * and registers an update callback and an execute callback for every id it gets back as nonzero.
 * The resulting table is exposed through Commands. The shared update callback marks each command
 * enabled, and each execute callback acts on the box's own text and selection and reports the
 * command as handled.
 */
using ZALRIVO.Common.Ui.Commands;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls
{
	/// <summary>
	/// Provides ICommandHandler support for a <see cref="System.Windows.Forms.TextBox"/>.
	/// </summary>
	public class CommandHandlingTextBox : System.Windows.Forms.TextBox, ICommandHandler
	{
		public ICommandHandlerImplementation Commands { get; private set; }

		/// <summary>
		/// Yields the sub-handlers.
		/// </summary>
		public System.Collections.Generic.IEnumerable<ICommandHandler> EnumerateSubCommandHandlers()
		{
			// The text box has no nested handlers, so the enumeration is always empty.
			yield break;
		}

		public CommandHandlingTextBox()
		{
			var commands = new CommandHandlerImplementation();
			{
				uint commandId;

				// A zero id is skipped, so no handler is registered for that name and the command
				// is left to other handlers.
				commandId = AbstractCommandManager.GetCommandId("idCut");
				if (commandId != 0)
					commands.AddHandlers(commandId, UpdateEditCommand, OnCutCommand);

				commandId = AbstractCommandManager.GetCommandId("idCopy");
				if (commandId != 0)
					commands.AddHandlers(commandId, UpdateEditCommand, OnCopyCommand);

				commandId = AbstractCommandManager.GetCommandId("idPaste");
				if (commandId != 0)
					commands.AddHandlers(commandId, UpdateEditCommand, OnPasteCommand);

				commandId = AbstractCommandManager.GetCommandId("idDelete");
				if (commandId != 0)
					commands.AddHandlers(commandId, UpdateEditCommand, OnDeleteCommand);

				commandId = AbstractCommandManager.GetCommandId("idSelectAll");
				if (commandId != 0)
					commands.AddHandlers(commandId, UpdateEditCommand, OnSelectAllCommand);
			}

			Commands = commands;
		}

		private bool OnSelectAllCommand(System.Collections.Generic.Dictionary<string, object> parameters)
		{
			SelectAll();
			return true;
		}

		private bool OnCutCommand(System.Collections.Generic.Dictionary<string, object> parameters)
		{
			Cut();
			return true;
		}

		private bool OnCopyCommand(System.Collections.Generic.Dictionary<string, object> parameters)
		{
			Copy();
			return true;
		}

		private bool OnPasteCommand(System.Collections.Generic.Dictionary<string, object> parameters)
		{
			base.Paste();
			return true;
		}

		private bool OnDeleteCommand(System.Collections.Generic.Dictionary<string, object> parameters)
		{
			// Like cut without the copy part
			int selStart = SelectionStart;
			// With a selection, the selected characters are removed; otherwise one character after
			// the caret is removed, if there is one. For example, Text "abcd" with the caret at 1
			// and no selection becomes "acd" with the caret still at 1.
			if (selStart >= 0)
			{
				string text = Text;
				int selLength = SelectionLength;
				if (selLength > 0)
				{
					Text = text.Remove(selStart, selLength);
					// SelectionStart is restored after Text is replaced, so the caret stays where
					// the deletion happened.
					SelectionStart = selStart;
					return true;
				}

				if (text.Length > selStart)
				{
					Text = text.Remove(selStart, 1);
					SelectionStart = selStart;
				}
				return true;
			}

			return true;
		}

		private bool UpdateEditCommand(CommandInfo commandInfo)
		{
			// Enabled unconditionally, whatever the selection, clipboard contents or read-only
			// state.
			commandInfo.Enabled = true;
			return true;
		}
	}
}
