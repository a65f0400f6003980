/*
 * Tests for TableCollectionFilterAsync, a view that filters the rows of a TableCollection in a
 * background pass and reports changes through NodesAdded, NodesRemoved and FilteringDone. Source
 * changes made while the view is read-locked are held back and applied when the outermost lock is
 * released; several tests check the counts and events at that point. Most tests start from a view
 * over rows a and b that CreateFilter builds. The last test builds its own filter that blocks
 * inside the pass.
 */
using System.Collections.Generic;
using System.Threading;
using ZALRIVO.Common.Tables;
using Xunit;

namespace ZALRIVO.Common.Tests
{
    public class TableCollectionTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test starts with an empty source.
        /// </summary>
        private readonly TableCollection source = new TableCollection(typeof(string));

        /// <summary>
        /// Builds a view over the rows a and b and waits until its background filter pass is over.
        /// The filter waits for the gate, so FilteringDone cannot be raised before it is hooked.
        /// Rows whose value is hidden are filtered out.
        /// </summary>
        private TableCollectionFilterAsync<uint> CreateFilter(string hidden = null)
        {
            source.AddRow("a");
            source.AddRow("b");
            var gate = new ManualResetEventSlim();
            var filtered = new ManualResetEventSlim();
            // gate.Wait returns false after 5 seconds without a Set, which rejects the row instead
            // of hanging. With hidden left null, neither a nor b is filtered out.
            var filter = new TableCollectionFilterAsync<uint>(source, (model, nodeKey) => gate.Wait(5000) && !Equals(model.GetValue(nodeKey, 0), hidden));
            filter.FilteringDone += (sender, e) => filtered.Set();
            gate.Set();
            Assert.True(filtered.Wait(5000), "filtering did not finish");
            return filter;
        }

        [Fact]
        public void AnEmptyPathHasNoIndex()
        {
            var path = new TableCollectionPath("");

            Assert.Equal(0u, path.Depth);
            Assert.Equal("", path.ToString());
        }

        [Fact]
        public void NestedReadLocksApplyQueuedRowsAtTheOutermostUnlock()
        {
            var filter = CreateFilter();
            var added = new List<uint>();
            filter.NodesAdded += (sender, e) => added.AddRange(e.EnumerateNodeKeys());

            filter.LockRead();
            filter.LockRead();
            var c = source.AddRow("c");
            // The inner unlock leaves c queued, so the count stays at 2 until the outer unlock.
            filter.UnlockRead();
            Assert.Equal(2u, filter.Count);

            filter.UnlockRead();
            Assert.Equal(3u, filter.Count);
            // The outer unlock adds c and reports it as the only added key.
            Assert.Equal(new[] { c }, added);
        }

        [Fact]
        public void QueuedRowsAreAppliedOnceWhenAListenerReadLocksTheView()
        {
            var filter = CreateFilter();
            var counts = new List<uint>();
            // The listener read-locks the view from inside NodesAdded.
            filter.NodesAdded += (sender, e) =>
            {
                filter.LockRead();
                counts.Add(filter.Count);
                filter.UnlockRead();
            };

            filter.LockRead();
            source.AddRow("c");
            filter.UnlockRead();

            // A single recorded count of 3 shows two things: the queued row was applied before the
            // event, and the event was raised only once.
            Assert.Equal(new[] { 3u }, counts);
            Assert.Equal(3u, filter.Count);
        }

        [Fact]
        public void DetachingTheSourceReportsTheShownRowsAsRemoved()
        {
            var filter = CreateFilter();
            var shown = new List<uint>(filter.EnumerateKeys());
            var removed = new List<uint>();
            filter.NodesRemoved += (sender, e) => removed.AddRange(e.EnumerateNodeKeys());

            // Disposing the view detaches it from its source. It must report exactly the shown
            // keys, in shown order, as removed.
            filter.Dispose();

            Assert.Equal(shown, removed);
        }

        [Fact]
        public void RowsNeverShownAreNotReportedRemovedAfterAReadLock()
        {
            var filter = CreateFilter("x");
            // With x hidden, x enters the source but never the view.
            var x = source.AddRow("x");
            var reported = new List<uint>();
            filter.NodesRemoved += (sender, e) => reported.AddRange(e.EnumerateNodeKeys());
            filter.NodesAdded += (sender, e) => reported.AddRange(e.EnumerateNodeKeys());

            // While the view is read-locked, c is added and then both c and x are removed. At the
            // unlock nothing queued is left to show, so no add or remove may be reported and only
            // a and b remain.
            filter.LockRead();
            var c = source.AddRow("c");
            source.RemoveNode(x);
            source.RemoveNode(c);
            filter.UnlockRead();

            Assert.Empty(reported);
            Assert.Equal(2u, filter.Count);
        }

        [Fact]
        public void ANarrowingRefilterKeepsTheShownOrder()
        {
            var filter = CreateFilter();
            var keys = new List<uint>(filter.EnumerateKeys());
            // Before the narrowing refilter, a is removed and c appended; the result must keep b
            // before c.
            source.RemoveNode(keys[0]);
            var c = source.AddRow("c");
            var filtered = new ManualResetEventSlim();
            filter.FilteringDone += (sender, e) => filtered.Set();

            filter.Refilter(FilterConditionChangeType.MoreRestrictive);

            Assert.True(filtered.Wait(5000), "filtering did not finish");
            Assert.Equal(new[] { keys[1], c }, filter.EnumerateKeys());
        }

        [Fact]
        public void AFilterSetWhileARefilterEndsIsApplied()
        {
            source.AddRow("a");
            var b = source.AddRow("b");
            var inLastRow = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var done = new SemaphoreSlim(0);
            var filter = new TableCollectionFilterAsync<uint>(source, (model, nodeKey) =>
            {
                if (nodeKey == b)
                {
                    inLastRow.Set();
                    release.Wait(5000);
                }
                return true;
            });
            filter.FilteringDone += (sender, e) => done.Release();
            Assert.True(inLastRow.Wait(5000), "filtering did not start");

            // The new filter is requested while the running pass is past its last cancel check.
            var setter = new Thread(() => filter.FilterFunction = (model, nodeKey) => nodeKey == b);
            setter.Start();
            // Polls until the setter thread blocks inside the FilterFunction setter, so the
            // request is pending before the running pass is released.
            while (setter.ThreadState != ThreadState.WaitSleepJoin)
                Thread.Sleep(1);
            release.Set();
            setter.Join();

            // Two FilteringDone events are awaited: one for the first pass and one for the pass
            // with the new filter, which keeps only b.
            Assert.True(done.Wait(5000) && done.Wait(5000), "filtering did not finish");
            Assert.Equal(new[] { b }, filter.EnumerateKeys());
        }
    }
}
