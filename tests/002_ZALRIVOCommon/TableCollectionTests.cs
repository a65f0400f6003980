using System.Collections.Generic;
using System.Threading;
using ZALRIVO.Common.Tables;
using Xunit;

namespace ZALRIVO.Common.Tests
{
    public class TableCollectionTests
    {
        private readonly TableCollection source = new TableCollection(typeof(string));

        /// <summary>
        /// Builds a view over the rows a and b and waits until its background filter pass is over.
        /// The filter waits for the gate, so FilteringDone cannot be raised before it is hooked.
        /// </summary>
        private TableCollectionFilterAsync<uint> CreateFilter()
        {
            source.AddRow("a");
            source.AddRow("b");
            var gate = new ManualResetEventSlim();
            var filtered = new ManualResetEventSlim();
            var filter = new TableCollectionFilterAsync<uint>(source, (model, nodeKey) => gate.Wait(5000));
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
            filter.UnlockRead();
            Assert.Equal(2u, filter.Count);

            filter.UnlockRead();
            Assert.Equal(3u, filter.Count);
            Assert.Equal(new[] { c }, added);
        }

        [Fact]
        public void QueuedRowsAreAppliedOnceWhenAListenerReadLocksTheView()
        {
            var filter = CreateFilter();
            var counts = new List<uint>();
            filter.NodesAdded += (sender, e) =>
            {
                filter.LockRead();
                counts.Add(filter.Count);
                filter.UnlockRead();
            };

            filter.LockRead();
            source.AddRow("c");
            filter.UnlockRead();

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

            filter.Dispose();

            Assert.Equal(shown, removed);
        }
    }
}
