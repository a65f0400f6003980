using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Tables {
	/// <summary>
	/// Sorts Values in place with a quicksort that another thread can stop through Cancel. Once
	/// cancelled, every Sort returns false until Reset is called.
	/// </summary>
	public class QuickSortAsync<TKey> {
		private readonly Comparison<TKey> comparison;
		private volatile bool canceled;

		public QuickSortAsync(Comparison<TKey> comparison) {
			this.comparison = comparison;
		}

		public List<TKey> Values { get; set; }

		/// <summary>
		/// Reports the share of values already in their final place, from 0 to 1.
		/// </summary>
		public event EventHandler<ProgressEventArgs> Progress;

		public void Cancel() {
			canceled = true;
		}

		public void Reset() {
			canceled = false;
		}

		/// <summary>
		/// Returns false when the sort was cancelled; Values is then only partly sorted.
		/// </summary>
		public bool Sort() {
			var values = Values;
			if (values == null || values.Count == 0) {
				return !canceled;
			}
			int total = values.Count;
			int finished = 0;
			int lastReportedPercent = -1;
			var ranges = new Stack<KeyValuePair<int, int>>();
			ranges.Push(new KeyValuePair<int, int>(0, total - 1));
			while (ranges.Count > 0) {
				if (canceled) {
					return false;
				}
				var range = ranges.Pop();
				int low = range.Key, high = range.Value;
				if (high - low < 1) {
					finished += high - low + 1;
					int percent = (int)(100L * finished / total);
					var progress = Progress;
					if (percent != lastReportedPercent && progress != null) {
						lastReportedPercent = percent;
						progress(this, new ProgressEventArgs("Sorting", percent / 100.0));
					}
					continue;
				}
				// Hoare partition around the middle value; runs of equal values split evenly.
				var pivot = values[low + (high - low) / 2];
				int i = low - 1, j = high + 1;
				while (true) {
					do { ++i; } while (comparison(values[i], pivot) < 0);
					do { --j; } while (comparison(values[j], pivot) > 0);
					if (i >= j) {
						break;
					}
					var swap = values[i];
					values[i] = values[j];
					values[j] = swap;
				}
				ranges.Push(new KeyValuePair<int, int>(j + 1, high));
				ranges.Push(new KeyValuePair<int, int>(low, j));
			}
			return !canceled;
		}
	}
}
