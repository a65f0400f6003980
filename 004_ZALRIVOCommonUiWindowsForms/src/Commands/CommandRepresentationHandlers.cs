/*
 * Registers one handler instance per WinForms control type with the shared command representation
 * registry. A static flag guards the registration, so repeated calls do nothing. Each handler is
 * created once here, so every control of a type shares that handler's state. The derived
 * tool-strip types are registered before their base ToolStripItem, and ToolStripComboBoxWithLabel
 * is registered before ToolStripComboBox.
 */
using System.Windows.Forms;
using ZALRIVO.Common.Ui.Commands;
using ZALRIVO.Common.Ui.WindowsForms.Controls;

namespace ZALRIVO.Common.Ui.WindowsForms.Commands
{
    public static class CommandRepresentationHandlers
    {
        /// <summary>
        /// Set only after all seven registrations return. If one of them throws, a later call runs
        /// all seven again.
        /// </summary>
        private static bool registered = false;

        public static void Register()
        {
            if (!registered)
            {
                Ui.Commands.CommandRepresentationHandlers.Register(
                    typeof (ToolStripComboBoxWithLabel),
                    new ToolStripComboBoxWithLabelCommandRepresentationHandler());
                Ui.Commands.CommandRepresentationHandlers.Register(
                    typeof (ToolStripComboBox),
                    new ToolStripComboBoxCommandRepresentationHandler());
                Ui.Commands.CommandRepresentationHandlers.Register(
                    typeof (ToolStripButton),
                    new ToolStripButtonCommandRepresentationHandler());
                Ui.Commands.CommandRepresentationHandlers.Register(
                    typeof (ToolStripMenuItem),
                    new ToolStripMenuItemCommandRepresentationHandler());
                Ui.Commands.CommandRepresentationHandlers.Register(
                    typeof (ToolStripItem),
                    new ToolStripItemCommandRepresentationHandler());
                Ui.Commands.CommandRepresentationHandlers.Register(
                    typeof (MenuItem),
                    new MenuItemCommandRepresentationHandler());
                Ui.Commands.CommandRepresentationHandlers.Register(
                    typeof (Button),
                    new ButtonCommandRepresentationHandler());

                registered = true;
            }
        }
    }
}
