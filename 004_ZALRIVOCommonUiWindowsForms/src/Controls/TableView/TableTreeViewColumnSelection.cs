/*
 * Tracks, for each node type, at most one selected column index, and reports every change through
 * the Modified event with the node types whose selection changed. Mode decides what can be stored:
 * Single lets SetSelectedIndex add or replace an entry, None makes it do nothing, and switching to
 * None clears everything. GetSelectedIndex can fill a missing entry from an optional default
 * delegate.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
    public class TableTreeViewColumnSelection
    {
        /// <summary>
        /// Returns true and sets selectedIndex when the node type has a default selected column;
        /// returning false leaves that node type unselected.
        /// </summary>
        public delegate bool GetDefaultSelectedIndexDelegate(uint nodeType, out uint selectedIndex);
        public delegate void ModifiedHandler(IEnumerable<uint> nodeTypes);

        public event ModifiedHandler Modified;

        public GetDefaultSelectedIndexDelegate GetDefaultSelectedIndexFunction
        {
            get;
            set;
        }

        private TableTreeViewCellSelectionMode mode;
        public TableTreeViewCellSelectionMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                var oldMode = mode;
                if (value != oldMode)
                {
                    mode = value;
                    OnModeChanged(oldMode, mode);
                }
            }
        }

        /// <summary>
        /// Keyed by node type, so each type holds at most one selected column index.
        /// </summary>
        readonly Dictionary<uint, uint> selection = new Dictionary<uint, uint>();

        public TableTreeViewColumnSelection()
        {
        }

        public TableTreeViewColumnSelection(GetDefaultSelectedIndexDelegate getDefaultSelectedIndexFunction)
        {
            GetDefaultSelectedIndexFunction = getDefaultSelectedIndexFunction;
        }

        /// <summary>
        /// Only a switch to None changes stored state, by clearing all entries and raising
        /// Modified; switching to any other mode keeps existing entries.
        /// </summary>
        private void OnModeChanged(TableTreeViewCellSelectionMode oldMode, TableTreeViewCellSelectionMode newMode)
        {
            switch (newMode)
            {
                case TableTreeViewCellSelectionMode.None:
                    ClearSelection();
                    break;
            }
        }

        /// <summary>
        /// Modified fires only on a real change: with 3 stored for a type, setting 3 again raises
        /// nothing, while setting 5 replaces it and raises Modified. Modes other than Single store
        /// nothing.
        /// </summary>
        public void SetSelectedIndex(uint nodeType, uint selectedIndex)
        {
            switch (mode)
            {
                case TableTreeViewCellSelectionMode.None:
                    break;
                case TableTreeViewCellSelectionMode.Single:
                    if (!selection.TryGetValue(nodeType, out uint oldSelectedIndex))
                    {
                        selection.Add(nodeType, selectedIndex);
                        OnModified(nodeType);
                    }
                    else
                    {
                        if (oldSelectedIndex != selectedIndex)
                        {
                            selection[nodeType] = selectedIndex;
                            OnModified(nodeType);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        ///     Clears the column selection of all node types.
        /// </summary>
        public void ClearSelection()
        {
            // Keys are copied before Clear so the event can still report which node types lost
            // their selection; nothing is raised when the selection was already empty.
            var oldSelection = new List<uint>(selection.Keys);
            selection.Clear();
            if (oldSelection.Count > 0)
            {
                OnModified(oldSelection);
            }
        }

        /// <summary>
        ///     Clears the column selection of a particular node type.
        /// </summary>
        /// <param name="nodeType">The node type for which to clear the selection.</param>
        public void ClearSelection(uint nodeType)
        {
            if (selection.ContainsKey(nodeType))
            {
                selection.Remove(nodeType);
                OnModified(nodeType);
            }
        }

        public bool IsSelected(uint nodeType, uint columnIndex)
        {
            return selection.TryGetValue(nodeType, out uint selectedIndex) && selectedIndex == columnIndex;
        }

        /// <summary>
        /// On a miss, the default delegate's answer is cached in the selection without raising
        /// Modified, in any mode, so later IsSelected calls see it; IsSelected by itself never asks
        /// the delegate.
        /// </summary>
        public bool GetSelectedIndex(uint nodeType, out uint selectedIndex)
        {
            if (selection.TryGetValue(nodeType, out selectedIndex))
            {
                return true;
            }
            if (GetDefaultSelectedIndexFunction != null && GetDefaultSelectedIndexFunction(nodeType, out selectedIndex))
            {
                selection.Add(nodeType, selectedIndex);
                return true;
            }
            return false;
        }

        private void OnModified(uint nodeType)
        {
            OnModified(new[] { nodeType });
        }

        private void OnModified(IEnumerable<uint> nodeTypes)
        {
            Modified?.Invoke(nodeTypes);
        }
    }
}
