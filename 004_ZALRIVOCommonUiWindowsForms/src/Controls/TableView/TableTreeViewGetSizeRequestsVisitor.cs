/*
 * Walks a table model's tree and measures each node whose type has a column set. The results go
 * into the shared column width caches as per-type requested column widths, maximum row heights and
 * summed heights. For each node the visitor takes the content start from the indentation at the
 * current depth. It then sizes every visible column from its minimum width, fixed request or
 * renderer-reported content, capped by its maximum. Depth rises in EnterInternal only for expanded
 * nodes and falls in LeaveInternal. After a walk, MaxNodeWidth, TotalHeight and NodeCount sum up
 * every measured node.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.Common.Tables;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
	public class TableTreeViewGetSizeRequestsVisitor<TKey>
		: AbstractTableModelVisitor<TKey, ITableModel<TKey>>
	{
		private readonly TableTreeView<TKey> treeListView;
		/// <summary>
		/// Running maxima for each node type during this walk, so widths and heights only grow as
		/// more nodes of a type are measured.
		/// </summary>
		private readonly Dictionary<int, NodeTypeInfo> nodeTypeInfos
			= new Dictionary<int, NodeTypeInfo>();
		private uint currentNodeDepth = 0;

		/// <summary>
		/// Creates a type's entry on first use, sized from that type's cache.
		/// </summary>
		private NodeTypeInfo GetNodeTypeInfo(int nodeTypeId,
		                                     TableTreeViewColumnWidthCache columnWidthCache)
		{
			NodeTypeInfo nodeTypeInfo;
			if (this.nodeTypeInfos.TryGetValue(nodeTypeId, out nodeTypeInfo)) {
				return nodeTypeInfo;
			}

			nodeTypeInfo = new NodeTypeInfo(columnWidthCache);
			nodeTypeInfos.Add(nodeTypeId, nodeTypeInfo);
			return nodeTypeInfo;
		}

		/// <summary>
		/// Holds the largest width per column and the largest row height seen so far for one node
		/// type.
		/// </summary>
		private class NodeTypeInfo
		{
			public int[] Widths { get; private set; }
			public int MaximumHeight { get; set; }
			
			public NodeTypeInfo(TableTreeViewColumnWidthCache columnWidthCache)
			{
				// The array length is the cache's column count, and indices follow column
				// positions in the set, including hidden columns.
				this.Widths = new int[columnWidthCache.GetColumnCount()];
			}
		}

		/// <summary>
		/// One partitioning object is reused for every node instead of allocating one per visit.
		/// </summary>
		private NodePartitioningInfo currentNodePartitioning = new NodePartitioningInfo();
		private TableTreeViewColumnWidthCaches columnWidthCaches;
		private Func<TableTreeViewColumnWidthCache, uint> updateColumnCountHandler;
		private Func<TableTreeViewColumnWidthCache, bool> updateRequestedSizesHandler;
		private Func<uint, TableTreeViewColumnWidthCache, bool> updateAbsoluteSizesHandler;
		private uint maxNodeWidth;
		private uint totalHeight;
		private uint nodeCount;

		public uint MaxNodeWidth { get { return maxNodeWidth; } }
		public uint TotalHeight { get { return totalHeight; } }
		public uint NodeCount { get { return nodeCount; } }

		public TableTreeViewGetSizeRequestsVisitor(TableTreeView<TKey> treeListView,
		                                           TableTreeViewColumnWidthCaches columnWidthCaches,
		                                           Func<TableTreeViewColumnWidthCache, uint> updateColumnCountHandler,
		                                           Func<TableTreeViewColumnWidthCache, bool> updateRequestedSizesHandler,
		                                           Func<uint, TableTreeViewColumnWidthCache, bool> updateAbsoluteSizesHandler)
		{
			this.treeListView = treeListView;
			this.columnWidthCaches = columnWidthCaches;
			this.updateColumnCountHandler = updateColumnCountHandler;
			this.updateRequestedSizesHandler = updateRequestedSizesHandler;
			this.updateAbsoluteSizesHandler = updateAbsoluteSizesHandler;
		}
		
		/// <summary>
		/// Nodes whose type has no column set are not measured or counted, but the method still
		/// returns true.
		/// </summary>
		protected override bool VisitInternal(ITableModel<TKey> model,
		                                      TKey nodeKey)
		{
			int nodeType = this.treeListView.GetNodeType(nodeKey);
			TableTreeViewColumnSet<TKey> columnSet;
			if (this.treeListView.ColumnSets.TryGetSet(nodeType,
			                                           out columnSet)) {
				TableTreeViewColumnWidthCache columnWidthCache = this.columnWidthCaches.GetOrCreate(nodeType,
				                                                                                    this.updateColumnCountHandler,
				                                                                                    this.updateRequestedSizesHandler,
				                                                                                    this.updateAbsoluteSizesHandler);

				// MaxDepth is raised before partitioning, so the indentation accounts for the
				// deepest node of this type seen so far.
				columnWidthCache.MaxDepth = Math.Max(columnWidthCache.MaxDepth,
				                                     this.currentNodeDepth);

				NodeTypeInfo nodeTypeInfo = this.GetNodeTypeInfo(nodeType, columnWidthCache);

				// The available width is passed as uint.MaxValue; ContentPosition gives where
				// column content starts after indentation and is the starting value of the node's
				// total width.
				this.treeListView.GetNodePartitioning(uint.MaxValue,
				                                      this.currentNodeDepth,
				                                      columnWidthCache.MaxDepth,
				                                      this.currentNodePartitioning);
				uint totalWidth = this.currentNodePartitioning.ContentPosition;
				uint totalNodeHeight = 0;
				uint totalNodeHeight2 = 0;

				bool doCellUpdates = true;
				// With a fixed node height, that height is the starting row height and the style's
				// total node height is what gets summed; renderers are then skipped unless some
				// column sizes to its content.
				int? fixedHeight = this.treeListView.DrawStyle.FixedNodeHeight;
				if (fixedHeight != null) {
					fixedHeight = this.treeListView.DrawStyle.FixedNodeHeight;
					totalNodeHeight = (uint)fixedHeight.Value;
					totalNodeHeight2 = this.treeListView.DrawStyle.TotalNodeHeight;
					doCellUpdates = false;
				}

				bool drawVariableHeight = false;
				// A visible column with a negative WidthRequest sizes to its content, which forces
				// renderer measurement even when the node height is fixed.
				foreach (TableTreeViewColumn<TKey> column in columnSet.EnumerateColumns()) {
					if (column.Visible && column.WidthRequest < 0) {
						drawVariableHeight = true;
						break;
					}
				}

				bool updateCellRenderers = drawVariableHeight || doCellUpdates;

				Rectangle cellArea = Rectangle.Empty;
				uint newMaximumRowHeight;
				uint cellRequestedHeight = 0;
				uint maximumRowHeight = totalNodeHeight;

				TableTreeViewNodeInfo<TKey> nodeInfo = this.treeListView.GetOrCreateNodeInfo2(nodeKey,
				                                                                          false,
				                                                                          false,
				                                                                          updateCellRenderers);
				// Advances for every column, visible or not, so it stays aligned with the Widths
				// array.
				uint columnIndex = 0;

				foreach (TableTreeViewColumn<TKey> column
				         in columnSet.EnumerateColumns()) {
					if (column.Visible) {
						uint width = column.MinWidth;

						// Each renderer that UpdateCellRenderer accepts reports its sizes. The row
						// height keeps the largest reported value, and the reported requested
						// widths are summed into cellRequestedHeight for this column.
						if (updateCellRenderers) {
							cellRequestedHeight = 0;
							foreach (ICellRenderer cellRenderer
							         in column.EnumerateCellRenderers()) {
								if (column.UpdateCellRenderer(cellRenderer,
								                              nodeInfo,
								                              model,
								                              nodeKey)) {
									int cellWidth;
									int cellHeight;
									uint cellRequestedWidth;
									cellRenderer.GetSize(this.treeListView,
									                     ref cellArea,
									                     out cellWidth,
									                     out cellHeight,
									                     out cellRequestedWidth,
									                     out newMaximumRowHeight);
									maximumRowHeight = Math.Max(maximumRowHeight,
									                            newMaximumRowHeight);
									cellRequestedHeight += cellRequestedWidth;
								}
							}
						}

						// Width starts at MinWidth, a positive request raises it to that request,
						// and a negative one raises it to the summed renderer size. For example,
						// MinWidth 20 with a request of 50 gives 50.
						int totalWidthRequest = column.WidthRequest;
						if (totalWidthRequest > 0) {
							width = Math.Max(width,
							                 (uint)column.WidthRequest);
						}
						else if (totalWidthRequest < 0) {
							if (!updateCellRenderers) {
								cellRequestedHeight = 0;
							}
							foreach (ICellRenderer cellRenderer
							         in column.EnumerateCellRenderers()) {
								if (column.UpdateCellRenderer(cellRenderer,
								                              nodeInfo,
								                              model,
								                              nodeKey)) {
									if (!updateCellRenderers) {
										int cellWidth;
										int cellHeight;
										uint cellRequestedWidth;
										cellRenderer.GetSize(this.treeListView,
										                     ref cellArea,
										                     out cellWidth,
										                     out cellHeight,
										                     out cellRequestedWidth,
										                     out newMaximumRowHeight);
										maximumRowHeight = Math.Max(maximumRowHeight,
										                            newMaximumRowHeight);
										cellRequestedHeight += cellRequestedWidth;
									}
									width = Math.Max(width,
									                 cellRequestedHeight);
								}
							}
						}

						// A MaxWidth of zero or less means no upper limit; otherwise it caps the
						// width, so the 50 from a request would become 40 under a MaxWidth of 40.
						if (column.MaxWidth > 0 && width > column.MaxWidth) {
							width = column.MaxWidth;
						}

						// The stored width is the largest seen for this column across nodes of the
						// type, while totalWidth below adds only this node's own width.
						long newWidth = Math.Max(nodeTypeInfo.Widths[columnIndex],
						                         (long)width);

						nodeTypeInfo.Widths[columnIndex] = (int)newWidth;
						columnWidthCache.SetRequestedWidth(columnIndex, (int)newWidth);

						totalWidth += width;
					}
					++columnIndex;
				}

				totalNodeHeight = maximumRowHeight;
				// The widest node seen so far, counting its indentation.
				this.maxNodeWidth = Math.Max(this.maxNodeWidth, totalWidth);
				
				nodeTypeInfo.MaximumHeight = Math.Max(nodeTypeInfo.MaximumHeight,
				                                      (int)totalNodeHeight);
				// The cache receives the type's largest row height seen so far in this walk, not
				// just this node's height.
				columnWidthCache.RequestedMaximumNodeHeight = nodeTypeInfo.MaximumHeight;

				// The fixed total node height is added; without a fixed height the measured row
				// height is added.
				if (fixedHeight == null) {
					totalNodeHeight2 = totalNodeHeight;
				}
				// The cache keeps adding node heights across visits, so the sum only starts from
				// zero after its requested heights are invalidated.
				columnWidthCache.RequestedTotalHeight += (int)totalNodeHeight2;

				++nodeCount;
				totalHeight += totalNodeHeight2;
			}
			
			return true;
		}

		protected override bool EnterInternal(ITableModel<TKey> model,
		                                      TKey nodeKey)
		{
			// A collapsed node returns false and leaves the depth unchanged; an expanded node puts
			// its children one level deeper.
			if (this.treeListView.IsNodeExpanded(nodeKey)) {
				++this.currentNodeDepth;
				return true;
			}
			else {
				return false;
			}
		}

		protected override void LeaveInternal(ITableModel<TKey> model,
		                                      TKey nodeKey)
		{
			// Pairs with the increment in EnterInternal, returning to the parent's depth once the
			// subtree is done.
			--this.currentNodeDepth;
		}
	}
}
