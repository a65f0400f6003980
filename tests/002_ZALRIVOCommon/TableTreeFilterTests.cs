/*
 * Tests for TableTreeFilter over a small TableTree with root nodes category (children x and y) and
 * other (child z). The visible set decides which nodes the filter function accepts. The function
 * is called with a node's count of shown children and keeps the node only if the node is visible
 * and has either shown children or no children at all. The tests change the set or the tree and
 * check what the view shows and reports.
 */
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.Common.Tables;
using Xunit;

namespace ZALRIVO.Common.Tests
{
    public class TableTreeFilterTests
    {
        private readonly HashSet<uint> visible = new HashSet<uint>();
        private readonly TableTree tree = new TableTree(typeof(string));
        private readonly uint category, x, y, otherCategory;
        private readonly TableTreeFilter<uint> filter;

        public TableTreeFilterTests()
        {
            category = tree.AddNode(tree.NullKey, "category");
            x = tree.AddNode(category, "x");
            y = tree.AddNode(category, "y");
            otherCategory = tree.AddNode(tree.NullKey, "other");
            tree.AddNode(otherCategory, "z");
            // With y and z hidden, category stays because x is shown. other has a child but none
            // of it is shown, so other is dropped although it is in the set.
            visible.UnionWith(new[] { category, x, otherCategory });

            // The same rule as the product view: a parent whose children are all hidden is hidden.
            filter = new TableTreeFilter<uint>(false)
            {
                FilterFunction = (tableTree, nodeKey, filteredSubNodeCount) =>
                    (filteredSubNodeCount > 0 || tableTree.GetChildCount(nodeKey) == 0) && visible.Contains(nodeKey),
                InternalTree = tree
            };
        }

        [Fact]
        public void ShowsOnlyAcceptedNodesAndParentsWithVisibleChildren()
        {
            // At the root only category is shown, and under it only x.
            Assert.Equal(new[] { category }, filter.EnumerateKeys(filter.NullKey));
            Assert.Equal(new[] { x }, filter.EnumerateKeys(category));
        }

        [Fact]
        public void CountLeavesOutTheRoot()
        {
            // The count of 2 is category and x; the root is not counted.
            Assert.Equal(2u, filter.Count);
        }

        [Fact]
        public void AllNodesLeaveOutTheOneHiddenNode()
        {
            // z becomes visible, but y stays hidden and must be missing from the full node list
            // after Refilter.
            visible.UnionWith(tree.EnumerateKeys(otherCategory));
            filter.Refilter();

            Assert.DoesNotContain(y, filter.EnumerateAllNodesUnordered().Select(node => node.Key));
        }

        [Fact]
        public void RefilterAndSourceChangesUpdateTheView()
        {
            var added = new List<uint>();
            filter.NodesAdded += (sender, e) => added.AddRange(e.EnumerateNodeKeys());

            visible.Add(y);
            filter.Refilter();
            Assert.Equal(new[] { x, y }, filter.EnumerateKeys(category));

            // Node 50 is added before its key is in the set, so it is hidden and never reported.
            // 51 is made visible first, so it appears after y and in NodesAdded.
            tree.AddNodeWithKey(category, 50, new object[] { "hidden" });
            visible.Add(51);
            tree.AddNodeWithKey(category, 51, new object[] { "shown" });
            Assert.Equal(new[] { x, y, 51u }, filter.EnumerateKeys(category));
            Assert.Contains(51u, added);
            Assert.DoesNotContain(50u, added);

            // Removing x from the source removes it from the view without a Refilter.
            tree.RemoveNode(x);
            Assert.Equal(new[] { y, 51u }, filter.EnumerateKeys(category));
        }

        [Fact]
        public void ReorderingSiblingsInTheSourceIsPassedOn()
        {
            var reordered = new List<uint>();
            filter.NodesReordered += (sender, e) => reordered.AddRange(e.EnumerateParentNodeKeys());

            // The source order of category's children changes, so category is reported as
            // reordered although the view still shows only x.
            tree.SetSubNodeOrder(category, new[] { y, x });

            Assert.Equal(new[] { category }, reordered);
            Assert.Equal(new[] { x }, filter.EnumerateKeys(category));
        }
    }
}
