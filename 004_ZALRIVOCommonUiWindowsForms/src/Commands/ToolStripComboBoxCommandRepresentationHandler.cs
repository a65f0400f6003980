/*
 * Binds a ToolStripComboBox to a command manager and keeps its item list and selection in step
 * with the command info. Typing, pressing Enter and changing the selection each emit the command
 * with the entry's text; Enter and selection changes also send "submit" as true. Plain clicks are
 * ignored. Update runs with events suspended, refreshes the options, then applies the shared
 * tooltip, image and visibility with text skipped. GetOptionModifications and UpdateOptions are
 * static, which lets the labelled combo box handler reuse them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Ui.Commands;

namespace ZALRIVO.Common.Ui.WindowsForms.Commands
{
    public class ToolStripComboBoxCommandRepresentationHandler : ToolStripItemCommandRepresentationHandler
    {
        /// <summary>
        /// Compares the combo box with the desired state and reports two flags without touching the
        /// control. Only the option strings (Item1) are compared, in order and case-sensitively,
        /// and the style in Item2 is ignored. For example, items a, b against new options a, c give
        /// equal counts, a match at index 0 and a mismatch at index 1, so optionsChanged is true.
        /// An old selection of a against a new one of a gives selectedOptionChanged false.
        /// </summary>
        public static void GetOptionModifications(
            ComboBox tool,
            Tuple<string, CommandInfoOptionStyle>[] newOptions,
            string newSelectedOption,
            out bool optionsChanged,
            out bool selectedOptionChanged)
        {
            // Get old selected option
            var oldSelectedOption = tool.SelectedItem as string;

            // Set flags
            selectedOptionChanged = !StringComparer.Ordinal.Equals(oldSelectedOption, newSelectedOption);
            // A difference in length alone decides the option flag, so the loop below can index
            // newOptions without running past its end.
            if (tool.Items.Count != newOptions.GetLength())
            {
                optionsChanged = true;
                return;
            }

            optionsChanged = false;
            var i = 0;
            foreach (var item in tool.Items)
            {
                var oldOption = item as string;
                var newOption = newOptions[i].Item1;
                if (!StringComparer.Ordinal.Equals(oldOption, newOption))
                {
                    optionsChanged = true;
                    return;
                }

                ++i;
            }
        }

        /// <summary>
        /// Rewrites the items only when the option list differs and reselects only when needed. An
        /// unchanged state therefore leaves the control, and its selection events, untouched.
        /// </summary>
        public static void UpdateOptions(
            ComboBox tool,
            CommandInfo commandInfo)
        {
            // Check whether update is required
            bool optionsChanged, selectedOptionChanged;
            GetOptionModifications(tool, commandInfo.Options, commandInfo.SelectedOption, out optionsChanged, out selectedOptionChanged);
            if (optionsChanged || selectedOptionChanged)
            {
                // Try update combo box
                try
                {
                    // BeginUpdate and EndUpdate, paired by the finally block, hold off repainting
                    // while the items are replaced.
                    tool.BeginUpdate();

                    // Update all option items
                    if (optionsChanged)
                    {
                        // Clear
                        if (tool.Items.Count > 0)
                        {
                            // Clearing the items also clears the selection, so a changed option
                            // list is always followed by setting SelectedItem again.
                            tool.Items.Clear();
                        }

                        // Add new items
                        var options = commandInfo.Options;
                        // A null or empty option list leaves the combo box empty after the clear
                        // above.
                        if ((options != null) && (options.Length > 0))
                        {
                            foreach (var option in options)
                            {
                                tool.Items.Add(option.Item1);
                            }
                        }
                    }

                    // Update selected option
                    if (optionsChanged || selectedOptionChanged)
                    {
                        // Assigning SelectedItem raises SelectedIndexChanged when the index
                        // changes. The Update callers keep that event from being emitted by
                        // suspending events around this call.
                        tool.SelectedItem = commandInfo.SelectedOption;
                    }
                }
                finally
                {
                    tool.EndUpdate();
                }
            }
        }

        public override void Initialize(ICommandManager commandManager, object representation)
        {
            var entry = (ToolStripComboBox)representation;
            // The three entry handlers and the base click and dispose handlers all read the
            // manager back from this Tag. base.Initialize writes the same value again.
            entry.Tag = commandManager;
            entry.TextUpdate += ToolStripComboBoxOnTextUpdate;
            entry.KeyDown += ToolStripComboBoxOnKeyDown;
            entry.SelectedIndexChanged += ToolStripComboBoxOnSelectedIndexChanged;
            base.Initialize(commandManager, representation);
        }

        public override void Uninitialize(ICommandManager commandManager, object representation)
        {
            var entry = (ToolStripComboBox)representation;
            entry.Tag = null;
            entry.TextUpdate -= ToolStripComboBoxOnTextUpdate;
            entry.KeyDown -= ToolStripComboBoxOnKeyDown;
            entry.SelectedIndexChanged -= ToolStripComboBoxOnSelectedIndexChanged;
            base.Uninitialize(commandManager, representation);
        }

        private void ToolStripComboBoxOnTextUpdate(object sender, EventArgs eventArgs)
        {
            if (CanSendEvents)
            {
                var entry = (ToolStripComboBox)sender;
                var commandManager = entry.Tag as ICommandManager;
                if (commandManager != null)
                {
                    commandManager.EmitCommand(entry,
                        new Dictionary<string, object>
                        {
                            {"text", entry.Text}
                        });
                }
            }
        }

        private void ToolStripComboBoxOnKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            // Only the Enter key submits.
            if (CanSendEvents &&
                (keyEventArgs.KeyCode == Keys.Enter))
            {
                var entry = (ToolStripComboBox)sender;
                var commandManager = entry.Tag as ICommandManager;
                if (commandManager != null)
                {
                    // ... trigger command
                    commandManager.EmitCommand(entry,
                        new Dictionary<string, object>
                        {
                            {"text", entry.Text},
                            {"submit", true}
                        });
                }
            }
        }

        /// <summary>
        /// This event fires both for the user's picks and for selection changes made in code, which
        /// is why CanSendEvents is checked.
        /// </summary>
        private void ToolStripComboBoxOnSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            if (CanSendEvents)
            {
                var entry = (ToolStripComboBox)sender;
                var commandManager = entry.Tag as ICommandManager;
                if (commandManager != null)
                {
                    // ... trigger command
                    commandManager.EmitCommand(entry,
                        new Dictionary<string, object>
                        {
                            {"text", entry.Text},
                            {"submit", true}
                        });
                }
            }
        }

        /// <summary>
        /// Overridden to emit nothing, so a click on the combo box produces no command. Only text,
        /// Enter and selection events emit commands.
        /// </summary>
        protected override void ToolStripItemOnClick(object sender, EventArgs eventArgs)
        {
            // Do nothing...
        }

        /// <summary>
        /// Options are synced before the shared update, and Enabled is written last. skipText is
        /// true, so the shared update never overwrites the text the user typed.
        /// </summary>
        public void UpdateComboBoxCommandRepresentation(ICommandManager commandManager, object representation, Command command, CommandInfo commandInfo)
        {
            var tool = (ToolStripComboBox)representation;

            // Combo box
            UpdateOptions(tool.ComboBox, commandInfo);

            // Command representation
            UpdateCommandRepresentationInstance(commandManager, representation, command, commandInfo, true);

            // Visibility and activation
            tool.Enabled = commandInfo.Enabled;
        }

        public override void Update(ICommandManager commandManager, object representation, Command command, CommandInfo commandInfo)
        {
            try
            {
                SuspendEvents();

                UpdateComboBoxCommandRepresentation(commandManager, representation, command, commandInfo);
            }
            finally
            {
                ResumeEvents();
            }
        }
    }
}
