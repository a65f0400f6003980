/*
 * Drives the quick sort over a list it sorts in place. One run has duplicates and checks the order
 * and the reported progress; the other shows that cancellation holds until Reset.
 */
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.Common.Tables;
using Xunit;

namespace ZALRIVO.Common.Tests
{
    public class QuickSortAsyncTests
    {
        [Fact]
        public void SortsInPlaceAndReportsProgressUpToOne()
        {
            var values = new List<int> { 5, 3, 3, 9, 1, 7, 3, 0 };
            var progress = new List<double>();
            var sort = new QuickSortAsync<int>((a, b) => a.CompareTo(b)) { Values = values };
            sort.Progress += (sender, e) => progress.Add(e.Progress);

            // Sort returns only once the list is ordered, so the result and the progress events
            // can be read straight after the call.
            Assert.True(sort.Sort());

            Assert.Equal(new[] { 0, 1, 3, 3, 3, 5, 7, 9 }, values);
            Assert.Equal(1.0, progress.Last());
        }

        [Fact]
        public void ACancelledSortFailsUntilReset()
        {
            var values = new List<int> { 2, 1 };
            var sort = new QuickSortAsync<int>((a, b) => a.CompareTo(b)) { Values = values };

            // Cancelling before the run makes Sort return false and leave the list untouched;
            // Reset clears that state so the next Sort succeeds.
            sort.Cancel();
            Assert.False(sort.Sort());
            Assert.Equal(new[] { 2, 1 }, values);

            sort.Reset();
            Assert.True(sort.Sort());
            Assert.Equal(new[] { 1, 2 }, values);
        }
    }
}
