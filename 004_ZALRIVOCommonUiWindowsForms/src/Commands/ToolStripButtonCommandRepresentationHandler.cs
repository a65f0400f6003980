/*
 * Specializes the tool-strip item handler for toggle buttons. Update pushes visibility and checked
 * state before the shared text, tooltip and image update, and does all of this while events are
 * suspended. A click emits the command with a "checked" argument that carries the button's state
 * at that moment.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZALRIVO.Common.Ui.Commands;

namespace ZALRIVO.Common.Ui.WindowsForms.Commands
{
    public class ToolStripButtonCommandRepresentationHandler : ToolStripItemCommandRepresentationHandler
    {
        public override void Update(ICommandManager commandManager, object representation, Command command, CommandInfo commandInfo)
        {
            try
            {
                // Suspending first keeps any click raised while state is being written from
                // reaching the manager. The finally block always restores the counter, even if the
                // update throws.
                SuspendEvents();

                var tool = (ToolStripButton)representation;

                // Visibility and activation
                tool.Visible = commandInfo.Visible;

                // Check state
                tool.Checked = commandInfo.Checked;

                base.Update(commandManager, representation, command, commandInfo);
            }
            finally
            {
                ResumeEvents();
            }
        }

        protected override void ToolStripItemOnClick(object sender, EventArgs eventArgs)
        {
            if (CanSendEvents)
            {
                // Retrieve references
                var tool = (ToolStripButton)sender;
                var commandManager = tool.Tag as ICommandManager;
                if (commandManager != null)
                {
                    // Create arguments map
                    var args = new Dictionary<string, object>
                    {
                        {"checked", tool.Checked}
                    };

                    // Trigger command
                    commandManager.EmitCommand(tool, args);
                }
            }
        }
    }
}
