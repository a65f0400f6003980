using ZALRIVO.Common.Tables;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers;
using System;
using System.Linq;
using System.Drawing;
using ZALRIVO.Common.Logging;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.Rendering
{
	/// <summary>
	///   Default renderer for the tree list view
	/// </summary>
	public class TableTreeViewRenderer<TKey> : ITableTreeViewRenderer<TKey>
	{
		/// <summary>
		///   Tree list view currently using the renderer
		/// </summary>
		[Obsolete("Remove! All information should be retrieved via the renderer, or the nodeInfo")]
		protected TableTreeView<TKey> TableTreeView { get; private set; }

		/// <summary>
		///   Constructor
		/// </summary>
		public TableTreeViewRenderer(TableTreeView<TKey> tableTreeView)
		{
			// Inert cells default to a light grey that is half-blended toward the selection color,
			// so with alpha 0.5 a selected inert cell sits midway between grey and the highlight.
			this.InertCellBackgroundColor = new Color3b(211, 211, 211);
			this.InertCellBackgroundAlpha = 0.5f;
			this.TableTreeView = tableTreeView;
		}

		#region Common global renderer state

		/// <summary>
		///   Common global renderer state
		/// </summary>
		protected CellRendererState GlobalRendererState { get; private set; }

		/// <summary>
		///   Called before drawing the table
		/// </summary>
		/// <param name="globalRendererState">Global renderer state</param>
		public virtual void Begin(CellRendererState globalRendererState)
		{
			// Kept for subclasses to read during the draw pass. It is replaced on every Begin and
			// never cleared by End.
			this.GlobalRendererState = globalRendererState;
		}

		/// <summary>
		///   Called after drawing the table
		/// </summary>
		public virtual void End() { }

		#endregion

		#region Expander

		/// <summary>
		///   Called to draw the node expander
		/// </summary>
		/// <param name="context"> Target render context </param>
		/// <param name="cellRectangle"> Rectangle of the cell of the expander </param>
		/// <param name="expanderSize">Expander size</param>
		/// <param name="expanded"> Controls what whether the expanded state (true) or the collapsed state (false) of the expander is drawn </param>
		public virtual void DrawExpander
			(IRenderContext context, IRectangle cellRectangle, uint expanderSize, bool expanded)
		{
			var outerWidth = expanderSize;
			var outerHeight = expanderSize;

			double x, y;
			// Centers an expanderSize square in the cell. With a 20 pixel wide cell at X 0 and a
			// size of 8, x comes out near 6.
			TextPosition.Center.GetPosition(cellRectangle, new Rectangle(0, 0, outerWidth, outerHeight), 0d, 0d, out x, out y);

			context.SetLineWidth(1);

			context.SetColor(Color3b.Black);
			if (expanded)
			{
				// Coordinates are truncated to whole pixels, so a fractional centre position
				// rounds toward zero before the polygon is built.
				var offsetX = (int)x;
				var x2 = (int)(x + expanderSize);

				var offsetY = (int)y;
				var y2 = (int)(y + expanderSize);

				// Fill down pointing triangle
				Point[] arrowHead = 
				{
					new Point(x2, offsetY),    /* Point 1 */ 
					new Point(x2, y2),         /* Point 2 */ 
					new Point(offsetX, y2) /* Point 3 */ 
				};

				// The expanded marker is a filled triangle in the lower right corner of the
				// square: right edge, bottom edge and the diagonal between them.
				context.FillPolygon(arrowHead);
			}
			else
			{
				// Insets the collapsed arrow by 2 pixels on each side horizontally. With an
				// expanderSize of 8 it spans only 4 pixels, and a size under 4 makes x2p land left
				// of x1p.
				const int PointShift = 2;

				var x1p = (int)x + PointShift;
				var x2p = (int)(x + expanderSize) - PointShift;
				var y1p = (int)y;
				var y2p = (int)(y + expanderSize);

				// The line style is set only on this branch because DrawPolygon strokes the
				// outline, while FillPolygon in the expanded branch does not use it.
				context.SetLineStyle(LineStyle.Solid);

				// Draw an open right pointing triangle
				var middle = (y1p + y2p) / 2;

				Point[] arrowHead =
				{
					new Point(x1p, y1p),    /* Point 1 */ 
					new Point(x2p, middle), /* Point 2 */ 
					new Point(x1p, y2p) /* Point 3 */ 
				};

				// The collapsed marker is an open, outlined triangle pointing right, with its tip
				// at the vertical middle of the square.
				context.DrawPolygon(arrowHead);
			}
		}

		#endregion

		#region Background rendering

		/// <summary>
		///   Get the backround color for a given rendererState
		/// </summary>
		/// <param name="rendererState">Renderer state</param>
		/// <returns>Background color</returns>
		public Color3b GetBackgroundColor(CellRendererState rendererState)
		{
			// Insensitive takes priority over selection, so a disabled row never shows the
			// highlight.
			if (rendererState.HasFlag(CellRendererState.Insensitive))
				return Color3b.LightGray;

			if (rendererState.HasFlag(CellRendererState.Selected))
			{
				// Only a selected row in a focused view gets the system highlight. An unfocused
				// selection falls back to the control face color.
				if (rendererState.HasFlag(CellRendererState.Focused))
					return new Color3b(System.Drawing.SystemColors.Highlight.R,
					                   System.Drawing.SystemColors.Highlight.G,
					                   System.Drawing.SystemColors.Highlight.B);

				return new Color3b(System.Drawing.SystemColors.Control.R,
				                   System.Drawing.SystemColors.Control.G,
				                   System.Drawing.SystemColors.Control.B);
			}
			return UiHelper.ToCommon(System.Drawing.SystemColors.Window);
		}

		/// <summary>
		///   Color used to blend areas that are inside the tree but don't have nodes.
		/// </summary>
		public Color3b InertCellBackgroundColor { get; protected set; }

		/// <summary>
		///   Alpha used when blending the inert (empty) cells. Setting this to 0 disables blending, and to 1 makes all inert cells the same color.
		/// </summary>
		public float InertCellBackgroundAlpha { get; protected set; }

		public Color3b GetBackgroundColor(CellRendererState rendererState, CellRendererMode rendererMode)
		{
			// Insensitive cells and inert cells share the same grey base. Selection is blended on
			// top of it by InertCellBackgroundAlpha instead of replacing it.
			if (rendererState.HasFlag(CellRendererState.Insensitive) || rendererMode == CellRendererMode.Inert)
			{
				if (rendererState.HasFlag(CellRendererState.Selected))
				{
					if (rendererState.HasFlag(CellRendererState.Focused))
						return InertCellBackgroundColor.Blend(
							UiHelper.ToCommon(System.Drawing.SystemColors.Highlight), InertCellBackgroundAlpha);
					return InertCellBackgroundColor.Blend(
						UiHelper.ToCommon(System.Drawing.SystemColors.Control), InertCellBackgroundAlpha);
				}
				return InertCellBackgroundColor;
			}
			else
			{
				if (rendererState.HasFlag(CellRendererState.Selected))
				{
					if (rendererState.HasFlag(CellRendererState.Focused))
						return UiHelper.ToCommon(System.Drawing.SystemColors.Highlight);
					return UiHelper.ToCommon(System.Drawing.SystemColors.Control);
				}
				return UiHelper.ToCommon(System.Drawing.SystemColors.Window);
			}
		}

		/// <summary>
		/// Override point for per-node coloring. The state-dependent overloads blend selection
		/// colors onto this base.
		/// </summary>
		public virtual Color3b GetBaseBackgroundColor(TableTreeViewNodeInfo<TKey> nodeInfo)
		{
			return UiHelper.ToCommon(System.Drawing.SystemColors.Window);
		}

		/// <summary>
		///   Get the backround color for a given rendererState
		/// </summary>
		/// <param name="nodeInfo">Node information</param>
		/// <param name="rendererState">Renderer state</param>
		/// <returns>Background color</returns>
		public virtual Color3b GetBackgroundColor(TableTreeViewNodeInfo<TKey> nodeInfo, CellRendererState rendererState)
		{
			// Blend weights are fixed: 0.5 toward grey when insensitive, 0.7 toward highlight when
			// focused and selected, and 0.5 toward the control color when selected without focus.
			var baseColor = GetBaseBackgroundColor(nodeInfo);
			if (rendererState.HasFlag(CellRendererState.Insensitive))
				return baseColor.Blend(Color3b.LightGray, 0.5);

			if (rendererState.HasFlag(CellRendererState.Selected))
			{
				if (rendererState.HasFlag(CellRendererState.Focused))
					return baseColor.Blend(UiHelper.ToCommon(System.Drawing.SystemColors.Highlight), 0.7);
				return baseColor.Blend(UiHelper.ToCommon(System.Drawing.SystemColors.Control), 0.5);
			}
			return baseColor;
		}

		/// <summary>
		///   Called to draw the table background
		/// </summary>
		/// <param name="context">Render context</param>
		/// <param name="tableRectangle">Rectangle (interior coordinates) of the table</param>
		/// <param name="rendererState">Renderer state</param>
		public virtual void DrawTableBackground(IRenderContext context, IRectangle tableRectangle, CellRendererState rendererState)
		{
			// Only the part inside the clip rectangle is filled. A null intersection means nothing
			// is visible and nothing is drawn.
			var rectangle = RectangleHelper.GetIntersection(tableRectangle, context.ClipRectangle);
			if (rectangle != null)
			{
				context.SetColor(GetBackgroundColor(rendererState));
				context.FillRectangle(rectangle);
			}
		}

		/// <summary>
		///   Called to draw a node background
		/// </summary>
		/// <param name="context"> Target render context </param>
		/// <param name="nodeInfo"> Node Info </param>
		/// <param name="nodeRectangle"> Rectangle (interior coordinates) of the node </param>
		/// <param name="rendererState"> Renderer state </param>
		[Obsolete("Override DrawNodeBackground with an additional rowRectangle parameter, instead of this one")]
		public virtual void DrawNodeBackground(IRenderContext context, TableTreeViewNodeInfo<TKey> nodeInfo, Rectangle nodeRectangle, CellRendererState rendererState)
		{
			var rectangle = RectangleHelper.GetIntersection(nodeRectangle, context.ClipRectangle);
			if (rectangle != null)
			{
				context.SetColor(GetBackgroundColor(nodeInfo, rendererState));
				context.FillRectangle(rectangle);
			}
		}

		/// <summary>
		///   Called to draw a node background
		/// </summary>
		/// <param name="context"> Target render context </param>
		/// <param name="nodeInfo"> Node Info </param>
		/// <param name="rowRectangle"> Rectangle (interior coordinates) of the row cell area </param>
		/// <param name="nodeRectangle"> Rectangle (interior coordinates) of the node </param>
		/// <param name="rendererState"> Renderer state </param>
		/// <param name="backgroundColor"> Returns the actual background color </param>
		public virtual void DrawNodeBackground(IRenderContext context, TableTreeViewNodeInfo<TKey> nodeInfo, IRectangle rowRectangle, IRectangle nodeRectangle, ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers.CellRendererState rendererState, out Color3b backgroundColor)
		{
			// When the node lies outside the clip, the out color is null, so callers must handle a
			// null background.
			var rectangle = RectangleHelper.GetIntersection(nodeRectangle, context.ClipRectangle);
			if (rectangle != null)
			{
				backgroundColor = GetBackgroundColor(nodeInfo, rendererState);
				context.SetColor(backgroundColor);
				context.FillRectangle(rectangle);
			}
			else
				backgroundColor = null;
		}

		/// <summary>
		///   Called to draw a cell background, after the node is drawn
		/// </summary>
		/// <param name="context"> Target render context </param>
		/// <param name="nodeInfo"> Node Info </param>
		/// <param name="column">Column being drawn</param>
		/// <param name="cellRectangle">Interior coordinates of the cell</param>
		/// <param name="rendererState"> Renderer state </param>
		/// <param name="cellRendererMode">Cell renderer mode</param>
		/// <param name="backgroundColor"> Returns the actual background color </param>
		public virtual void DrawCellBackground
			(IRenderContext context, TableTreeViewNodeInfo<TKey> nodeInfo, TableTreeViewColumn<TKey> column,
				IRectangle cellRectangle,
				CellRendererState rendererState, CellRendererMode cellRendererMode, out Color3b backgroundColor)
		{
			// The default draws nothing and reports a null color. Callers then keep the node
			// background that was already drawn.
			backgroundColor = null;
		}

		/// <summary>
		///   Called to draw the indentation at the beginning of a node
		/// </summary>
		/// <param name="context"> Target render context </param>
		/// <param name="nodeInfo">Node information</param>
		/// <param name="value">Cell value</param>
		/// <param name="rowKey">Row key of the indentation</param>
		/// <param name="rowRectangle">Rectangle of the row</param>
		/// <param name="cellRectangle"> Rectangle of the cell of the node (indentation included) </param>
		/// <param name="clipRectangle">Clip rectangle</param>
		/// <param name="rendererState"> Renderer state </param>
		public virtual void DrawNodeIndentation
			(IRenderContext context, TableTreeViewNodeInfo<TKey> nodeInfo, object value, TKey rowKey, IRectangle rowRectangle, IRectangle cellRectangle, IRectangle clipRectangle, CellRendererState rendererState)
		{
		}

		/// <summary>
		///   Called to draw the background when a node is focused but not the cells
		/// </summary>
		/// <param name="context"> Target render context </param>
		/// <param name="nodeRectangle"> Rectangle (interior coordinates) of the node </param>
		/// <param name="rendererState"> Renderer state </param>
		public virtual void DrawNodeFocus
			(IRenderContext context, IRectangle nodeRectangle, CellRendererState rendererState)
		{
			context.SetLineStyle(LineStyle.Solid);
			context.SetColor(Color3b.Black);
			context.SetLineWidth(1);
			// Width and height shrink by 1 so that a 1 pixel outline stays inside the node
			// rectangle and is not cut off at the right and bottom edges.
			context.DrawRectangle(new Rectangle(nodeRectangle.X, nodeRectangle.Y, nodeRectangle.Width - 1, nodeRectangle.Height - 1));
		}

		/// <summary>
		///   Called to draw the focus rectangle inside a node cell
		/// </summary>
		/// <param name="context">Render context</param>
		/// <param name="nodeInfo">Node Info</param>
		/// <param name="value">Cell value</param>
		/// <param name="nodeKey">Key of the node containing the focused cell</param>
		/// <param name="nodeRectangle">Interior coordinates of the node</param>
		/// <param name="cellRectangle">Interior coordinates of the cell</param>
		/// <param name="clipRectangle">Clip rectangle</param>
		/// <param name="rendererState">Renderer state</param>
		public virtual void DrawCellFocus
			(IRenderContext context, TableTreeViewNodeInfo<TKey> nodeInfo, object value, TKey nodeKey, IRectangle nodeRectangle, IRectangle cellRectangle, IRectangle clipRectangle, CellRendererState rendererState)
		{
			context.SetLineStyle(LineStyle.Solid);
			context.SetColor(Color3b.Black);
			context.SetLineWidth(2);
			// Inset so that the 2 pixel pen stays inside the cell and does not cover the vertical
			// grid line at its left edge.
			context.DrawRectangle(new Rectangle(cellRectangle.X + 2, cellRectangle.Y + 1, cellRectangle.Width - 3, cellRectangle.Height - 2));
		}

		#endregion

		#region Grid lines

		/// <summary>
		///   Called to get the color of grid lines
		/// </summary>
		/// <param name="value">Cell value</param>
		/// <param name="depth">Depth of the cell</param>
		/// <param name="rowKey">Row key of the cell</param>
		/// <param name="rendererState">Renderer state</param>
		/// <returns>Color of the grid lines</returns>
		public virtual Color3b GetGridColor(object value, TKey rowKey, int depth, CellRendererState rendererState)
		{
			// Returning null from an override suppresses the grid lines for that cell.
			return TableTreeView.DrawStyle.GridColor;
		}

		/// <summary>
		///   Called to draw a node vertical grid
		/// </summary>
		/// <param name="context"> Target render context </param>
		/// <param name="nodeInfo">Node Info</param>
		/// <param name="value">Cell value</param>
		/// <param name="cellRectangle"> Rectangle of the cell </param>
		/// <param name="rendererState"> Renderer state </param>
		public void DrawVerticalGrid
			(IRenderContext context, TableTreeViewNodeInfo<TKey> nodeInfo, object value, IRectangle cellRectangle, CellRendererState rendererState)
		{
			var gridColor = GetGridColor(value, nodeInfo.Key, nodeInfo.Depth, rendererState);
			if (gridColor != null)
			{
				var columnLeftPosition = cellRectangle.X;
				var clipRectangle = context.ClipRectangle;
				// Columns are only at the left of the cell since the grid belongs to the columns
				if (columnLeftPosition >= clipRectangle.X && columnLeftPosition < clipRectangle.X + clipRectangle.Width)
				{
					// Clamps the vertical extent to the clip. An empty overlap makes y1 not less
					// than y2, and then nothing is drawn.
					var y1 = Math.Max(clipRectangle.Y, cellRectangle.Y);
					var y2 = Math.Min(clipRectangle.Y + (int)clipRectangle.Height, cellRectangle.Y + (int)cellRectangle.Height);
					if (y1 < y2)
					{
						context.SetColor(gridColor);
						context.SetLineStyle(this.TableTreeView.DrawStyle.GridStyle);
						context.SetLineWidth(this.TableTreeView.DrawStyle.VerticalGridWidth);
						context.DrawLine(columnLeftPosition, y1, columnLeftPosition, y2);
					}
				}
			}
		}

		/// <summary>
		///   Called to draw a node horizontal grid
		/// </summary>
		/// <param name="context">Render context</param>
		/// <param name="nodeInfo">Node info</param>
		/// <param name="value">Cell value</param>
		/// <param name="nodePartitioningInfo">Node partitioning information</param>
		/// <param name="nodeRectangle">Node rectangle</param>
		/// <param name="rendererState"> Renderer state </param>
		public void DrawHorizontalGrid
			(IRenderContext context, TableTreeViewNodeInfo<TKey> nodeInfo, object value, NodePartitioningInfo nodePartitioningInfo, IRectangle nodeRectangle, CellRendererState rendererState)
		{
			var gridColor = GetGridColor(value, nodeInfo.Key, nodeInfo.Depth, rendererState);
			if (gridColor != null)
			{
				// The line sits on the node's bottom edge, taken from nodeInfo and not from
				// nodeRectangle.
				var nodeBottom = nodeInfo.Y + nodeInfo.Height;
				var clipRectangle = context.ClipRectangle;
				// The nodes are inside the cells, so the horizontal grid lines belong to the nodes
				if (nodeBottom >= clipRectangle.Y && nodeBottom < clipRectangle.Y + clipRectangle.Height)
				{
					var x1 = Math.Max(clipRectangle.X, nodeRectangle.X);
					var x2 = Math.Min(clipRectangle.X + (int)clipRectangle.Width, nodeRectangle.X + (int)nodeRectangle.Width);
					if (x1 < x2)
					{
						context.SetLineStyle(this.TableTreeView.DrawStyle.GridStyle);
                        // The horizontal line always uses the style's color and a width of 1. Any
                        // per-cell color from GetGridColor only decides whether the line is drawn
                        // at all.
                        context.SetColor(this.TableTreeView.DrawStyle.GridColor);
						context.SetLineWidth(1);
						context.DrawLine(x1, nodeBottom, x2, nodeBottom);
					}
				}
			}
		}

		#endregion

		#region Drop destination

		/// <summary>
		///   Called to draw a drop destination
		/// </summary>
		/// <param name="context"> Render context </param>
		/// <param name="nodeRectangle"> Node rectangle </param>
		/// <param name="position"> Relative position of the dragged node </param>
		public void DrawDropDestination(IRenderContext context, IRectangle nodeRectangle, RelativeTreePosition position)
		{
			if (nodeRectangle != null)
			{
				var dropRectangle = new MutableRectangle(nodeRectangle);
				switch (position)
				{
				case RelativeTreePosition.Into:
					context.SetLineStyle(LineStyle.Solid);
					context.SetColor(Color3b.Red);
					context.SetLineWidth(1);
					// Make box higher
					if (dropRectangle.Y > 0)
					{
						dropRectangle.Y--;
						dropRectangle.Height++;
					}
					context.DrawRectangle(dropRectangle);
					break;
				case RelativeTreePosition.Before:
					{
						context.SetLineStyle(LineStyle.Solid);
						context.SetColor(Color3b.Red);
						context.SetLineWidth(1);
						// Drawn one pixel above the node, but never above y 0.
						var horizontalY = Math.Max(dropRectangle.Y - 1, 0);
						context.DrawLine(
							dropRectangle.X, horizontalY, dropRectangle.X + (int)dropRectangle.Width, horizontalY);
						break;
					}
				case RelativeTreePosition.After:
					{
						context.SetLineStyle(LineStyle.Solid);
						context.SetColor(Color3b.Red);
						context.SetLineWidth(1);
						// Drawn on the pixel just below the node's bottom edge.
						var dropY = dropRectangle.Y + (int)dropRectangle.Height;
						context.DrawLine(dropRectangle.X, dropY, dropRectangle.X + (int)dropRectangle.Width, dropY);
						break;
					}
				default:
					// Unknown enum values are logged and draw nothing instead of throwing.
					Logger.ProgrammingError("Invalid {0} value '{1}'", typeof(RelativeTreePosition).Name, position);
					break;
				}
			}
		}

		#endregion

		/// <summary>
		/// Arrows are placed in an arrowSize-wide strip at the right edge of the cell. Y is fixed
		/// at 0, so the arrow lines up with the top of the context and not with cellRectangle.Y.
		/// Sort orders not listed draw nothing.
		/// </summary>
		public virtual void DrawSortOrderIndicator(RenderContext renderContext, IRectangle cellRectangle, uint arrowSize, TreeListViewSortOrder sortOrder)
		{
			switch (sortOrder)
			{
				case TreeListViewSortOrder.Ascending:
					UiHelpers.DrawArrow(renderContext, new Rectangle((int)(cellRectangle.X + cellRectangle.Width - arrowSize), 0, arrowSize, cellRectangle.Height), arrowSize, arrowSize, UiHelpers.ArrowDirection.Up);
					break;

				case TreeListViewSortOrder.Descending:
					UiHelpers.DrawArrow(renderContext, new Rectangle((int)(cellRectangle.X + cellRectangle.Width - arrowSize), 0, arrowSize, cellRectangle.Height), arrowSize, arrowSize, UiHelpers.ArrowDirection.Down);
					break;

				case TreeListViewSortOrder.None:
					UiHelpers.DrawArrow(renderContext, new Rectangle((int)(cellRectangle.X + cellRectangle.Width - arrowSize), 0, arrowSize, cellRectangle.Height), arrowSize, arrowSize, UiHelpers.ArrowDirection.Left, Color3b.DarkGray);
					break;
			}
		}

	}

}
