/*
 * Connects a classic MenuItem to a command manager the same way buttons are connected. The manager
 * sits in Tag, Click emits the command without arguments, and Disposed unsubscribes the handlers.
 * Update sets enabled state, visibility and text, taking each display value from the command info
 * first and from the command second. Icons are not handled.
 */
using System;
using System.Windows.Forms;
using ZALRIVO.Common.Ui.Commands;

namespace ZALRIVO.Common.Ui.WindowsForms.Commands
{
    public class MenuItemCommandRepresentationHandler : ICommandRepresentationHandler
    {
        public void Initialize(ICommandManager commandManager, object representation)
        {
            var menuItem = (MenuItem)representation;
            // The click and dispose handlers find the manager only through this Tag.
            menuItem.Tag = commandManager;
            menuItem.Click += MenuItemOnClick;
            menuItem.Disposed += MenuItemOnDisposed;
        }

        public void Uninitialize(ICommandManager commandManager, object representation)
        {
            var menuItem = (MenuItem)representation;
            menuItem.Click -= MenuItemOnClick;
            menuItem.Disposed -= MenuItemOnDisposed;
        }

        public void Update(ICommandManager commandManager, object representation, Command command, CommandInfo commandInfo)
        {
            var menuItem = (MenuItem)representation;
            menuItem.Enabled = commandInfo.Enabled;

            // Update visual content
            string text;
            if (command != null)
            {
                text = commandInfo.DisplayName ?? command.DisplayName;
            }
            else
            {
                text = commandInfo.DisplayName;
            }

            // Visibility is applied on every update. Text is left unchanged when both sources give
            // null.
            menuItem.Visible = commandInfo.Visible;
            if (text != null)
            {
                menuItem.Text = text;
            }
        }

        public void Focus(object representation)
        {
            // Do nothing because a menu item does never get focused
        }

        private void MenuItemOnClick(object sender, EventArgs eventArgs)
        {
            // Retrieve references
            var tool = (MenuItem)sender;
            var commandManager = tool.Tag as ICommandManager;
            // A MenuItem whose Tag no longer holds a manager is clicked silently, without emitting
            // anything.
            if (commandManager != null)
            {
                // Trigger command
                commandManager.EmitCommand(tool, null);
            }
        }

        private void MenuItemOnDisposed(object sender, EventArgs eventArgs)
        {
            var button = (MenuItem)sender;
            var commandManager = button.Tag as ICommandManager;
            Uninitialize(commandManager, button);
        }
    }
}
