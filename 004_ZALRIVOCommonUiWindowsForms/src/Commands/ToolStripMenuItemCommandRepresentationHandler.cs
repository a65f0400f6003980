/*
 * Specializes the tool-strip item handler for menu items. A click emits the command with a
 * "checked" argument only when the item is checked. Update runs with events suspended: it performs
 * the shared update, then sets visibility and checked state and clears the tooltip.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZALRIVO.Common.Ui.Commands;

namespace ZALRIVO.Common.Ui.WindowsForms.Commands
{
    public class ToolStripMenuItemCommandRepresentationHandler : ToolStripItemCommandRepresentationHandler
    {
        protected override void ToolStripItemOnClick(object sender, EventArgs eventArgs)
        {
            if (CanSendEvents)
            {
                // Retrieve references
                var tool = (ToolStripMenuItem)sender;
                var commandManager = tool.Tag as ICommandManager;
                if (commandManager != null)
                {
                    // An unchecked item sends null arguments rather than "checked" set to false. A
                    // receiver therefore sees no "checked" key at all for an unchecked item.
                    Dictionary<string, object> args = null;
                    if (tool.Checked)
                    {
                        args = new Dictionary<string, object> {{"checked", tool.Checked}};
                    }

                    // Trigger command
                    commandManager.EmitCommand(tool, args);
                }
            }
        }

        public override void Update(ICommandManager commandManager, object representation, Command command, CommandInfo commandInfo)
        {
            try
            {
                SuspendEvents();

                base.Update(commandManager, representation, command, commandInfo);

                // The as cast lets this handler run on items that are not menu items; those items
                // get only the shared update.
                var tool = representation as ToolStripMenuItem;
                if (tool != null)
                {
                    // Visibility and activation
                    tool.Visible = commandInfo.Visible;

                    // Check state
                    tool.Checked = commandInfo.Checked;

                    // Avoid side-effecting other handler with empty tool-tip texts
                    tool.ToolTipText = null;
                }
            }
            finally
            {
                ResumeEvents();
            }
        }
    }
}
