/*
 * Connects a WinForms Button to a command manager. Initialize stores the manager in the button's
 * Tag and subscribes to Click and Disposed. A click emits the command through that stored manager
 * with no arguments, and disposal unsubscribes both handlers. Update copies enabled state, text
 * and image from the command info, and falls back to the command's own values when the info leaves
 * them null.
 */
using System;
using System.Windows.Forms;
using ZALRIVO.Common.Ui.Commands;
using Image = System.Drawing.Image;

namespace ZALRIVO.Common.Ui.WindowsForms.Commands
{
    public class ButtonCommandRepresentationHandler : ICommandRepresentationHandler
    {
        public void Initialize(ICommandManager commandManager, object representation)
        {
            var button = (Button)representation;
            // Tag is the only link from a button back to its manager, because the click and
            // dispose handlers read it back. Replacing Tag elsewhere cuts the button off from its
            // manager.
            button.Tag = commandManager;
            button.Click += ButtonOnClick;
            button.Disposed += ButtonOnDisposed;
        }

        public void Uninitialize(ICommandManager commandManager, object representation)
        {
            var button = (Button)representation;
            button.Click -= ButtonOnClick;
            button.Disposed -= ButtonOnDisposed;
        }

        public void Update(ICommandManager commandManager, object representation, Command command, CommandInfo commandInfo)
        {
            var button = (Button)representation;

            button.Enabled = commandInfo.Enabled;

            // Update visual content
            string text;
            Image icon;
            if (command != null)
            {
                // Info values win over command values. For example, if the info's DisplayName is
                // null and the command's DisplayName is "Open", the text becomes "Open".
                text = commandInfo.DisplayName ?? command.DisplayName;
                icon = (commandInfo.Icon ?? command.Icon) as Image;
            }
            else
            {
                text = commandInfo.DisplayName;
                icon = commandInfo.Icon as Image;
            }

            // A null text or icon keeps the button's current value rather than clearing it.
            if (text != null)
            {
                button.Text = text;
            }
            if (icon != null)
            {
                button.Image = icon;
            }
        }

        public void Focus(object representation)
        {
            ((Button)representation).Focus();
        }

        private void ButtonOnClick(object sender, EventArgs eventArgs)
        {
            // Retrieve references
            var tool = (Button)sender;
            var commandManager = tool.Tag as ICommandManager;
            if (commandManager != null)
            {
                // Trigger command
                commandManager.EmitCommand(tool, null);
            }
        }

        private void ButtonOnDisposed(object sender, EventArgs eventArgs)
        {
            var button = (Button)sender;
            var commandManager = button.Tag as ICommandManager;
            Uninitialize(commandManager, button);
        }
    }
}
