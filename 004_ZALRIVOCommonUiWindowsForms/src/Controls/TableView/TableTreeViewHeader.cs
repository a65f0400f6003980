/*
 * Draws a column header strip for a TableTreeView and turns pointer input on it into sorting,
 * resizing and renderer events. The columns shown are those of the set for VisibleNodeTypeId.
 * Their geometry comes from the tree view's width cache for that node type: hit-testing,
 * positioning and painting all walk the set's visible columns and sum cached widths, starting
 * after the group-expander area when expanders are shown. Press, release, click and double-click
 * arrive through a PointerInputHandler, and MouseMove drives hover highlighting and drag-resizing
 * between a left press and its release. Every x is shifted by the tree view's AutoScrollPosition,
 * so the header scrolls horizontally with the content. Repaints follow tree view scrolling, header
 * redraw requests and column width changes.
 */
namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using System.Drawing;
    using System.ComponentModel;
    using Input;
    using ZALRIVO.Common.Ui.Input;
    using Rectangle = ZALRIVO.Common.Ui.Rectangle;

    /// <summary>
    ///   Represents a header for <see cref="TreeListView" /> displaying the columns of a certain
    ///   column set type.
    /// </summary>
    public class TableTreeViewHeader<TKey> : UserControl
    {
        #region Members

        /// <summary>
        /// Cursor shown while the pointer is over the handle of a resizable column.
        /// </summary>
        private readonly Cursor resizeColumnCursor = Cursors.VSplit;
        /// <summary>
        /// True from a left press until the next left release; together with a non-null
        /// buttonDownColumn it makes MouseMove resize a column instead of hovering.
        /// </summary>
        private bool buttonDown;
        /// <summary>
        /// Column whose right-edge handle a left press landed on, or null when the press missed
        /// every handle. The click handler also writes this field through its out arguments.
        /// </summary>
        private TableTreeViewColumn<TKey> buttonDownColumn;
        /// <summary>
        /// Left x of buttonDownColumn at press time, in content coordinates. A drag's new width is
        /// the pointer x minus this value.
        /// </summary>
        private int buttonDownColumnPosition;
        private PointerInputHandler buttonHandler;
        private TableTreeViewColumnSetCollection<TKey> columnSets;
        /// <summary>
        /// Node type id whose column set is hit-tested and painted.
        /// </summary>
        private int visibleNodeTypeId;
        /// <summary>
        /// Column under the pointer, painted with a highlight. It is cleared when the mouse leaves
        /// and when a drag move runs.
        /// </summary>
        private TableTreeViewColumn<TKey> prelitColumn;

        #endregion

        #region Properties

        /// <summary>
        /// Double-clicks go to the same handler as single clicks, which tells them apart by
        /// ButtonEventArgs.Count.
        /// </summary>
        protected PointerInputHandler ButtonHandler
        {
            get
            {
                return buttonHandler;
            }

            private set
            {
                // The old handler's four subscriptions are removed before the swap, so a replaced
                // handler no longer calls back into this header.
                if (buttonHandler != value)
                {
                    if (buttonHandler != null)
                    {
                        buttonHandler.ButtonClick -= ButtonHandlerOnButtonClick;
                        buttonHandler.ButtonDoubleClick -= ButtonHandlerOnButtonClick;
                        buttonHandler.ButtonPressed -= ButtonHandlerOnButtonPressed;
                        buttonHandler.ButtonReleased -= ButtonHandlerOnButtonReleased;
                    }

                    buttonHandler = value;
                    if (buttonHandler != null)
                    {
                        buttonHandler.ButtonClick += ButtonHandlerOnButtonClick;
                        buttonHandler.ButtonDoubleClick += ButtonHandlerOnButtonClick;
                        buttonHandler.ButtonPressed += ButtonHandlerOnButtonPressed;
                        buttonHandler.ButtonReleased += ButtonHandlerOnButtonReleased;
                    }
                }
            }
        }

        /// <summary>
        /// The setter replays SetRemoved for every set in the outgoing collection and SetAdded for
        /// every set in the incoming one. SetAdded only fires for sets added later, so without the
        /// replay, sets that already exist would keep or miss their ColumnWidthChanged
        /// subscription.
        /// </summary>
        public TableTreeViewColumnSetCollection<TKey> ColumnSets
        {
            get
            {
                return columnSets;
            }

            private set
            {
                if (value != columnSets)
                {
                    if (columnSets != null)
                    {
                        columnSets.SetAdded -= ColumnSetsOnSetAdded;
                        columnSets.SetRemoved -= ColumnSetsOnSetRemoved;
                        columnSets.RedrawHeaderRequest -= ColumnSetsOnRedrawHeaderRequest;

                        foreach (TableTreeViewColumnSet<TKey> set in columnSets)
                        {
                            ColumnSetsOnSetRemoved(set.RowTypeId, set);
                        }
                    }

                    columnSets = value;

                    if (columnSets != null)
                    {
                        columnSets.SetAdded += ColumnSetsOnSetAdded;
                        columnSets.SetRemoved += ColumnSetsOnSetRemoved;
                        columnSets.RedrawHeaderRequest += ColumnSetsOnRedrawHeaderRequest;

                        foreach (TableTreeViewColumnSet<TKey> set in columnSets)
                        {
                            ColumnSetsOnSetAdded(set.RowTypeId);
                        }
                    }

                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Redraw requests for other node types are ignored. Update repaints synchronously instead
        /// of waiting for the next paint message.
        /// </summary>
        private void ColumnSetsOnRedrawHeaderRequest(int nodeTypeId, IEnumerable<TableTreeViewColumn<TKey>> columns)
        {
            if (nodeTypeId == VisibleNodeTypeId)
            {
                Invalidate();
                Update();
            }
        }

        /// <summary>
        /// The set is looked up by its id in the current collection. Its width changes then reach
        /// OnColumnWidthChanged.
        /// </summary>
        private void ColumnSetsOnSetAdded(int nodeTypeId)
        {
            columnSets.Get(nodeTypeId).ColumnWidthChanged += OnColumnWidthChanged;
        }

        private void ColumnSetsOnSetRemoved(int nodeTypeId, TableTreeViewColumnSet<TKey> columnSet)
        {
            columnSet.ColumnWidthChanged -= OnColumnWidthChanged;
        }

        /// <summary>
        /// Invalidate followed by Update repaints immediately, so the header keeps pace with widths
        /// changed during a drag.
        /// </summary>
        private void OnColumnWidthChanged(TableTreeViewColumnSet<TKey> columnSet, IEnumerable<TableTreeViewColumn<TKey>> columns)
        {
            if (visibleNodeTypeId == VisibleNodeTypeId)
            {
                Invalidate();
                Update();
            }
        }

        /// <summary>
        /// Assigning the current value does nothing; a different id triggers a repaint with the
        /// other column set.
        /// </summary>
        public int VisibleNodeTypeId
        {
            get
            {
                return visibleNodeTypeId;
            }

            set
            {
                if (visibleNodeTypeId != value)
                {
                    visibleNodeTypeId = value;
                    Invalidate();
                }
            }
        }
        private TableTreeView<TKey> treeListView;
        /// <summary>
        /// Attaching a tree view adopts its ColumnSets collection, and detaching sets ColumnSets to
        /// null. Either way the column-set subscriptions are moved with it.
        /// </summary>
        public TableTreeView<TKey> TreeListView
        {
            get
            {
                return treeListView;
            }
            private set
            {
                if (value != treeListView)
                {
                    if (treeListView != null)
                    {
                        treeListView.Scrolled -= TreeListViewOnScrolled;
                        treeListView.Disposed -= TreeListViewOnDisposed;
                    }

                    treeListView = value;
                    if (treeListView != null)
                    {
                        ColumnSets = treeListView.ColumnSets;
                        treeListView.Scrolled += TreeListViewOnScrolled;
                        treeListView.Disposed += TreeListViewOnDisposed;
                    }
                    else
                    {
                        ColumnSets = null;
                    }
                }
            }
        }

        /// <summary>
        /// Once the tree view is disposed, the setter drops the scroll, dispose and column-set
        /// subscriptions.
        /// </summary>
        private void TreeListViewOnDisposed(object sender, EventArgs eventArgs)
        {
            TreeListView = null;
        }

        /// <summary>
        /// Painting offsets everything by the tree view's AutoScrollPosition, so any scroll needs a
        /// repaint.
        /// </summary>
        private void TreeListViewOnScrolled()
        {
            Invalidate();
        }

        #endregion

        #region Constructors

        public TableTreeViewHeader(TableTreeView<TKey> treeListView)
            : this(treeListView, null)
        {
        }

        /// <summary>
        /// TreeListView is assigned before the input handler is created, so ColumnSets are already
        /// hooked when pointer events can arrive. A non-null container takes this control into its
        /// component list.
        /// </summary>
        public TableTreeViewHeader(TableTreeView<TKey> treeListView, IContainer container)
        {
            // User painting with double buffering draws the whole header in OnPaint without the
            // background being erased first, which avoids flicker.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
            // Not selectable, so clicking the header does not take focus away from the tree view.
            SetStyle(ControlStyles.Selectable, false);

            TreeListView = treeListView;

            // some required events
            MouseMove += OnMotionNotifyEvent;
            ButtonHandler = new PointerInputHandler(this);
            if (container != null)
            {
                container.Add(this);
            }
        }

        /// <summary>
        /// The input handler is detached before it is disposed, so a late event cannot reach this
        /// control. TreeListView is cleared after base disposal, which also unhooks ColumnSets and
        /// each set's width-change handler.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                PointerInputHandler buttonHandlerCopy = ButtonHandler;
                if (buttonHandlerCopy != null)
                {
                    ButtonHandler = null;
                    buttonHandlerCopy.Dispose();
                }
            }

            base.Dispose(disposing);

            if (disposing)
            {
                TreeListView = null;
            }
        }

        #endregion

        #region Methods

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // The context menu is built when the window handle exists. Its only item resets widths
            // for the node type visible at the time of the click.
            ContextMenu = new ContextMenu(
                new[]
                    {
                        new MenuItem("Reset column widths", ResetColumnWidthsMenuItemOnClick)
                    });
        }

        private void ResetColumnWidthsMenuItemOnClick(object sender, EventArgs eventArgs)
        {
            treeListView.ResetColumnWidths(VisibleNodeTypeId);
        }

        /// <summary>
        /// Raised by SetSortOrder with the new column id, or 0 when the id is null, and the new
        /// order.
        /// </summary>
        public event Action<uint, TreeListViewSortOrder> OrderChangeRequested;

        public uint? SortColumnId { get; private set; }
        public TreeListViewSortOrder SortOrder { get; private set; }

        /// <summary>
        /// When both values are unchanged the call does nothing: no event and no repaint. For
        /// example, SetSortOrder(null, x) after a non-null id notifies listeners with column id 0.
        /// </summary>
        public void SetSortOrder(uint? sortColumnId, TreeListViewSortOrder sortOrder)
        {
            if (SortColumnId != sortColumnId || SortOrder != sortOrder)
            {
                SortColumnId = sortColumnId;
                SortOrder = sortOrder;

                var listeners = OrderChangeRequested;
                if (listeners != null)
                {
                    listeners(sortColumnId ?? 0, SortOrder);
                }

                Invalidate();
            }
        }

        private void ButtonHandlerOnButtonClick(object sender, ButtonEventArgs args)
        {
            // AutoScrollPosition.X is zero or negative, so subtracting it converts the pointer
            // into content coordinates. Scrolled 50 pixels with the pointer at 10 gives x = 60.
            long x = args.X - TreeListView.AutoScrollPosition.X;

            // A click on a column edge never sorts. A double-click there (Count 2) sets the
            // column's width request to the width its content needs.
            if (GetColumnHandleAtPosition(x, out buttonDownColumn))
            {
                if (args.Count == 2 && TreeListView.ColumnSets.Get(VisibleNodeTypeId) != null)
                {
                    uint width = TableTreeViewHelpers.GetRequestedColumnContentWidth(TreeListView, buttonDownColumn);
                    buttonDownColumn.SetWidthRequest((int)width, false);
                }
                return;
            }

            Rectangle bounds;
            // Otherwise the tree view finds the column under x. Its header renderer can consume
            // the click and receives coordinates relative to the cell bounds. A consumed click
            // repaints and stops there.
            if (TreeListView.GetColumnAtPositionForNodeType(VisibleNodeTypeId, x, out buttonDownColumn, out bounds) && buttonDownColumn != null)
            {
                var renderer = buttonDownColumn.HeaderCellRenderer as Controls.TableView.CellRenderers.IClickableCellRenderer;
                if (renderer != null)
                {
                    long relativeX = x - bounds.X;
                    long relativeY = args.Y - bounds.Y;
                    if (renderer.OnButtonClickEvent(sender, args, null, Rectangle.Empty, relativeX, relativeY))
                    {
                        Invalidate();
                        return;
                    }
                }
                else
                {
                    var renderer2 = buttonDownColumn.HeaderCellRenderer as Controls.TableView.CellRenderers.IPointerEventHandlingCellRenderer<TKey>;
                    if (renderer2 != null)
                    {
                        // This path grants every action to the renderer, unlike the press and
                        // release handlers, which pass AllowedActions.None.
                        AllowedActions allowedActions = AllowedActions.All;
                        if (renderer2.OnButtonClicked(treeListView, bounds, null, (int)(x - bounds.X), (int)(args.Y - bounds.Y), ref allowedActions))
                        {
                            Invalidate();
                            return;
                        }
                    }
                }

                // Only a left click on a column with a sort id changes sorting. Clicking the
                // current sort column advances its order. Clicking a different column starts from
                // the order that follows None.
                switch (args.ButtonId)
                {
                    case ButtonId.Left:
                        if (buttonDownColumn.SortColumnId != null)
                        {
                            if (SortColumnId == buttonDownColumn.SortColumnId)
                            {
                                SetSortOrder(SortColumnId, TableTreeViewHelpers.GetNextSortOrder(SortOrder));
                            }
                            else
                            {
                                SetSortOrder(buttonDownColumn.SortColumnId.Value, TableTreeViewHelpers.GetNextSortOrder(TreeListViewSortOrder.None));
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// A left press on a handle records the column and its left position, which starts a drag,
        /// and returns. Any other left press clears buttonDownColumn, so later moves do not resize.
        /// </summary>
        private void ButtonHandlerOnButtonPressed(object sender, ButtonEventArgs args)
        {
            long x = args.X - TreeListView.AutoScrollPosition.X;

            switch (args.ButtonId)
            {
                case ButtonId.Left:
                    buttonDown = true;

                    if (GetColumnHandleAtPosition(x, out buttonDownColumn))
                    {
                        buttonDownColumnPosition = GetColumnPosition(buttonDownColumn);
                        return;
                    }

                    buttonDownColumn = null;
                    break;
            }

            // Presses that are not on a handle, including those of other buttons, go to the header
            // renderer of the column under the pointer. It receives content x, not x relative to
            // the cell.
            TableTreeViewColumn<TKey> hittedColumn;
            if (GetColumnAtPosition(x, out hittedColumn))
            {
                var renderer = hittedColumn.HeaderCellRenderer as Controls.TableView.CellRenderers.IPointerEventHandlingCellRenderer<TKey>;
                if (renderer != null)
                {
                    AllowedActions allowedActions = AllowedActions.None;
                    renderer.OnButtonPressed(null, null, (int)x, (int)args.Y, ref allowedActions);
                }
            }
        }

        private void ButtonHandlerOnButtonReleased(object sender, ButtonEventArgs args)
        {
            // Only a left release ends a drag. buttonDownColumn keeps its value until the next
            // press.
            switch (args.ButtonId)
            {
                case ButtonId.Left:
                    buttonDown = false;
                    break;
            }

            // Every release is forwarded to the header renderer under the pointer, with content
            // coordinates, as presses are.
            long x = args.X - TreeListView.AutoScrollPosition.X;
            TableTreeViewColumn<TKey> hittedColumn;
            if (GetColumnAtPosition(x, out hittedColumn))
            {
                var renderer = hittedColumn.HeaderCellRenderer as Controls.TableView.CellRenderers.IPointerEventHandlingCellRenderer<TKey>;
                if (renderer != null)
                {
                    AllowedActions allowedActions = AllowedActions.None;
                    renderer.OnButtonReleased(null, null, (int)x, (int)args.Y, ref allowedActions);
                }
            }
        }

        private void OnMotionNotifyEvent(object o, MouseEventArgs args)
        {
            int x = args.X - TreeListView.AutoScrollPosition.X;

            bool needResetCursor = false;
            // Dragging applies only to resizable columns. For other columns the code falls
            // through, clears the highlight and resets the cursor.
            if (buttonDown && buttonDownColumn != null)
            {
                if (buttonDownColumn.Flags.HasFlag(TreeListViewColumnFlags.Resizeable))
                {
                    TableTreeViewColumnSet<TKey> columnSet;
                    // Before the dragged column changes, every visible column to its left is
                    // pinned at its current cached width. The loop stops at the dragged column, so
                    // index ends as that column's position in the set, hidden columns included.
                    TableTreeViewColumnWidthCache columnWidthCache = treeListView.GetColumnWidthCacheForNodeType(VisibleNodeTypeId, out columnSet);
                    int treeColumnWidth = 0;
                    uint index = 0;
                    if (columnWidthCache != null)
                    {
                        if (columnWidthCache.MaxDepth > 0)
                        {
                            // treeColumnWidth is the first column's cached width at depth 0 minus
                            // its width at MaxDepth. That amount is subtracted from the first
                            // column's stored width, and from the drag width when the first column
                            // is the one being dragged.
                            treeColumnWidth = (int)(columnWidthCache.GetAbsoluteColumnWidth(0, 0) - columnWidthCache.GetAbsoluteColumnWidth(columnWidthCache.MaxDepth, 0));
                        }

                        foreach (var column in columnSet.EnumerateColumns())
                        {
                            if (column.Visible)
                            {
                                if (buttonDownColumn == column)
                                {
                                    break;
                                }

                                int columnWidth = (int)columnWidthCache.GetAbsoluteColumnWidth(0, index);
                                if (index == 0)
                                {
                                    columnWidth -= treeColumnWidth;
                                }

                                // Need special handling here to enable null width
                                if (column.WidthRequest <= 0)
                                {
                                    column.Width = column.WidthRequest = columnWidth;
                                }
                                else
                                {
                                    column.Width = columnWidth;
                                }
                            }

                            ++index;
                        }
                    }

                    // For example, with a press position of 120 and the pointer at 200, the width
                    // is 80. Moving the pointer to 100 gives -20, which is clamped to 1.
                    int width = x - buttonDownColumnPosition;

                    if (index == 0)
                    {
                        width -= treeColumnWidth;
                    }

                    if (width < 1)
                    {
                        width = 1;
                    }

                    buttonDownColumn.WidthRequest = width;
                    // Keeps the resize cursor shown for the rest of the drag.
                    needResetCursor = true;
                }
            }
            else
            {
                TableTreeViewColumn<TKey> hittedColumn;

                // Hovering repaints only when the column under the pointer changes. Leaving all
                // columns keeps the last highlight until the mouse leaves the control.
                if (GetColumnAtPosition(x, out hittedColumn) && hittedColumn != prelitColumn)
                {
                    prelitColumn = hittedColumn;
                    Invalidate();
                }

                // The resize cursor appears only on handles of resizable columns. On a
                // non-resizable handle the current cursor stays; off every handle it is cleared.
                if (GetColumnHandleAtPosition(x, out hittedColumn))
                {
                    if (hittedColumn.Flags.HasFlag(TreeListViewColumnFlags.Resizeable))
                    {
                        Cursor = resizeColumnCursor;
                    }
                }
                else
                {
                    Cursor = null;
                }

                return;
            }

            if (prelitColumn != null)
            {
                prelitColumn = null;
                Invalidate();
            }

            if (!needResetCursor)
            {
                Cursor = null;
            }
        }

        /// <summary>
        /// Drops the hover highlight so no column stays prelit after the pointer leaves.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            if (prelitColumn != null)
            {
                prelitColumn = null;
                Invalidate();
            }
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// The requested column's left edge is the expander width plus the widths of the visible
        /// columns before it. With an expander of 16 and visible widths 100 and 80, the third
        /// column starts at 196. The width array is indexed by set position, hidden columns
        /// included. The method returns -1 when there is no cache or the column is not in the set.
        /// </summary>
        public int GetColumnPosition(TableTreeViewColumn<TKey> requestedColumn)
        {
            TableTreeViewColumnSet<TKey> columnSet;
            TableTreeViewColumnWidthCache columnWidthCache = TreeListView.GetColumnWidthCacheForNodeType(VisibleNodeTypeId, out columnSet);
            if (columnWidthCache != null)
            {
                var widths = columnWidthCache.GetAbsoluteColumnWidths(0);
                uint index = 0;
                int position = 0;

                if (treeListView.ShowGroupExpanders)
                {
                    position = (int)treeListView.DrawStyle.GroupExpanderWidth;
                }

                foreach (var column in columnSet.EnumerateColumns())
                {
                    if (column == requestedColumn)
                    {
                        return position;
                    }

                    if (column.Visible)
                    {
                        position += (int)widths[index];
                    }
                    ++index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the first visible column whose right edge lies beyond x. Any x left of the first
        /// edge, including one inside the expander area, hits the first visible column. An x past
        /// the last edge returns false.
        /// </summary>
        public bool GetColumnAtPosition(double x, out TableTreeViewColumn<TKey> outColumn)
        {
            TableTreeViewColumnSet<TKey> columnSet;
            TableTreeViewColumnWidthCache columnWidthCache = TreeListView.GetColumnWidthCacheForNodeType(VisibleNodeTypeId, out columnSet);
            if (columnWidthCache != null)
            {
                var widths = columnWidthCache.GetAbsoluteColumnWidths(0);
                int position = 0;
                if (treeListView.ShowGroupExpanders)
                {
                    position = (int)treeListView.DrawStyle.GroupExpanderWidth;
                }

                uint index = 0;
                foreach (var column in columnSet.EnumerateColumns())
                {
                    if (column.Visible)
                    {
                        int newPosition = position + (int)widths[index];
                        if (x < newPosition)
                        {
                            outColumn = column;
                            return true;
                        }
                        position = newPosition;
                    }
                    ++index;
                }
            }

            outColumn = null;
            return false;
        }

        /// <summary>
        /// A handle is the zone within 3 pixels of a visible column's right edge. With the edge at
        /// 116, x from 114 through 118 matches. When edges are this close, the leftmost one wins.
        /// </summary>
        public bool GetColumnHandleAtPosition(double x, out TableTreeViewColumn<TKey> outColumn)
        {
            TableTreeViewColumnSet<TKey> columnSet;
            TableTreeViewColumnWidthCache columnWidthCache = TreeListView.GetColumnWidthCacheForNodeType(VisibleNodeTypeId, out columnSet);
            if (columnWidthCache != null)
            {
                var widths = columnWidthCache.GetAbsoluteColumnWidths(0);
                int position = 0;
                if (treeListView.ShowGroupExpanders)
                {
                    position = (int)treeListView.DrawStyle.GroupExpanderWidth;
                }
                uint index = 0;
                foreach (var column in columnSet.EnumerateColumns())
                {
                    if (column.Visible)
                    {
                        int newPosition = position + (int)widths[index];
                        if (Math.Abs(x - newPosition) < 3)
                        {
                            outColumn = column;
                            return true;
                        }
                        position = newPosition;
                    }
                    ++index;
                }
            }
            outColumn = null;
            return false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics gfx = e.Graphics;

            var scroll = treeListView.AutoScrollPosition;
            var r = e.ClipRectangle;
            // The area of interest is the clip rectangle moved into content coordinates. The
            // translate transform then lets every column be drawn at its content x. With scroll.X
            // = -50, clip x 0 becomes 50, and drawing at 50 appears at screen 0.
            var areaOfInterest = new ZALRIVO.Common.Ui.Rectangle(r.X - scroll.X, r.Y, (uint)r.Width, (uint)r.Height);
            using (RenderContext renderContext = new RenderContext(e.Graphics, areaOfInterest, false))
            {
                e.Graphics.TranslateTransform(scroll.X, 0);

                int position = 0;
                if (treeListView.ShowGroupExpanders)
                {
                    position += (int)treeListView.DrawStyle.GroupExpanderWidth;
                }

                int initialPosition = position;
                int height = Bounds.Height;

                TableTreeViewColumnSet<TKey> columnSet;
                TableTreeViewColumnWidthCache columnWidthCache = TreeListView.GetColumnWidthCacheForNodeType(VisibleNodeTypeId, out columnSet);
                SolidBrush brush = new SolidBrush(SystemColors.MenuBar);
                uint index = 0;
                if (columnSet != null)
                {
                    foreach (var column in columnSet.EnumerateColumns())
                    {
                        if (column.Visible)
                        {
                            try
                            {
                                int width = (int)columnWidthCache.GetAbsoluteColumnWidth(0, index);
                                int columnWidth = width;
                                gfx.FillRectangle(brush, position, 0, width, height);

                                // Padding comes from the last header renderer, defaulting to 2
                                // pixels, and is applied on both sides of the title.
                                uint xpad = 2;
                                var lastCellRenderer = column.EnumerateHeaderCellRenderers().LastOrDefault();
                                if (lastCellRenderer != null)
                                {
                                    xpad = lastCellRenderer.Xpad;
                                }

                                // Sortable columns draw the indicator for their current order, or
                                // for None when another column sorts. The indicator size, 9 or the
                                // height if that is smaller, is taken off the width left for the
                                // title or renderer.
                                if (column.SortColumnId != null)
                                {
                                    long renderX = position + xpad;
                                    long renderWidth = width - (xpad << 1);
                                    int renderHeight = height;
                                    uint indicatorSize = Math.Min(9, (uint)height);

                                    TreeListViewSortOrder sortOrder = SortColumnId == column.SortColumnId ? SortOrder : TreeListViewSortOrder.None;
                                    TreeListView.Renderer.DrawSortOrderIndicator(renderContext, new Rectangle((int)renderX, 0, (uint)renderWidth, (uint)renderHeight), indicatorSize, sortOrder);
                                    columnWidth -= (int)indicatorSize;
                                }

                                // A header renderer replaces the default drawing. It always gets
                                // the Selected state, plus Prelit for the hovered column.
                                if (lastCellRenderer != null)
                                {
                                    Rectangle bounds = new Rectangle(position, 0, (uint)columnWidth, (uint)height);
                                    var rendererState = ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers.CellRendererState.Selected;
                                    if (prelitColumn == column)
                                    {
                                        rendererState |= ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers.CellRendererState.Prelit;
                                    }
                                    lastCellRenderer.Render(renderContext, TreeListView, bounds, bounds, areaOfInterest, rendererState);

                                    // The continue skips the trailing index increment, so position
                                    // and index advance here. The finally block still resets the
                                    // clip.
                                    position += width;
                                    ++index;
                                    continue;
                                }

                                if (prelitColumn == column)
                                {
                                    // The highlight uses the System.Drawing rectangle, because the
                                    // alias at the top maps Rectangle to the UI library's type.
                                    var bounds = new System.Drawing.Rectangle(position, 0, columnWidth, height);
                                    gfx.FillRectangle(SystemBrushes.ButtonHighlight, bounds);
                                }

                                var textColor = Enabled ? Color.Black : Color.Gray;
                                UiHelpers.DrawText(
                                    gfx, Font, textColor, column.DisplayTitle,
                                    new Rectangle((int)(position + xpad), 0, (uint)(columnWidth - (xpad << 1)), (uint)height),
                                    TextPosition.CenterLeft, TextFormatFlags.EndEllipsis);

                                position += width;
                            }
                            finally
                            {
                                gfx.ResetClip();
                            }
                        }
                        ++index;
                    }

                    // The background is extended from the end of the last column to the right edge
                    // of the painted area, and a bottom border spans that same range.
                    var clipRect = ClientRectangle;
                    uint w = areaOfInterest.Width;
                    int left = clipRect.X - scroll.X;
                    long right = clipRect.X + w - scroll.X;

                    if (position < right)
                    {
                        long missingWidth = right - position;
                        gfx.FillRectangle(brush, position, 0.0f, missingWidth, height);
                    }

                    gfx.DrawLine(Pens.DarkGray, left, height - 1, right, height - 1);

                    // division
                    index = 0;
                    position = initialPosition;
                    foreach (var column in columnSet.EnumerateColumns())
                    {
                        if (column.Visible)
                        {
                            int width = (int)columnWidthCache.GetAbsoluteColumnWidth(0, index);
                            if (index > 0)
                            {
                                gfx.DrawLine(Pens.DarkGray, position, 0, position, height);
                            }
                            position += width;
                        }
                        ++index;
                    }
                }
            }
        }
        #endregion
    }
}
