/*
 * Keeps one column width cache per node type id and passes update and invalidation calls on to all
 * caches or to one. Each cache is created on demand with three update callbacks and is subscribed
 * to its width-modified event. The collection also totals the caches' requested heights and keeps
 * that total until certain invalidations clear it. The size-request visitor fetches caches by id
 * through GetOrCreate while it measures nodes, and callers can then read the total.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView {
	public class TableTreeViewColumnWidthCaches
	{
		private readonly Dictionary<int, TableTreeViewColumnWidthCache> columnWidthCaches = new Dictionary<int, TableTreeViewColumnWidthCache>();
		/// <summary>
		/// Null means the summed height must be recomputed. InvalidateRequestedSizes and the per-id
		/// InvalidateRequestedWidths set it back to null.
		/// </summary>
		private int? requestedTotalHeight = null;

		/// <summary>
		/// Sums only positive per-cache heights, so caches reporting 30, -1 and 20 give 50. The
		/// result is stored, so later reads skip the loop until the stored value is cleared.
		/// </summary>
		public int RequestedTotalHeight {
			get {
				if (!this.requestedTotalHeight.HasValue) {
					int total = 0;
					foreach (TableTreeViewColumnWidthCache cache in columnWidthCaches.Values) {
						int total2 = cache.RequestedTotalHeight;
						if (total2 > 0) {
							total += total2;
						}
					}
					this.requestedTotalHeight = total;
					return total;
				}
				else {
					return this.requestedTotalHeight.Value;
				}
			}
		}

		public IEnumerable<TableTreeViewColumnWidthCache> EnumerateCaches()
		{
			foreach (TableTreeViewColumnWidthCache cache in this.columnWidthCaches.Values) {
				yield return cache;
			}
		}
		
		/// <summary>
		/// Returns null instead of throwing when no cache exists for the id; the per-id
		/// invalidation methods rely on this to ignore unknown node types.
		/// </summary>
		public TableTreeViewColumnWidthCache _Get(int nodeTypeId)
		{
			TableTreeViewColumnWidthCache cache;
			if (this.columnWidthCaches.TryGetValue(nodeTypeId, out cache)) {
				return cache;
			}
			else {
				return null;
			}
		}
		
		/// <summary>
		/// An existing cache is returned unchanged, so the three callbacks only take effect the
		/// first time an id is seen.
		/// </summary>
		public TableTreeViewColumnWidthCache GetOrCreate(int nodeTypeId,
		                                                 Func<TableTreeViewColumnWidthCache, uint> updateColumnCountHandler,
		                                                 Func<TableTreeViewColumnWidthCache, bool> updateRequestedSizesHandler,
		                                                 Func<uint, TableTreeViewColumnWidthCache, bool> updateAbsoluteSizesHandler)
		{
			TableTreeViewColumnWidthCache cache;
			if (this.columnWidthCaches.TryGetValue(nodeTypeId, out cache)) {
				return cache;
			}
			else {
				return this.AddNodeType(nodeTypeId,
				                        updateColumnCountHandler,
				                        updateRequestedSizesHandler,
				                        updateAbsoluteSizesHandler);
			}
		}
		
		/// <summary>
		/// Dictionary.Add throws ArgumentException when the id is already present, so callers that
		/// may repeat ids should use GetOrCreate instead.
		/// </summary>
		public TableTreeViewColumnWidthCache AddNodeType(int nodeTypeId,
		                                                 Func<TableTreeViewColumnWidthCache, uint> updateColumnCountHandler,
		                                                 Func<TableTreeViewColumnWidthCache, bool> updateRequestedSizesHandler,
		                                                 Func<uint, TableTreeViewColumnWidthCache, bool> updateAbsoluteSizesHandler)
		{
			TableTreeViewColumnWidthCache cache = new TableTreeViewColumnWidthCache(nodeTypeId,
			                                                                        updateColumnCountHandler,
			                                                                        updateRequestedSizesHandler,
			                                                                        updateAbsoluteSizesHandler);
			// The subscription is made before the cache is stored, so every cache held in the
			// dictionary reports width changes to this collection.
			cache.ColumnWidthsModified += this.ColumnWidthCacheOnColumnWidthsModified;

			columnWidthCaches.Add(nodeTypeId, cache);
			return cache;
		}

		private void ColumnWidthCacheOnColumnWidthsModified(object sender,
		                                                    EventArgs eventArgs)
		{
			
		}
		
		public void RemoveNodeType(int nodeTypeId)
		{
			// Removing an id that is not present has no effect.
			columnWidthCaches.Remove(nodeTypeId);
		}
		
		/// <summary>
		/// Runs each cache's own requested-size update in dictionary order.
		/// </summary>
		public void UpdateRequestedSizes()
		{
			foreach (KeyValuePair<int, TableTreeViewColumnWidthCache> item in this.columnWidthCaches) {
				item.Value.UpdateRequestedSizes();
			}
		}

		public void UpdateAbsoluteSizes()
		{
			foreach (KeyValuePair<int, TableTreeViewColumnWidthCache> item in this.columnWidthCaches) {
				item.Value.UpdateAbsoluteSizes();
			}
		}

		/// <summary>
		/// Clears the requested widths and requested maximum row heights in every cache, together
		/// with the summed height, so the next size pass rebuilds all requested values.
		/// </summary>
		public void InvalidateRequestedSizes()
		{
			foreach (KeyValuePair<int, TableTreeViewColumnWidthCache> item in this.columnWidthCaches) {
				TableTreeViewColumnWidthCache columnWidthCache = item.Value;
				columnWidthCache.InvalidateRequestedWidths();
				columnWidthCache.InvalidateRequestedMaximumRowHeight();
			}
			
			this.requestedTotalHeight = null;
		}
		
		public void InvalidateRequestedWidths()
		{
			foreach (KeyValuePair<int, TableTreeViewColumnWidthCache> item in this.columnWidthCaches) {
				item.Value.InvalidateRequestedWidths();
			}
		}

		/// <summary>
		/// Unknown ids are ignored because _Get returns null.
		/// </summary>
		public void InvalidateColumnCount(int nodeTypeId)
		{
			TableTreeViewColumnWidthCache cache = this._Get(nodeTypeId);
			if (cache != null)
				cache.InvalidateColumnCount();
		}
			
		/// <summary>
		/// The summed height is cleared even when the id has no cache.
		/// </summary>
		public void InvalidateRequestedWidths(int nodeTypeId)
		{
			TableTreeViewColumnWidthCache cache = this._Get(nodeTypeId);
			if (cache != null)
				cache.InvalidateRequestedWidths();
			
			this.requestedTotalHeight = null;
		}

		/// <summary>
		/// Clears the absolute widths and absolute maximum row heights in every cache; requested
		/// values and the summed height are kept.
		/// </summary>
		public void InvalidateAbsoluteWidths()
		{
			foreach (KeyValuePair<int, TableTreeViewColumnWidthCache> item in this.columnWidthCaches) {
				TableTreeViewColumnWidthCache columnWidthCache = item.Value;
				columnWidthCache.InvalidateAbsoluteWidths();
				columnWidthCache.InvalidateAbsoluteMaximumRowHeight();
			}
		}

		public void InvalidateAbsoluteWidths(int nodeTypeId)
		{
			TableTreeViewColumnWidthCache cache = this._Get(nodeTypeId);
			if (cache != null)
				cache.InvalidateAbsoluteWidths();
		}
	}
}
