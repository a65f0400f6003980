/*
 * Defines the drawing surface a table tree view with row keys of type TKey uses to paint
 * everything except cell content: table, row and cell backgrounds, indentation, expanders, focus
 * marks, grid lines, drop markers and sort arrows. The node and cell background methods hand back
 * the colour they painted through an out parameter. That colour is a Color3b, the same type
 * ICellRenderer.Render takes as its backgroundColor argument.
 */
using System.Windows.Forms;
using ZALRIVO.Common.Tables;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.Rendering {

    /// <summary>
    /// Draws the parts of a table which contains trees.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    public interface ITableTreeViewRenderer< TKey > {
        /// <summary>
        /// The state is a Flags value, so combined states such as Selected together with Focused
        /// can arrive in one call.
        /// </summary>
        Color3b GetBackgroundColor( CellRendererState rendererState );
        Color3b GetBackgroundColor(CellRendererState rendererState, CellRendererMode rendererMode);
        void DrawTableBackground( IRenderContext context, IRectangle tableRectangle, CellRendererState rendererState );
        void DrawNodeBackground( IRenderContext context, TableTreeViewNodeInfo< TKey > nodeInfo, IRectangle rowRectangle, IRectangle nodeRectangle, CellRendererState rendererState, out Color3b backgroundColor );
        /// <summary>
        /// Takes both the node and the column, so the colour can differ per cell. The out colour
        /// reports what was actually painted.
        /// </summary>
        void DrawCellBackground( IRenderContext context, TableTreeViewNodeInfo< TKey > nodeInfo, TableTreeViewColumn< TKey > column, IRectangle cellRectangle, CellRendererState rendererState, CellRendererMode cellRendererMode, out Color3b backgroundColor );
        void DrawNodeIndentation( IRenderContext context, TableTreeViewNodeInfo< TKey > nodeInfo, object value, TKey nodeKey, IRectangle rowRectangle, IRectangle cellRectangle, IRectangle clipRectangle, CellRendererState rendererState );
        /// <summary>
        /// The expander size is unsigned, so a negative size cannot be passed.
        /// </summary>
        void DrawExpander( IRenderContext context, IRectangle cellRectangle, uint expanderSize, bool expanded );
        void DrawNodeFocus( IRenderContext context, IRectangle nodeRectangle, CellRendererState rendererState );
        void DrawCellFocus( IRenderContext context, TableTreeViewNodeInfo< TKey > nodeInfo, object value, TKey nodeKey, IRectangle nodeRectangle, IRectangle cellRectangle, IRectangle clipRectangle, CellRendererState rendererState );
        /// <summary>
        /// Returns a colour instead of drawing. Its inputs include the row key and the tree depth,
        /// so grid colour can vary by nesting level.
        /// </summary>
        Color3b GetGridColor(object value, TKey rowKey, int depth, CellRendererState rendererState);
        void DrawVerticalGrid( IRenderContext context, TableTreeViewNodeInfo< TKey > nodeInfo, object value, IRectangle cellRectangle, CellRendererState rendererState );
        void DrawHorizontalGrid( IRenderContext renderContext, TableTreeViewNodeInfo< TKey > nodeInfo, object value, NodePartitioningInfo nodePartitioningInfo, IRectangle nodeRectangle, CellRendererState rendererState );
        void DrawDropDestination( IRenderContext context, IRectangle nodeRectangle, RelativeTreePosition position );
        /// <summary>
        /// Unlike every other method here, this takes the concrete RenderContext rather than
        /// IRenderContext, so callers must hold that type.
        /// </summary>
        void DrawSortOrderIndicator( RenderContext renderContext, IRectangle rectangle, uint arrowSize, TreeListViewSortOrder treeListViewSortOrder );
    }
}
