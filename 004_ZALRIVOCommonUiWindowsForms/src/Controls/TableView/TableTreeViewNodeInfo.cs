/*
 * Holds the layout data for one tree-view node (type id, key, vertical position, height, depth and
 * sibling flags) and computes its Height. It lets every visible column's cell renderers update
 * themselves for the node and takes the tallest result. Both Update overloads follow the same
 * steps, but the second also passes each column's entry from columnWidths to renderers that must
 * measure themselves. When the style has a fixed node height, renderers are still updated but not
 * measured, and Height becomes that fixed value.
 */
using ZALRIVO.Common.Tables;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
    public class TableTreeViewNodeInfo<TKey>
    {
        public int NodeTypeId { get; set; }
        public TKey Key { get; set; }
        public int Y { get; set; }
        public int Height { get; set; }
        public int Depth { get; set; }

        public bool IsFirstChild { get; set; }
        public bool IsLastChild { get; set; }

        public TableTreeViewNodeInfo(TKey nodeKey, int nodeTypeId)
        {
            this.Key = nodeKey;
            NodeTypeId = nodeTypeId;
        }

        /// <summary>
        /// Refreshes NodeTypeId and Height for nodeKey; nodeInfo is the record handed to
        /// UpdateCellRenderer and need not be this instance. Without a columnSet, Height is 0. With
        /// contentRequired false and no fixed height, Height is also 0, because nothing is
        /// measured.
        /// </summary>
        public void Update(
            TableTreeView<TKey> treeListView,
            TableTreeViewColumnSet<TKey> columnSet,
            TableTreeViewNodeInfo<TKey> nodeInfo,
            ITableModel<TKey> model,
            TKey nodeKey,
            bool contentRequired = true)
        {
            NodeTypeId   = treeListView.GetNodeType(nodeKey);

            if (columnSet != null)
            {
                var nodeHeight = 0;
                var fixedHeight = 0;
                // A fixed height seeds nodeHeight and, through fixedHeight, turns off measuring
                // below; a FixedNodeHeight of 0 behaves like none, and heights are measured.
                if (treeListView.DrawStyle.FixedNodeHeight.HasValue)
                {
                    fixedHeight = nodeHeight = treeListView.DrawStyle.FixedNodeHeight.Value;
                }

                if (contentRequired)
                {
                    foreach (var tvColumn in columnSet.EnumerateVisibleColumns())
                    {
                        foreach (var cellRenderer in tvColumn.EnumerateCellRenderers())
                        {
                            // Width is cleared before the update, so a value above 0 afterwards is
                            // one the renderer set for this node rather than one left from the
                            // previous node.
                            cellRenderer.Width = 0;
                            if (tvColumn.UpdateCellRenderer(cellRenderer, nodeInfo, model, nodeKey))
                            {
                                // -1 marks that the renderer reported no width, so nothing is
                                // written back after measuring.
                                int textWidth = -1;
                                if (cellRenderer.Width > 0)
                                {
                                    textWidth = cellRenderer.Width;
                                }

                                if (fixedHeight == 0)
                                {
                                    // A renderer without its own height is measured through
                                    // GetSize with an empty rectangle; otherwise its Height is
                                    // used. The node keeps the largest: renderers of 18, a
                                    // measured 22 and 16 give a Height of 22.
                                    if (cellRenderer.Height <= 0)
                                    {
                                        Rectangle rectangle = new Rectangle();
                                        int offsetX;
                                        int offsetY;
                                        uint outWidth;
                                        uint outHeight;
                                        cellRenderer.GetSize(treeListView, ref rectangle, out offsetX, out offsetY, out outWidth, out outHeight);
                                        if (outHeight > nodeHeight)
                                        {
                                            nodeHeight = (int)outHeight;
                                        }
                                    }
                                    else
                                    {
                                        int renderHeight = cellRenderer.Height;
                                        if (renderHeight > nodeHeight)
                                        {
                                            nodeHeight = renderHeight;
                                        }
                                    }
                                }

                                // The width taken before measuring is written back, so whatever
                                // GetSize leaves in Width does not replace the width set by
                                // UpdateCellRenderer.
                                if (textWidth >= 0)
                                {
                                    cellRenderer.Width = textWidth;
                                }
                            }
                        }
                    }
                }

                Height = nodeHeight;
            }
            else
            {
                Height = 0;
            }
        }

        /// <summary>
        /// Works like the overload above, except that renderers which must be measured get a
        /// rectangle built from their column's entry in columnWidths. columnWidths is indexed by
        /// position among all columns, hidden ones included, so it needs an entry for every column
        /// up to the last visible one.
        /// </summary>
        public void Update(
            TableTreeView<TKey> treeListView,
            TableTreeViewColumnSet<TKey> columnSet,
            uint[] columnWidths,
            TableTreeViewNodeInfo<TKey> nodeInfo,
            ITableModel<TKey> model,
            TKey nodeKey,
            bool contentRequired = true)
        {
            NodeTypeId = treeListView.GetNodeType(nodeKey);

            if (columnSet != null)
            {
                var nodeHeight = 0;
                var fixedHeight = 0;
                if (treeListView.DrawStyle.FixedNodeHeight.HasValue)
                {
                    fixedHeight = nodeHeight = treeListView.DrawStyle.FixedNodeHeight.Value;
                }

                if (contentRequired)
                {
                    uint columnIndex = 0;
                    foreach (var tvColumn in columnSet.EnumerateColumns())
                    {
                        if (tvColumn.Visible)
                        {
                            // textWidth is reset for each renderer, so a renderer without its own
                            // width does not take one from an earlier renderer.
                            var textWidth = -1;
                            foreach (var cellRenderer in tvColumn.EnumerateCellRenderers())
                            {
                                textWidth = -1;
                                cellRenderer.Width = 0;
                                if (tvColumn.UpdateCellRenderer(cellRenderer, nodeInfo, model, nodeKey))
                                {
                                    if (cellRenderer.Width > 0)
                                    {
                                        textWidth = cellRenderer.Width;
                                    }

                                    if (fixedHeight == 0)
                                    {
                                        if (cellRenderer.Height <= 0)
                                        {
                                            // Unlike the first overload, the measuring rectangle
                                            // carries this column's width,
                                            // columnWidths[columnIndex].
                                            Rectangle destinationRectangle = new Rectangle(columnWidths[columnIndex], 0);
                                            int offsetX;
                                            int offsetY;
                                            uint outWidth;
                                            uint outHeight;
                                            cellRenderer.GetSize(treeListView, ref destinationRectangle, out offsetX, out offsetY, out outWidth, out outHeight);
                                            if (outHeight > nodeHeight)
                                            {
                                                nodeHeight = (int)outHeight;
                                            }
                                        }
                                        else
                                        {
                                            int renderHeight = cellRenderer.Height;
                                            if (renderHeight > nodeHeight)
                                            {
                                                nodeHeight = renderHeight;
                                            }
                                        }
                                    }

                                    if (textWidth >= 0)
                                    {
                                        cellRenderer.Width = textWidth;
                                    }
                                }
                            }
                        }

                        // Incremented for hidden columns too, which keeps columnIndex equal to the
                        // column's position in EnumerateColumns and therefore in columnWidths.
                        ++columnIndex;
                    }
                }

                Height = nodeHeight;
            }
            else
            {
                Height = 0;
            }
        }
    }
}
