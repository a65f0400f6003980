/*
 * Mutable state that update handlers fill in for one command before it reaches the bound objects;
 * Visible starts true and every other property at its type default.
 */
using System;

namespace ZALRIVO.Common.Ui.Commands
{
	public class CommandInfo
	{
		public bool Enabled { get; set; }
        public bool Visible { get; set; }
        public string DisplayName { get; set; }
        public string ToolTipText { get; set; }
        public object Icon { get; set; }
        public bool Checked { get; set; }
        public Tuple<string, CommandInfoOptionStyle>[] Options { get; set; }
        public string SelectedOption { get; set; }

        public CommandInfo()
        {
            this.Visible = true;
        }
	}
}
