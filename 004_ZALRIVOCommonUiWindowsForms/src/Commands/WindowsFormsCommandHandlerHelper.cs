/*
 * Extension methods that walk a tool strip, a context menu or any item collection. Each item is
 * registered with, or unregistered from, the command manager under the command id looked up from
 * the item's Name. Drop-down buttons and menu items with children are walked recursively first,
 * and separators and labels are skipped. Each walk is wrapped in SuspendUpdates and ResumeUpdates.
 * Items whose name maps to id 0 are skipped, and a programming error is logged unless the item
 * contains drop-down items.
 */
using System.Linq;
using System.Windows.Forms;
using ZALRIVO.Common.Logging;
using ZALRIVO.Common.Ui.Commands;

namespace ZALRIVO.Common.Ui.WindowsForms.Commands
{
    public static class WindowsFormsCommandHandlerHelper
    {
        /// <summary>
        /// Items of these two types, including subclasses of ToolStripLabel, get no lookup, no
        /// registration and no log entry.
        /// </summary>
        private static bool IsPassiveToolStripItem(ToolStripItem toolStripItem)
        {
            return ((toolStripItem as ToolStripSeparator != null) ||
                    (toolStripItem as ToolStripLabel != null));
        }

        public static void AddAllCommandRepresentations(this ICommandManager commandManager, ToolStrip toolStrip)
        {
            // A null strip is ignored rather than causing an exception.
            if (toolStrip != null)
            {
                AddAllCommandRepresentations(commandManager, toolStrip.Items);
            }
        }

        public static void RemoveAllCommandRepresentations(this ICommandManager commandManager, ToolStrip toolStrip)
        {
            if (toolStrip != null)
            {
                RemoveAllCommandRepresentations(commandManager, toolStrip.Items);
            }
        }

        public static void AddAllCommandRepresentations(this ICommandManager commandManager, ContextMenuStrip contextMenu)
        {
            if (contextMenu != null)
            {
                AddAllCommandRepresentations(commandManager, contextMenu.Items);
            }
        }

        public static void AddAllCommandRepresentations(this ICommandManager commandManager, ToolStripItemCollection toolStripItemCollection)
        {
            if (toolStripItemCollection != null)
            {
                try
                {
                    // Each recursive call suspends again inside this one. The finally block
                    // resumes even when a registration throws, so the suspend and resume calls
                    // stay paired.
                    commandManager.SuspendUpdates();
                    foreach (var toolStripItem in toolStripItemCollection.OfType<ToolStripItem>())
                    {
                        if (!IsPassiveToolStripItem(toolStripItem))
                        {
                            // Process drop down items
                            var hasDropDownItems = false;
                            // ToolStripMenuItem and ToolStripDropDownButton are sibling drop-down
                            // item types, so an item is at most one of them and at most one of
                            // these branches runs.
                            var toolStripDropDownButton = toolStripItem as ToolStripDropDownButton;
                            // Children are registered before their parent, so a parent with a
                            // valid id is added only after its whole subtree.
                            if ((toolStripDropDownButton != null) && toolStripDropDownButton.HasDropDownItems)
                            {
                                AddAllCommandRepresentations(commandManager, toolStripDropDownButton.DropDownItems);
                                hasDropDownItems = true;
                            }
                            var toolStripMenuItem = toolStripItem as ToolStripMenuItem;
                            if ((toolStripMenuItem != null) && toolStripMenuItem.HasDropDownItems)
                            {
                                AddAllCommandRepresentations(commandManager, toolStripMenuItem.DropDownItems);
                                hasDropDownItems = true;
                            }

                            var commandName = toolStripItem.Name;
                            var command = AbstractCommandManager.GetCommandId(commandName);
                            // An id of 0 marks a name with no registered command. For example, a
                            // "File" menu item that has children but no registered name is skipped
                            // silently, while a leaf with an unknown name is logged and skipped.
                            if (command == 0)
                            {
                                // A command name needs to be specified except for containers
                                if (!hasDropDownItems)
                                {
                                    // The error is logged, not thrown, so one mistyped name does
                                    // not stop the rest of the strip from being registered.
                                    Logger.ProgrammingError("Unregistered command id: {0}", commandName);
                                }
                                continue;
                            }

                            // Add as command representation
                            commandManager.AddCommandRepresentation(command, toolStripItem);
                        }
                    }
                }
                finally
                {
                    commandManager.ResumeUpdates();
                }
            }
        }

        public static void RemoveAllCommandRepresentations(this ICommandManager commandManager, ContextMenuStrip contextMenu)
        {
            if (contextMenu != null)
            {
                RemoveAllCommandRepresentations(commandManager, contextMenu.Items);
            }
        }

        /// <summary>
        /// Also unregisters containers that have a valid id, after their children have been
        /// unregistered.
        /// </summary>
        public static void RemoveAllCommandRepresentations(this ICommandManager commandManager, ToolStripItemCollection toolStripItemCollection)
        {
            if (toolStripItemCollection != null)
            {
                try
                {
                    // Mirrors the add walk step for step, so each item is found by the same name
                    // lookup that added it.
                    commandManager.SuspendUpdates();
                    foreach (var entry in toolStripItemCollection.OfType<ToolStripItem>())
                    {
                        if (!IsPassiveToolStripItem(entry))
                        {
                            // Process drop down items
                            var hasDropDownItems = false;
                            var toolStripDropDownButton = entry as ToolStripDropDownButton;
                            if ((toolStripDropDownButton != null) && toolStripDropDownButton.HasDropDownItems)
                            {
                                RemoveAllCommandRepresentations(commandManager, toolStripDropDownButton.DropDownItems);
                                hasDropDownItems = true;
                            }
                            var toolStripMenuItem = entry as ToolStripMenuItem;
                            if ((toolStripMenuItem != null) && toolStripMenuItem.HasDropDownItems)
                            {
                                RemoveAllCommandRepresentations(commandManager, toolStripMenuItem.DropDownItems);
                                hasDropDownItems = true;
                            }

                            // The id only decides whether to remove the item; the removal itself
                            // is done by item, not by id.
                            var commandName = entry.Name;
                            var command = AbstractCommandManager.GetCommandId(commandName);
                            if (command == 0)
                            {
                                // A command name needs to be specified except for containers
                                if (!hasDropDownItems)
                                {
                                    Logger.ProgrammingError("Unregistered command id: {0}", commandName);
                                }
                                continue;
                            }

                            // Remove as command representation
                            commandManager.RemoveCommandRepresentation(entry);
                        }
                    }
                }
                finally
                {
                    commandManager.ResumeUpdates();
                }
            }
        }
    }
}
