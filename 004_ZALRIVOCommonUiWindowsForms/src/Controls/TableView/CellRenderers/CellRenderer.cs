using System;
using ZALRIVO.Common.Ui.Controls;
using System.Windows.Forms;
using ZALRIVO.Common.Ui.CellEditors;
using ZALRIVO.Common.Input;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers
{
    /// <summary>
    /// State of a cell renderer.
    /// </summary>
    [Flags]
    public enum CellRendererState
    {
        /// <summary>
        /// Each value is a separate bit so states combine, e.g. Selected | Focused is 17; new
        /// members must use the next unused power of two.
        /// </summary>
        Selected = 1,
        Prelit = 2,
        Insensitive = 4,
        Sorted = 8,
        Focused = 16,
        CellFocused = 32,
        Primary = 64
    }

    /// <summary>
    /// How a cell renderer should treat user input.
    /// </summary>
    public enum CellRendererMode
    {
        /// <summary>
        /// Inert is the zero default, so a renderer whose mode is never set ignores user input.
        /// </summary>
        Inert = 0,
        Activatable,
        Editable,
        /// <summary>
        /// Rendering only; 4 keeps it clear of the bits that Mode.HasFlag tests.
        /// </summary>
        Render = 4
    }

    /// <summary>
    /// Interface of a cell renderer.
    /// </summary>
    public interface ICellRenderer
    {
        
        /// <summary>
        /// The width of the cell in pixel.
        /// If this property is set to 0, the control will try to determine the
        /// width automatically.
        /// </summary>
        Int32 Width { get; set; }

        /// <summary>
        /// The height of the cell in pixel.
        /// If this property is set to 0, the control will try to determine the
        /// height automatically.
        /// </summary>
        Int32 Height { get; set; }

        /// <summary>
        /// Determine how the cell renderer should treat user input
        /// </summary>
        CellRendererMode Mode { get; set; }

        /// <summary>
        /// Determines whether this renderer should be rendered.
        /// </summary>
        Boolean Visible { get; set; }

        /// <summary>
        /// Additional padding in the X direction.
        /// </summary>
        UInt32 Xpad { get; set; }

        /// <summary>
        /// Additional padding in the Y direction.
        /// </summary>
        UInt32 Ypad { get; set; }

        /// <summary>
        /// Horizontal alignment in the range 0.0 to 1.0.
        /// </summary>
        Single Xalign { get; set; }

        /// <summary>
        /// Vertical alignment in the range 0.0 to 1.0.
        /// </summary>
        Single Yalign { get; set; }

        /// <summary>
        /// Raised when the cell renderer should start editing the value it contains.
        /// </summary>
        event EventHandler<CellRendererEventArgs> StartEditingRequest;

        /// <summary>
        /// Raised by the cell-editor when the user edited the value of the cell.
        /// </summary>
        event EventHandler<CellRendererEditedEventArgs> Edited;

        /// <summary>
        /// Raised when editing has finished or was cancelled.
        /// </summary>
        event EventHandler<CellRendererEditingFinishedEventArgs> EditingFinished;

        /// <summary>
        /// Raised when the cell-editor thinks that it has to be redrawn.
        /// </summary>
        event EventHandler RedrawRequest;

        /// <summary>
        /// Returns the size of the rendered content to which Xpad and Ypad have been applied.
        /// </summary>
        /// <param name="control">The Control which is asking about cell sizes. Required for calls to GetTextSize.</param>
        /// <param name="cellArea">The (unpadded) area of the cell.</param>
        /// <param name="xOffset">Gets filled with alignment (yalign) padding cells size in X direction.</param>
        /// <param name="yOffset">Gets filled with alignment (yalign) padding cells size in Y direction.</param>
        /// <param name="contentWidth">Gets filled with the width of the contents of the cell.</param>
        /// <param name="contentHeight">Gets filled with the height of the contents of the cell.</param>
        void GetSize(IAbstractControl control, ref Rectangle cellArea, out Int32 xOffset, out Int32 yOffset, out UInt32 contentWidth, out UInt32 contentHeight);

        /// <summary>
        /// Render this cell.
        /// </summary>
        /// <param name="context">The <see cref="IRenderContext"/> used for rendering.</param>
        /// <param name="control">The <see cref="Control"/> which is being rendered to.</param>
        /// <param name="backgroundRectangle">The background area.</param>
        /// <param name="cellRectangle">The <see cref="Rectangle"/> representing the cell which has to be rendered.</param>
        /// <param name="clipRectangle">The <see cref="Rectangle"/> representing the area which actually has to be rendered (should fit into <paramref name="cellRectangle"/>).</param>
        /// <param name="rendererState">A <see cref="CellRendererState"/>.</param>
        [Obsolete]
        void Render( IRenderContext context, Control control, IRectangle backgroundRectangle, IRectangle cellRectangle, IRectangle clipRectangle, CellRendererState rendererState );

        /// <summary>
        /// Render this cell.
        /// </summary>
        /// <param name="context">The <see cref="IRenderContext"/> used for rendering.</param>
        /// <param name="control">The <see cref="Control"/> which is being rendered to.</param>
        /// <param name="backgroundRectangle">The background area.</param>
        /// <param name="cellRectangle">The <see cref="Rectangle"/> representing the cell which has to be rendered.</param>
        /// <param name="clipRectangle">The <see cref="Rectangle"/> representing the area which actually has to be rendered (should fit into <paramref name="cellRectangle"/>).</param>
        /// <param name="rendererState">A <see cref="CellRendererState"/>.</param>
        /// <param name="backgroundColor">The background color of the cell.</param>
        void Render( IRenderContext context, Control control, IRectangle backgroundRectangle, IRectangle cellRectangle, IRectangle clipRectangle, CellRendererState rendererState, Color3b backgroundColor );

        /// <summary>
        /// Tries to activate a cell for editing if it is editable or perform some other action.
        /// </summary>
        /// <param name="args">The <see cref="KeyCodeEventArgs"/> containing the event data.</param>
        /// <param name="control">The <see cref="Control"/> which owns the cell.</param>
        /// <param name="nodePath">The path (using / as separator) to the row containing the cell.</param>
        /// <param name="cellRectangle">The <see cref="Rectangle"/> representing the cell which probably has to be activated.</param>
        /// <param name="backgroundRectangle">The <see cref="Rectangle"/> representing the background area.</param>
        /// <param name="cellRendererState">The current cell renderer state.</param>
        /// <returns>true if the event was handled, false otherwise.</returns>
        Boolean Activate( KeyCodeEventArgs<Keys> args, Control control, String nodePath, IRectangle cellRectangle, IRectangle backgroundRectangle, CellRendererState cellRendererState );

        /// <summary>
        /// Returns an actual cell editor for editing the value by creating it if required.
        /// </summary>
        /// <param name="cellArea">The <see cref="Rectangle"/> of the cell.</param>
        /// <returns>The cell editor.</returns>
        ICellEditor StartEditing( IRectangle cellArea );

        /// <summary>
        /// If the cell renderer is complex, clears its content (e.g. for disposing).
        /// </summary>
        void ClearContent();

    }
}
