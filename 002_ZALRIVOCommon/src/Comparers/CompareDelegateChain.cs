/*
 * Chains comparisons as a multi-key sort: each delegate breaks ties left by the ones before it,
 * and the first non-zero result decides.
 */
namespace ZALRIVO.Common.Comparers
{
	using System.Linq;

	public class CompareDelegateChain<TKey>
	{
		readonly SortOrder sortOrder;
		readonly System.Collections.Generic.List<System.Comparison<TKey>> compareDelegates;

		public CompareDelegateChain(SortOrder sortOrder, params System.Comparison<TKey>[] compareDelegates)
		{
			this.sortOrder = sortOrder;
			this.compareDelegates = compareDelegates.ToList();
		}

		public int Compare(TKey key1, TKey key2)
		{
			var effectiveSortOrder = sortOrder;

			foreach (var compareDelegate in compareDelegates)
			{
				var result = compareDelegate(key1, key2);
				if (result != 0)
					return effectiveSortOrder == SortOrder.Ascending ? result : -result;

				// Only the first delegate follows sortOrder; later keys are always ascending, so
				// with Descending a first result of 0 and a second of 1 returns 1.
				effectiveSortOrder = SortOrder.Ascending;
			}

			return 0;
		}
	}
}
