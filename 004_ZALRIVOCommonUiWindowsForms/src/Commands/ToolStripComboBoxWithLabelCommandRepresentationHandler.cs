/*
 * Binds a composite ToolStripComboBoxWithLabel, made of a combo box, a label and a picture, to a
 * command manager. The manager is stored in the inner combo box's Tag. The inner combo box's text,
 * key and selection events emit the command on behalf of the stored composite, with the same
 * "text" and "submit" arguments as the plain combo box handler. Update suspends events and
 * refreshes options through the plain handler's static helper. It then fills the label text,
 * tooltip and picture from the command info, using the command as fallback.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZALRIVO.Common.Ui.Commands;
using ZALRIVO.Common.Ui.WindowsForms.Controls;

namespace ZALRIVO.Common.Ui.WindowsForms.Commands
{
    public class ToolStripComboBoxWithLabelCommandRepresentationHandler : ToolStripItemCommandRepresentationHandler
    {
        /// <summary>
        /// Holds the composite passed to the latest Initialize call. Each event handler emits with
        /// this field rather than with the sender, so if one handler instance serves several
        /// controls, all of them report as the last one initialized.
        /// </summary>
        private ToolStripComboBoxWithLabel representation = null;

        public override void Initialize(ICommandManager commandManager, object representation)
        {
            var toolStripComboBoxWithLabel = (ToolStripComboBoxWithLabel)representation;
            this.representation = toolStripComboBoxWithLabel;
            // The combo box's Tag carries the manager for the three handlers below.
            // base.Initialize also stores it in the composite's own Tag for the click and dispose
            // handlers.
            toolStripComboBoxWithLabel.ComboBox.Tag = commandManager;
            toolStripComboBoxWithLabel.ComboBox.TextUpdate += ComboBoxOnTextUpdate;
            toolStripComboBoxWithLabel.ComboBox.KeyDown += ComboBoxOnKeyDown;
            toolStripComboBoxWithLabel.ComboBox.SelectedIndexChanged += ComboBoxOnSelectedIndexChanged;
            base.Initialize(commandManager, toolStripComboBoxWithLabel);
        }

        private void ComboBoxOnTextUpdate(object sender, EventArgs eventArgs)
        {
            if (CanSendEvents)
            {
                var comboBox = (ComboBox)sender;
                var commandManager = comboBox.Tag as ICommandManager;
                if (commandManager != null)
                {
                    commandManager.EmitCommand(
                        representation,
                        new Dictionary<string, object>
                        {
                            {"text", comboBox.Text}
                        });
                }
            }
        }

        private void ComboBoxOnKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            // Unlike the other two handlers, this one does not check CanSendEvents. Enter
            // therefore emits a submit even while Update has events suspended.
            if (keyEventArgs.KeyCode == Keys.Enter)
            {
                var comboBox = (ComboBox)sender;
                var commandManager = comboBox.Tag as ICommandManager;
                if (commandManager != null)
                {
                    commandManager.EmitCommand(
                        representation,
                        new Dictionary<string, object>
                        {
                            {"text", comboBox.Text},
                            {"submit", true}
                        });
                }
            }
        }

        private void ComboBoxOnSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            if (CanSendEvents)
            {
                var comboBox = (ComboBox)sender;
                var commandManager = comboBox.Tag as ICommandManager;
                if (commandManager != null)
                {
                    commandManager.EmitCommand(
                        representation,
                        new Dictionary<string, object>
                        {
                            {"text", comboBox.Text},
                            {"submit", true}
                        });
                }
            }
        }

        /// <summary>
        /// Detaches the inner combo box handlers and clears their Tag before the base removes the
        /// composite's own subscriptions.
        /// </summary>
        public override void Uninitialize(ICommandManager commandManager, object representation)
        {
            var toolStripComboBoxWithLabel = (ToolStripComboBoxWithLabel)representation;
            toolStripComboBoxWithLabel.ComboBox.Tag = null;
            toolStripComboBoxWithLabel.ComboBox.TextUpdate -= ComboBoxOnTextUpdate;
            toolStripComboBoxWithLabel.ComboBox.KeyDown -= ComboBoxOnKeyDown;
            toolStripComboBoxWithLabel.ComboBox.SelectedIndexChanged -= ComboBoxOnSelectedIndexChanged;
            base.Uninitialize(commandManager, toolStripComboBoxWithLabel);
        }

        public override void Update(ICommandManager commandManager, object representation, Command command, CommandInfo commandInfo)
        {
            try
            {
                SuspendEvents();

                var toolStripComboBoxWithLabel = (ToolStripComboBoxWithLabel)representation;
                try
                {
                    // This outer BeginUpdate nests with the one inside UpdateOptions. Painting
                    // resumes only after both have called EndUpdate.
                    toolStripComboBoxWithLabel.ComboBox.BeginUpdate();

                    ToolStripComboBoxCommandRepresentationHandler.UpdateOptions(
                        toolStripComboBoxWithLabel.ComboBox,
                        commandInfo);

                    // Combo box
                    toolStripComboBoxWithLabel.ComboBox.Enabled = commandInfo.Enabled;

                    // Command representation
                    ToolStripItemCommandRepresentationHandler.UpdateCommandRepresentationInstance(
                        commandManager,
                        toolStripComboBoxWithLabel,
                        command,
                        commandInfo,
                        true);

                    // Label
                    if (command != null)
                    {
                        // Unlike the shared update, these assignments also write null values. A
                        // missing display name, tooltip or icon therefore clears the label,
                        // tooltip or picture.
                        toolStripComboBoxWithLabel.Label.Text = commandInfo.DisplayName ?? command.DisplayName;
                        toolStripComboBoxWithLabel.ToolTipText = commandInfo.ToolTipText ?? command.ToolTipText;
                        toolStripComboBoxWithLabel.Picture.Image = (commandInfo.Icon ?? command.Icon) as System.Drawing.Image;
                    }
                    else
                    {
                        toolStripComboBoxWithLabel.Label.Text = commandInfo.DisplayName;
                        toolStripComboBoxWithLabel.ToolTipText = commandInfo.ToolTipText;
                        toolStripComboBoxWithLabel.Picture.Image = commandInfo.Icon as System.Drawing.Image;
                    }
                    toolStripComboBoxWithLabel.Label.Enabled = commandInfo.Enabled;

                    // base.Update calls the shared update again with skipText false. As a result,
                    // the composite's own Text is also set to the display name.
                    base.Update(commandManager, toolStripComboBoxWithLabel, command, commandInfo);
                }
                finally
                {
                    toolStripComboBoxWithLabel.ComboBox.EndUpdate();
                }
            }
            finally
            {
                ResumeEvents();
            }
        }
    }
}
