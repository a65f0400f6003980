/*
 * Base handler for tool-strip items. Initialize puts the command manager into the item's Tag and
 * subscribes to Click and Disposed. A click emits the command without arguments, and disposal asks
 * the manager to remove the item. Update copies enabled state, visibility, text, tooltip and image
 * from the command info, and takes each from the command when the info leaves it null. A counter
 * lets subclasses suspend event emission while they change the control themselves; CanSendEvents
 * is true only when that counter is zero.
 */
using System;
using System.Windows.Forms;
using ZALRIVO.Common.Ui.Commands;
using Image = System.Drawing.Image;

namespace ZALRIVO.Common.Ui.WindowsForms.Commands
{
    public class ToolStripItemCommandRepresentationHandler : ICommandRepresentationHandler
    {
        #region Fields

        /// <summary>
        /// Shared by every item this handler instance serves, so suspending during one item's
        /// update also silences the others. Nested suspends stack: two suspends and one resume
        /// leave 1, and events stay blocked until the count returns to 0.
        /// </summary>
        private uint suspendEventsCount = 0;

        #endregion

        #region Methods

        public virtual void Initialize(ICommandManager commandManager, object representation)
        {
            // Initialize instance
            var button = (ToolStripItem)representation;
            button.Tag = commandManager;
            button.Disposed += ToolStripItemOnDisposed;
            button.Click += ToolStripItemOnClick;
        }

        public virtual void Uninitialize(ICommandManager commandManager, object representation)
        {
            var button = (ToolStripItem)representation;
            button.Tag = commandManager;
            button.Click -= ToolStripItemOnClick;
            button.Disposed -= ToolStripItemOnDisposed;
        }

        /// <summary>
        /// Static so it can be called with any ToolStripItem without going through a handler's
        /// virtual Update. A null text, tooltip or icon leaves the current value in place. With
        /// skipText true, Text is never written.
        /// </summary>
        public static void UpdateCommandRepresentationInstance(ICommandManager commandManager, object representation, Command command, CommandInfo commandInfo, bool skipText)
        {
            // Update entry
            var tool = (ToolStripItem)representation;
            tool.Enabled = commandInfo.Enabled;

            // Update visual content
            string text;
            string toolTipText;
            Image icon;
            if (command != null)
            {
                text = commandInfo.DisplayName ?? command.DisplayName;
                toolTipText = commandInfo.ToolTipText ?? command.ToolTipText;
                icon = (commandInfo.Icon ?? command.Icon) as Image;
            }
            else
            {
                text = commandInfo.DisplayName;
                toolTipText = commandInfo.ToolTipText;
                icon = commandInfo.Icon as Image;
            }

            tool.Visible = commandInfo.Visible;
            if (!skipText &&
                (text != null))
            {
                tool.Text = text;
            }
            if (toolTipText != null)
            {
                tool.ToolTipText = toolTipText;
            }
            if (icon != null)
            {
                tool.Image = icon;
            }
        }

        protected void Update(ICommandManager commandManager, object representation, Command command, CommandInfo commandInfo, bool skipText)
        {
            // Update instance
            UpdateCommandRepresentationInstance(commandManager, representation, command, commandInfo, skipText);
        }

        public virtual void Update(ICommandManager commandManager, object representation, Command command, CommandInfo commandInfo)
        {
            Update(commandManager, representation, command, commandInfo, false);
        }

        public void Focus(object representation)
        {
            // Do nothing because a tool strip item does never get focused
        }

        private void ToolStripItemOnDisposed(object sender, EventArgs eventArgs)
        {
            var button = (ToolStripItem)sender;
            var commandManager = button.Tag as ICommandManager;
            if (commandManager != null)
            {
                // Removal is skipped when Tag holds no manager.
                commandManager.RemoveCommandRepresentation(button);
            }
        }

        protected virtual void ToolStripItemOnClick(object sender, EventArgs eventArgs)
        {
            if (CanSendEvents)
            {
                // Retrieve references
                var tool = (ToolStripItem)sender;
                var commandManager = tool.Tag as ICommandManager;
                if (commandManager != null)
                {
                    // Trigger command
                    commandManager.EmitCommand(tool, null);
                }
            }
        }

        protected void SuspendEvents()
        {
            ++suspendEventsCount;
        }

        /// <summary>
        /// Must be paired with an earlier SuspendEvents, as the try/finally blocks in the Update
        /// overrides do. An extra call wraps the unsigned counter in an unchecked context, which
        /// keeps events blocked.
        /// </summary>
        protected void ResumeEvents()
        {
            --suspendEventsCount;
        }

        #endregion

        #region Properties

        protected bool CanSendEvents
        {
            get
            {
                return (suspendEventsCount == 0);
            }
        }

        #endregion
    }
}
