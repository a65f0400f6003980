/*
 * Walks the table model's nodes in order, gives each visited node its vertical position, height
 * and depth, and passes the result to a caller-supplied function. One shared Node record is
 * refilled on every visit, so the function must copy anything it wants to keep. Expanded nodes are
 * pushed on a parent stack when entered and popped when left, and the stack's size gives the
 * depth. With the range constructor and a fixed node height, nodes ending before minY or starting
 * after maxY are not laid out, and only the running Y advances.
 */
using System;
using ZALRIVO.Common.Tables;
using ZALRIVO.Common.Collections;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
    public class TreeListViewNodeVisitor<TKey> : AbstractTableModelVisitor<TKey, ITableModel<TKey>>
    {
        public TableTreeViewNodeInfo<TKey> Node { get; private set; }
        private readonly TableTreeView<TKey> treeListView;
        private readonly Func<TreeListViewNodeVisitor<TKey>, ITableModel<TKey>, TKey, bool> nodeFunction;

        /// <summary>
        /// For a tree model, true when nodeKey's index under its parent is 0.
        /// </summary>
        public bool IsFirstChild(TKey nodeKey)
        {
            ITableTree<TKey> myTreeModel = treeListView.Model;
            if (myTreeModel != null)
            {
                var parentKey = myTreeModel.GetParentKey(nodeKey);
                return myTreeModel.GetChildIndex(parentKey, nodeKey) == 0;
            }
            else
            {
                var c = treeListView.Model as ITableCollection<TKey>;
                if (c != null)
                {
                    return c.IsFirstNode(nodeKey);
                }
            }
            return false;
        }

        /// <summary>
        /// True when nodeKey's index under its parent equals the child count minus one; with four
        /// children, only index 3 qualifies.
        /// </summary>
        public bool IsLastChild(TKey nodeKey)
        {
            ITableTree<TKey> myTreeModel = treeListView.Model;
            if (myTreeModel != null)
            {
                var parentKey = myTreeModel.GetParentKey(nodeKey);
                var myIndex = myTreeModel.GetChildIndex(parentKey, nodeKey);
                var count = TableModelHelper<TKey>.GetChildCount(myTreeModel, parentKey);
                return myIndex == (count - 1);
            }
            else
            {
                var c = treeListView.Model as ITableCollection<TKey>;
                if (c != null)
                {
                    return c.IsLastNode(nodeKey);
                }
            }
            return false;
        }

        /// <summary>
        /// Leaves minY and maxY at -1 and fixedNodeHeight at 0, which turns off the range culling
        /// in VisitInternal, so every node is laid out.
        /// </summary>
        public TreeListViewNodeVisitor(TableTreeView<TKey> treeListView, Func<TreeListViewNodeVisitor<TKey>, ITableModel<TKey>, TKey, bool> nodeFunction)
        {
            this.treeListView = treeListView;
            this.nodeFunction = nodeFunction;

            Node = new TableTreeViewNodeInfo<TKey>(
                this.treeListView.Model.NullKey,
                0);

            this.minY = -1;
            this.maxY = -1;
            this.fixedNodeHeight = 0;
        }

        public TreeListViewNodeVisitor(TableTreeView<TKey> treeListView, int minY, int maxY, uint fixedNodeHeight, uint totalNodeHeight, Func<TreeListViewNodeVisitor<TKey>, ITableModel<TKey>, TKey, bool> nodeFunction)
        {
            this.treeListView = treeListView;
            this.nodeFunction = nodeFunction;

            Node = new TableTreeViewNodeInfo<TKey>(
                this.treeListView.Model.NullKey,
                0);

            this.minY = minY;
            this.maxY = maxY;
            this.fixedNodeHeight = fixedNodeHeight;
            this.totalNodeHeight = totalNodeHeight;
        }

        private readonly AccessibleStack<TKey> parentStack = new AccessibleStack<TKey>();
        private int nodeY = 0;
        private int nodeHeight = 0;

        private readonly int minY;
        private readonly int maxY;
        private readonly uint fixedNodeHeight;
        private readonly uint totalNodeHeight;

        /// <summary>
        /// Restarts Y for a new pass; the parent stack is not cleared.
        /// </summary>
        public void Reset()
        {
            nodeY = 0;
            nodeHeight = 0;
        }

        public TKey GetParentKey(int parentIndex)
        {
            return parentStack[parentIndex];
        }
        
        protected override bool VisitInternal(ITableModel<TKey> model, TKey nodeKey)
        {
            // Culling needs a known height to tell where a node ends without laying it out. With
            // height 25, total 26 and minY 100, a node at Y 52 ends at 77 and is skipped, moving Y
            // to 78. The next node ends at 103 and is laid out.
            if (fixedNodeHeight > 0)
            {
                var localNodeY = nodeY;
                var localNodeHeight = (int)fixedNodeHeight;
                int topY = localNodeY;
                int bottomY = localNodeY + localNodeHeight;

                // A negative minY or maxY disables that bound.
                if (minY >= 0 && bottomY < minY)
                {
                    nodeY += (int)totalNodeHeight;
                    return true;
                }
                if (maxY >= 0 && topY > maxY)
                {
                    nodeY += (int)totalNodeHeight;
                    return true;
                }
            }

            TableTreeViewColumnSet<TKey> columnSet;
            var cache = treeListView.GetColumnWidthCache(nodeKey, out columnSet);

            // Depth is the number of entered ancestors on the stack, and it also selects the
            // column widths from the cache.
            var depth = parentStack.Count;
            var columnWidths = cache.GetAbsoluteColumnWidths((uint)depth);

            var existingNodeInfo = treeListView.GetOrCreateNodeInfo(nodeKey, false);
            Node.Update(treeListView, columnSet, columnWidths, existingNodeInfo, model, nodeKey);
            nodeHeight = Node.Height;

            int totalHeight = Node.Height;
            {
                // A fixed style height replaces the measured one, and the step to the next node
                // includes the horizontal grid width through TotalNodeHeight; without a fixed
                // height, the measured height is used for both.
                if (treeListView.DrawStyle.FixedNodeHeight.HasValue)
                {
                    nodeHeight = treeListView.DrawStyle.FixedNodeHeight.Value;
                    totalHeight = (int)treeListView.DrawStyle.TotalNodeHeight;
                }
            }
            
            Node.Key = nodeKey;
            Node.Y = nodeY;
            Node.Height = nodeHeight;
            Node.Depth = depth;

            if (nodeFunction != null)
            {
                // A false result stops here without advancing Y past this node.
                if (!nodeFunction(this, model, nodeKey))
                {
                    return false;
                }
            }
            nodeY += totalHeight;
            return true;
        }

        /// <summary>
        /// Only expanded nodes are pushed, and a collapsed node returns false.
        /// </summary>
        protected override bool EnterInternal(ITableModel<TKey> model, TKey nodeKey)
        {
            if (treeListView.IsNodeExpanded(nodeKey))
            {
                parentStack.Push(nodeKey);
                return true;
            }
            return false;
        }

        protected override void LeaveInternal(ITableModel<TKey> model, TKey nodeKey)
        {
            parentStack.Pop(nodeKey);
        }
    }
}
