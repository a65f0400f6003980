using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
	/// <summary>
	/// Per node type cache of requested column widths and heights and of computed widths per tree
	/// depth; missing values are filled lazily through the handlers passed in.
	/// </summary>
	public class TableTreeViewColumnWidthCache
	{
		private readonly Func<TableTreeViewColumnWidthCache, UInt32> updateColumnCountHandler;
		private readonly Func<TableTreeViewColumnWidthCache, bool> updateRequestedSizesHandler;
		private readonly Func<UInt32, TableTreeViewColumnWidthCache, bool> updateAbsoluteSizesHandler;

		private readonly Dictionary<UInt32, UInt32[]> absoluteColumnWidthsByDepth =
			new Dictionary<UInt32, UInt32[]>();

		public event EventHandler ColumnWidthsModified;

		private bool containsColumnsThatShouldMatchContent;
		private Int32[] requestedColumnWidths;
		private Int32? requestedTotalHeight;
		private Int32? requestedMaximumRowHeight;
		private UInt32? absoluteMaximumRowHeight;

		public TableTreeViewColumnWidthCache(Int32 nodeTypeId, Func<TableTreeViewColumnWidthCache, UInt32> updateColumnCountHandler,
			Func<TableTreeViewColumnWidthCache, bool> updateRequestedSizesHandler,
			Func<UInt32, TableTreeViewColumnWidthCache, bool> updateAbsoluteSizesHandler)
		{
			this.NodeTypeId = nodeTypeId;
			this.updateColumnCountHandler = updateColumnCountHandler;
			this.updateRequestedSizesHandler = updateRequestedSizesHandler;
			this.updateAbsoluteSizesHandler = updateAbsoluteSizesHandler;
		}

		public Int32 NodeTypeId { get; private set; }
		public UInt32 MaxDepth { get; set; }

		//Walk the tree to get the calculated column widths for each column based on
		//the requested width of all the columns.
		public bool UpdateRequestedSizes()
		{
			return this.updateRequestedSizesHandler != null && this.updateRequestedSizesHandler(this);
		}

		public bool UpdateAbsoluteSizes()
		{
			if (this.updateAbsoluteSizesHandler != null)
			{
				// Depths run from 0 to MaxDepth - 1; with MaxDepth 0 no depth is updated but true
				// is still returned.
				for (UInt32 depth = 0; depth < this.MaxDepth; depth++)
				{
					this.updateAbsoluteSizesHandler(depth, this);
				}

				return true;
			}

			return false;
		}

		public Int32[] RequestedColumnWidths
		{
			get
			{
				if (this.requestedColumnWidths == null)
				{
					// The array must exist before the handler runs, since the handler fills it
					// through SetRequestedWidth.
					this.requestedColumnWidths = new Int32[this.GetColumnCount()];
					this.containsColumnsThatShouldMatchContent = false;

					// Unlike UpdateRequestedSizes, this calls the handler with no null check.
					if (!this.updateRequestedSizesHandler(this))
					{
						//Set the widths to match its content
						for (var i = 0; i < this.ColumnCount; i++)
						{
							// When the handler reports failure, every column falls back to
							// MATCH_CONTENT.
							this.requestedColumnWidths[i] = TableTreeViewColumnWidth.MATCH_CONTENT;
						}
					}
					else
					{
						foreach (var width in this.requestedColumnWidths)
						{
							if (width == TableTreeViewColumnWidth.MATCH_CONTENT)
							{
								this.containsColumnsThatShouldMatchContent = true;
								break;
							}
						}
					}
				}

				return this.requestedColumnWidths;
			}
		}

		public Int32 RequestedTotalHeight
		{
			get
			{
				if (this.requestedTotalHeight == null)
				{
					this.updateRequestedSizesHandler(this);

					// Still null after the handler runs means no height was requested, so
					// MATCH_CONTENT is returned without being cached and the next read calls the
					// handler again.
					if (this.requestedTotalHeight == null)
					{
						return TableTreeViewColumnWidth.MATCH_CONTENT;
					}
				}

				return this.requestedTotalHeight.Value;
			}
			set
			{
				this.requestedTotalHeight = value;
			}
		}

		public Int32 RequestedMaximumNodeHeight
		{
			get
			{
				if (this.requestedMaximumRowHeight == null)
				{
					this.updateRequestedSizesHandler(this);

					if (this.requestedMaximumRowHeight == null)
					{
						return TableTreeViewColumnWidth.MATCH_CONTENT;
					}
				}

				return this.requestedMaximumRowHeight.Value;
			}

			set
			{
				this.requestedMaximumRowHeight = value;
			}
		}

		public UInt32 AbsoluteMaximumRowHeight
		{
			get
			{
				if (this.absoluteMaximumRowHeight == null)
				{
					// Only depth 0 is computed to find the row height.
					this.updateAbsoluteSizesHandler(0, this);

					if (this.absoluteMaximumRowHeight == null)
					{
						// Zero is returned without being cached, so the handler runs again on the
						// next read.
						return 0;
					}
				}

				return this.absoluteMaximumRowHeight.Value;
			}

			set
			{
				this.absoluteMaximumRowHeight = value;
			}
		}

		private UInt32 totalWidth;

		public UInt32 TotalWidth
		{
			get
			{
				return this.totalWidth;
			}
			set
			{
				// Setting the same width again skips invalidation and the ColumnWidthsModified
				// event.
				if (this.totalWidth != value)
				{
					this.totalWidth = value;

					//Invalidate the cache if the total width has changed
					this.InvalidateAbsoluteWidths();
				}
			}
		}

		public UInt32? ColumnCount { get; private set; }

		public UInt32 GetColumnCount()
		{
			//See if the count is known
			if (this.ColumnCount != null)
			{
				return this.ColumnCount.Value;
			}

			//If it's not then calculate it
			this.ColumnCount = this.updateColumnCountHandler(this);

			//Return the new count
			return this.ColumnCount.Value;
		}

		//Return the number of pixels as currently requested by the column / all the columns
		public Int32 GetRequestedWidth(UInt32 columnIndex)
		{
			return this.RequestedColumnWidths[columnIndex];
		}

		//Return the number of pixels as calculated by the column overflow calculation methods
		//based on all the requested widths for the node type.
		public UInt32 GetAbsoluteColumnWidth(UInt32 depth, UInt32 columnIndex)
		{
			uint[] widths;

			if (!this.absoluteColumnWidthsByDepth.TryGetValue(depth, out widths))
			{
				// The zeroed array is stored before the handler runs so that the handler's
				// SetAbsoluteWidth calls write into this same array.
				widths = new UInt32[this.GetColumnCount()];

				for (var i = 0; i < this.ColumnCount; i++)
				{
					widths[i] = 0;
				}

				this.absoluteColumnWidthsByDepth.Add(depth, widths);

				this.updateAbsoluteSizesHandler(depth, this);
			}

			// An index at or beyond the column count throws IndexOutOfRangeException.
			return widths[columnIndex];
		}

		public void InvalidateColumnCount()
		{
			//Invalidate the cached column widths - the column count and requested widths
			//are tightly coupled
			this.ColumnCount = null;

			//Invalidate the cached column widths
			//to cause them to be regenerated on next request
			this.InvalidateRequestedWidths();
		}

		public void InvalidateRequestedWidths()
		{
			//Invalidate the cached column widths
			//to cause them to be regenerated on next request
			this.requestedColumnWidths = null;

			//Invalidate the absolute widths since the
			//requested widths are used to calculate the
			//absolute widths
			this.InvalidateAbsoluteWidths();
		}

		public void InvalidateRequestedTotalHeight()
		{
			this.requestedTotalHeight = null;
		}

		public void InvalidateAbsoluteWidths()
		{
			//Invalidate the cached column widths
			//to cause them to be regenerated on next request
			this.absoluteColumnWidthsByDepth.Clear();

			//Emit the column widths modified event
			//so that it's possible to react on
			//that something in the layout has changed
			this.EmitColumnWidthsModified();
		}

		public void InvalidateRequestedMaximumRowHeight()
		{
			this.requestedMaximumRowHeight = null;
			this.InvalidateAbsoluteMaximumRowHeight();
			this.InvalidateRequestedTotalHeight();
		}

		public void InvalidateAbsoluteMaximumRowHeight()
		{
			this.absoluteMaximumRowHeight = null;
		}

		public void EmitColumnWidthsModified()
		{
			var handler = this.ColumnWidthsModified;
			handler?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Zeroed columns then count as FILL_CELL; the containsColumnsThatShouldMatchContent flag
		/// is not recomputed.
		/// </summary>
		public void ResetRequestedColumnWidths()
		{
			if (this.requestedColumnWidths != null)
			{
				for (var i = 0; i < this.ColumnCount; i++)
				{
					this.requestedColumnWidths[i] = 0;
				}
			}
		}

		public void SetRequestedWidth(UInt32 columnIndex, Int32 requestedWidth)
		{
			//Cache the requested width
			if (this.requestedColumnWidths != null)
			{
				this.requestedColumnWidths[columnIndex] = requestedWidth;
			}
			else
			{
				// A new array starts at zero, so every other column reads as FILL_CELL until it is
				// set.
				this.requestedColumnWidths = new Int32[this.GetColumnCount()];

				this.requestedColumnWidths[columnIndex] = requestedWidth;
			}
		}

		public void SetAbsoluteWidth(UInt32 depth, UInt32 columnIndex, UInt32 columnWidth)
		{
			UInt32[] absoluteColumnWidths;

			// An array created here for an unknown depth is not stored in the dictionary, so the
			// written width is lost; only depths that GetAbsoluteColumnWidths or
			// GetAbsoluteColumnWidth already created keep values.
			if (!this.absoluteColumnWidthsByDepth.TryGetValue(depth, out absoluteColumnWidths))
			{
				absoluteColumnWidths = new UInt32[this.GetColumnCount()];

				for (var i = 0; i < this.ColumnCount; i++)
				{
					absoluteColumnWidths[i] = 0;
				}
			}

			absoluteColumnWidths[columnIndex] = columnWidth;
		}

		public UInt32[] GetAbsoluteColumnWidths(UInt32 depth)
		{
			UInt32[] widths;

			if (!this.absoluteColumnWidthsByDepth.TryGetValue(depth, out widths))
			{
				widths = new UInt32[this.GetColumnCount()];

				for (var i = 0; i < this.ColumnCount; i++)
				{
					widths[i] = 0;
				}

				this.absoluteColumnWidthsByDepth.Add(depth, widths);

				this.updateAbsoluteSizesHandler(depth, this);
			}

			// Returns the cached array itself, so changes by the caller alter the cache.
			return widths;
		}
	}
}
