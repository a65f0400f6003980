/*
 * Tests for TableTree, a keyed tree of rows with one string column, and for views built on it.
 * They cover inserting, moving and removing nodes with their events, holding events back, a
 * flattener, and a combiner of several trees. CreateTree gives three roots in the order a, b, c,
 * where b is inserted between the other two after they were added. Most tests rearrange or remove
 * these nodes, then compare child lists, parent keys and the keys carried by events.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZALRIVO.Common.Tables;
using Xunit;

namespace ZALRIVO.Common.Tests
{
    public class TableTreeTests
    {
        private static TableTree CreateTree(out uint a, out uint b, out uint c)
        {
            var tree = new TableTree(typeof(string));
            a = tree.AddNode(tree.NullKey, "a");
            c = tree.AddNode(tree.NullKey, "c");
            // InsertNode at index 1 places b between a and c, so the roots read a, b, c although b
            // was added last.
            b = tree.InsertNode(tree.NullKey, 1, "b");
            return tree;
        }

        [Fact]
        public void InsertPlacesTheNodeAtItsIndexAndReportsEachAdd()
        {
            var tree = new TableTree(typeof(string));
            var added = new List<uint>();
            tree.NodesAdded += (sender, e) => added.AddRange(e.EnumerateNodeKeys());

            var a = tree.AddNode(tree.NullKey, "a");
            var c = tree.AddNode(tree.NullKey, "c");
            var b = tree.InsertNode(tree.NullKey, 1, "b");

            Assert.Equal(new[] { a, b, c }, tree.EnumerateKeys(tree.NullKey));
            // NodesAdded reports in call order, a, c, b, while the child list follows the
            // positions.
            Assert.Equal(new[] { a, c, b }, added);
            Assert.Equal("b", tree.GetValue(b, 0));
        }

        [Fact]
        public void MovesReorderSiblingsAndReparentAndReportTheMovedNodes()
        {
            uint a, b, c;
            var tree = CreateTree(out a, out b, out c);
            var moved = new List<uint>();
            tree.NodesMoved += (sender, e) => moved.AddRange(e.EnumerateNodeKeys());

            // c before a gives c, a, b; c after b restores a, b, c; moving b and c into a leaves a
            // as the only root, with b and c as its children. Each move reports the nodes it
            // moved, so the events together read c, c, b, c.
            tree.MoveNodesBefore(new[] { c }, a);
            Assert.Equal(new[] { c, a, b }, tree.EnumerateKeys(tree.NullKey));

            tree.MoveNodesAfter(new[] { c }, b);
            Assert.Equal(new[] { a, b, c }, tree.EnumerateKeys(tree.NullKey));

            tree.MoveNodesInto(new[] { b, c }, a);
            Assert.Equal(new[] { a }, tree.EnumerateKeys(tree.NullKey));
            Assert.Equal(new[] { b, c }, tree.EnumerateKeys(a));
            Assert.Equal(a, tree.GetParentKey(c));
            Assert.Equal(new[] { c, c, b, c }, moved);
        }

        [Fact]
        public void MovingANodeIntoItsOwnDescendantIsRefused()
        {
            uint a, b, c;
            var tree = CreateTree(out a, out b, out c);
            tree.MoveNodesInto(new[] { b }, a);

            // a is b's parent, so moving a into b would make a its own ancestor; the move throws
            // and b keeps a as its parent.
            Assert.Throws<System.ArgumentException>(() => tree.MoveNodesInto(new[] { a }, b));
            Assert.Equal(a, tree.GetParentKey(b));
        }

        [Fact]
        public void RemovingANodeRemovesItsSubtreeChildrenFirst()
        {
            uint a, b, c;
            var tree = CreateTree(out a, out b, out c);
            tree.MoveNodesInto(new[] { b }, a);
            var willBeRemoved = new List<uint>();
            var removed = new List<uint>();
            // Filtering the WillBeRemoved keys with ContainsKey shows which nodes are still in the
            // tree when that event is raised.
            tree.NodesWillBeRemoved += (sender, e) => willBeRemoved.AddRange(e.EnumerateNodeKeys().Where(tree.ContainsKey));
            tree.NodesRemoved += (sender, e) => removed.AddRange(e.EnumerateNodeKeys());

            tree.RemoveNode(a);

            // Both events list the child b before its parent a.
            Assert.Equal(new[] { b, a }, willBeRemoved);
            Assert.Equal(new[] { b, a }, removed);
            Assert.Equal(new[] { c }, tree.EnumerateKeys(tree.NullKey));
            Assert.False(tree.ContainsKey(b));
            // Only c remains, so Count is 1.
            Assert.Equal(1u, tree.Count);
        }

        [Fact]
        public void RemovingAChildListedBeforeItsParentReportsEachNodeOnce()
        {
            uint a, b, c;
            var tree = CreateTree(out a, out b, out c);
            tree.MoveNodesInto(new[] { b }, a);
            var removed = new List<uint>();
            tree.NodesRemoved += (sender, e) => removed.AddRange(e.EnumerateNodeKeys());

            // b is listed before its parent a, and removing a would remove b again as part of its
            // subtree; each node must still be reported only once, b then a.
            tree.RemoveNodes(new[] { b, a });

            Assert.Equal(new[] { b, a }, removed);
            Assert.Equal(new[] { c }, tree.EnumerateKeys(tree.NullKey));
        }

        [Fact]
        public void AFlattenerOverATreeWithNestedNodesListsEveryNode()
        {
            uint a, b, c;
            var tree = CreateTree(out a, out b, out c);
            tree.MoveNodesInto(new[] { b }, a);

            var flattener = new TableTreeToTableCollectionFlattener<uint> { InternalTree = tree };

            // The flattener lists depth first: a, then its child b, then the next root c.
            Assert.Equal(new[] { a, b, c }, flattener.EnumerateKeys());
        }

        [Fact]
        public void SuspendedEventsAreDeliveredOnResume()
        {
            var tree = new TableTree(typeof(string));
            var added = new List<uint>();
            tree.NodesAdded += (sender, e) => added.AddRange(e.EnumerateNodeKeys());

            tree.SuspendEvents();
            var a = tree.AddNode(tree.NullKey, "a");
            var b = tree.AddNode(a, "b");
            // While events are suspended, adds raise nothing. ResumeEvents delivers them, and the
            // check sorts the keys because only the set of keys is checked, not their order.
            Assert.Empty(added);
            tree.ResumeEvents();

            Assert.Equal(new[] { a, b }, added.OrderBy(key => key));
        }

        [Fact]
        public void ACombinerTreeAddedWhileReadLockedIsAddedAfterTheUnlock()
        {
            var first = new TableTree(typeof(string));
            var second = new TableTree(typeof(string));
            var b = second.AddNode(second.NullKey, "b");
            var combiner = new TableTreeCombiner<uint>(first.KeyGenerator, typeof(string));
            combiner.AddTree(first);

            // While the combiner is read-locked, AddTree on another thread must wait; Join(500)
            // only gives the adder time to reach that point.
            combiner.LockRead();
            var adder = new Thread(() => combiner.AddTree(second));
            adder.Start();
            adder.Join(500);
            combiner.UnlockRead();

            // After UnlockRead, the add must finish within 5 seconds, and b from the second tree
            // must be found in the combiner.
            Assert.True(adder.Join(5000));
            Assert.True(combiner.ContainsKey(b));
        }

        [Fact]
        public void ACombinerEnumeratesTheValuesOfItsTreesWithoutItsRoot()
        {
            var tree = new TableTree(typeof(string));
            tree.AddNode(tree.NullKey, "a");
            var combiner = new TableTreeCombiner<uint>(tree.KeyGenerator, typeof(string));
            combiner.AddTree(tree);

            // Column 0 over the whole combiner gives only "a", so the combiner's own root adds no
            // value. The generic overload must return the same values, typed as string.
            Assert.Equal(new object[] { "a" }, combiner.EnumerateAllValues(0));
            Assert.Equal(new[] { "a" }, combiner.EnumerateAllValues<string>(0));
        }
    }
}
