/*
 * Immutable record of a registered command's string id, display name, tooltip, icon and flags;
 * every property is set only in the constructor, so any change needs a new instance.
 */
namespace ZALRIVO.Common.Ui.Commands
{
	public class Command
	{
		public string CommandId { get; private set; }
		public string DisplayName { get; private set; }
		public string ToolTipText { get; private set; }
		public object Icon { get; private set; }
        public CommandFlags Flags { get; private set; }

		public Command(string commandId, string displayName, string toolTipText, object icon, CommandFlags flags)
		{
			this.CommandId = commandId;
			this.DisplayName = displayName;
			this.ToolTipText = toolTipText;
			this.Icon = icon;
            this.Flags = flags;
		}
	}
}
