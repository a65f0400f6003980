using System;
using System.Collections.Generic;
using ZALRIVO.Common.Tables;
using ICellRenderer = ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers.ICellRenderer;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
    /// <summary>
    ///     Class that contains the data of a column in a <em>TableTreeView</em>.
    /// </summary>
    public class TableTreeViewColumn<TKey> : AbstractDisposable
    {
        /// <summary>
        /// Raised when the header needs repainting: the title changes, the header cell renderer is
        /// replaced, or that renderer asks for a redraw.
        /// </summary>
        public delegate void RedrawHeaderRequestDelegate(TableTreeViewColumn<TKey> column);

        /// <summary>
        /// Raised with the node path when a cell renderer in this column asks to start editing, or
        /// when EmitStartEditingRequest is called.
        /// </summary>
        public delegate void StartEditingRequestHandler(TableTreeViewColumn<TKey> column, string nodePath);

        public delegate void ColumnWidthChangedHandler(TableTreeViewColumn<TKey> column);

        /// <summary>
        /// Binds one row's data to a cell renderer before it is drawn; the renderer is passed so
        /// one handler can serve several renderers.
        /// </summary>
        public delegate void UpdateCellHandlerFunc(TableTreeViewColumn<TKey> column, ICellRenderer cellRenderer,
                                                   TableTreeViewNodeInfo<TKey> nodeInfo, ITableModel<TKey> model,
                                                   TKey nodeKey);

        /// <summary>
        /// Tracks which of the two stored width requests hold a value, so that zero can still mean
        /// "not set" in WidthRequest.
        /// </summary>
        [Flags]
        enum WidthFlags
        {
            None = 0,
            OriginalWidthSet = 1,
            WidthSet = 2
        }

        /// <summary>
        ///     Event that is emitted when the column header sample widget needs to be redrawn.
        /// </summary>
        public event RedrawHeaderRequestDelegate RedrawHeaderRequest;

        /// <summary>
        ///     The identifier of the column.
        /// </summary>
        public string Id
        {
            get; private set;
        }

        private string displayTitle;
        /// <summary>
        ///     The title to be displayed for this column.
        /// </summary>
        public string DisplayTitle
        {
            get
            {
                // With no title set, or after the title is set to null, the Id is shown instead.
                return displayTitle ?? Id;
            }
            set
            {
                // An ordinal comparison, so a title that differs only by case still raises a
                // redraw; setting the same title raises nothing.
                if (!string.Equals(displayTitle, value, StringComparison.InvariantCulture))
                {
                    displayTitle = value;
                    EmitRedrawHeaderRequest();
                }
            }
        }

        /// <summary>
        ///     Is this column visible?
        /// </summary>
        public bool Visible
        {
            get
            {
                return Flags.HasFlag(TreeListViewColumnFlags.Visible);
            }
            set
            {
                // Only a real change updates Flags and raises WidthRequestChanged, because hiding
                // or showing a column changes how width is shared.
                var oldValue = Visible;
                if (value != oldValue)
                {
                    if (value)
                    {
                        Flags |= TreeListViewColumnFlags.Visible;
                    }
                    else
                    {
                        Flags &= ~TreeListViewColumnFlags.Visible;
                    }
                    // Visibility is reported as a width-request change, not a header redraw, so
                    // listeners recompute the layout.
                    EmitWidthRequestChanged();
                }
            }
        }

        /// <summary>
        ///     Flags particular to this column.
        /// </summary>
        public TreeListViewColumnFlags Flags
        {
            // Setting Flags directly, even to add or drop Visible, raises no event.
            get; set;
        }

        /// <summary>
        ///     The primary cell renderer to use when redering a cell in this column.
        /// </summary>
        [Obsolete]
        public ICellRenderer CellRenderer
        {
            get
            {
                // Returns the first renderer in the list, so an InsertCellRenderer at index 0
                // changes what this returns.
                if (cellRenderers.Count > 0)
                {
                    return cellRenderers[0].Item1;
                }
                return null;
            }
        }

        /// <summary>
        ///     Returns the requested widths of the given cell renderer, if set.
        /// </summary>
        /// <param name="cellRenderer">The cell renderer.</param>
        /// <param name="widthRequest">The requested width of the renderer.</param>
        /// <returns>True if a requested width for the given renderer exists, false otherwise.</returns>
        public bool GetCellRendererWidthRequest(ICellRenderer cellRenderer, out int widthRequest)
        {
            return cellRendererWidthRequests.TryGetValue(cellRenderer, out widthRequest);
        }

        /// <summary>
        ///     Adds a cell renderer and sets its requested width and update cell function.
        /// </summary>
        /// <param name="cellRenderer">The cell renderer to add to be rendered in the column.</param>
        /// <param name="updateCellHandler">The function to call to bind data to a cell before rendering it.</param>
        public void AddCellRenderer(ICellRenderer cellRenderer, int rendererWidthRequest, UpdateCellHandlerFunc updateCellHandler)
        {
            if (cellRenderer != null)
            {
                // Only positive widths are stored as requests; zero or a negative value leaves the
                // renderer without one, and GetCellRendererWidthRequest returns false.
                if (rendererWidthRequest > 0)
                {
                    // Dictionary.Add throws on a duplicate key, so the same renderer cannot be
                    // added to one column twice.
                    cellRendererWidthRequests.Add(cellRenderer, rendererWidthRequest);
                }

                cellRenderers.Add(Tuple.Create(cellRenderer, rendererWidthRequest));
                // This Add also throws for a renderer that is already present; a null handler is
                // allowed, and UpdateCellRenderer then only applies the read-only mode.
                updateCellRendererFunctions.Add(cellRenderer, updateCellHandler);

                // The column passes renderer edit requests on as its own StartEditingRequest, so
                // removal must unsubscribe to avoid duplicate or stale events.
                cellRenderer.StartEditingRequest += ExtendedCellRendererOnStartEditingRequest;
            }
        }

        /// <summary>
        ///     Inserts a cell renderer at the given index and sets its requested width and update cell function.
        /// </summary>
        /// <param name="index">The index at which to insert the cell renderer.</param>
        /// <param name="cellRenderer">The cell renderer to add to be rendered in the column.</param>
        /// <param name="updateCellHandler">The function to call to bind data to a cell before rendering it.</param>
        public void InsertCellRenderer(int index, ICellRenderer cellRenderer, int rendererWidthRequest, UpdateCellHandlerFunc updateCellHandler)
        {
            if (cellRenderer != null)
            {
                if (rendererWidthRequest > 0)
                {
                    cellRendererWidthRequests.Add(cellRenderer, rendererWidthRequest);
                }

                // Insert throws ArgumentOutOfRangeException when index is below zero or above the
                // count, but by then a positive width request has already been stored.
                cellRenderers.Insert(index, Tuple.Create(cellRenderer, rendererWidthRequest));
                updateCellRendererFunctions.Add(cellRenderer, updateCellHandler);

                cellRenderer.StartEditingRequest += ExtendedCellRendererOnStartEditingRequest;
            }
        }

        /// <summary>
        ///     Remove the given cell renderer from those rendered in the column.
        /// </summary>
        /// <param name="cellRenderer">Cell renderer to remove.</param>
        public void RemoveCellRenderer(ICellRenderer cellRenderer)
        {
            if (cellRenderer != null)
            {
                // Removes only the first matching entry; the loop stops at once because the list
                // changes during the enumeration.
                foreach (var rendererTuple in cellRenderers)
                {
                    if (rendererTuple.Item1 == cellRenderer)
                    {
                        cellRenderers.Remove(rendererTuple);
                        updateCellRendererFunctions.Remove(cellRenderer);
                        cellRendererWidthRequests.Remove(cellRenderer);
                        cellRenderer.StartEditingRequest -= ExtendedCellRendererOnStartEditingRequest;
                        break;
                    }
                }
            }
        }

        /// <summary>
        ///     Remove all the cell renderers from those rendered in the column.
        /// </summary>
        public void RemoveAllCellRenderers()
        {
            // Unsubscribe each renderer before the list is cleared, or they would keep raising
            // edit requests through this column.
            foreach (var cellRendererData in cellRenderers)
            {
                var cellRenderer = cellRendererData.Item1;
                updateCellRendererFunctions.Remove(cellRenderer);
                cellRenderer.StartEditingRequest -= ExtendedCellRendererOnStartEditingRequest;
            }
            cellRenderers.Clear();
            cellRendererWidthRequests.Clear();
        }

        /// <summary>
        ///     The optional cell renderer to use when redering the column's header.
        /// </summary>
        public ICellRenderer HeaderCellRenderer
        {
            get
            {
                return headerCellRenderer;
            }
            set
            {
                // Swap the RedrawRequest subscription from the old renderer to the new one so that
                // only the current header renderer can trigger redraws.
                if (headerCellRenderer != value)
                {
                    if (headerCellRenderer != null)
                    {
                        headerCellRenderer.RedrawRequest -= HeaderCellRendererOnRedrawRequest;
                    }

                    headerCellRenderer = value;

                    if (headerCellRenderer != null)
                    {
                        headerCellRenderer.RedrawRequest += HeaderCellRendererOnRedrawRequest;
                    }

                    EmitRedrawHeaderRequest();
                }
            }
        }

        /// <summary>
        ///     Emit the <see cref="RedrawHeaderRequest" /> event.
        /// </summary>
        private void EmitRedrawHeaderRequest()
        {
            RedrawHeaderRequest?.Invoke(this);
        }

        /// <summary>
        ///     Called when the header cell renderer emits a <see cref="RedrawRequest"/> event.
        /// </summary>
        /// <param name="sender">The header cell renderer emitting the event.</param>
        /// <param name="e">Additional event data.</param>
        private void HeaderCellRendererOnRedrawRequest(object sender, EventArgs e)
        {
            EmitRedrawHeaderRequest();
        }

        public bool UpdateCellRenderer(ICellRenderer cellRenderer, TableTreeViewNodeInfo<TKey> nodeInfo,
                                       ITableModel<TKey> model, TKey nodeKey)
        {
            // Renderers not added to this column are rejected and logged instead of throwing.
            if (updateCellRendererFunctions.TryGetValue(cellRenderer, out UpdateCellHandlerFunc updateFunction))
            {
                updateFunction?.Invoke(this, cellRenderer, nodeInfo, model, nodeKey);
                // Read-only is applied after the handler runs, so a mode set by the handler is
                // always overridden to inert.
                if (Flags.HasFlag(TreeListViewColumnFlags.Readonly))
                {
                    cellRenderer.Mode = Ui.WindowsForms.Controls.TableView.CellRenderers.CellRendererMode.Inert;
                }
                return true;
            }
            Logging.Logger.Error("UpdateCellRenderer called for an unknown cell renderer");
            return false;
        }

        /// <summary>
        ///     Called when an extended cell renderer emits its <see cref="ICellRenderer.StartEditingRequest" /> event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Additional event data.</param>
        private void ExtendedCellRendererOnStartEditingRequest(object sender, Ui.WindowsForms.Controls.TableView.CellRenderers.CellRendererEventArgs e)
        {
            StartEditingRequest?.Invoke(this, e.NodePath);
        }

        /// <summary>
        /// Replaces the handler only for a known renderer and returns the previous one through
        /// originalFunction, so a caller can wrap it or restore it later; on false,
        /// originalFunction is null.
        /// </summary>
        public bool SetUpdateCellRendererFunction(ICellRenderer cellRenderer, UpdateCellHandlerFunc updateFunction, out UpdateCellHandlerFunc originalFunction)
        {
            if (updateCellRendererFunctions.TryGetValue(cellRenderer, out originalFunction))
            {
                updateCellRendererFunctions[cellRenderer] = updateFunction;
                return true;
            }
            return false;
        }

        public uint? SortColumnId
        {
            get; set;
        }

        /// <summary>
        ///     Is this column selectable.
        /// </summary>
        public bool IsSelectable
        {
            get; set;
        }

        /// <summary>
        ///     The function to get values in this column.
        /// </summary>
        public Func<object, object> GetValueFunction
        {
            get; private set;
        }

        /// <summary>
        ///     The list of extra cell renderers (if any) to use when rendering the cells of this column. Can be an empty list.
        /// </summary>
        readonly List<Tuple<ICellRenderer, int>> cellRenderers = new List<Tuple<ICellRenderer, int>>();

        /// <summary>
        ///     Sets the update cell function for a particular cell renderer
        /// </summary>
        private readonly Dictionary<ICellRenderer, UpdateCellHandlerFunc> updateCellRendererFunctions = new Dictionary<ICellRenderer, UpdateCellHandlerFunc>();

        /// <summary>
        ///     Sets the requested width each cell renderer, if set
        /// </summary>
        readonly Dictionary<ICellRenderer, int> cellRendererWidthRequests = new Dictionary<ICellRenderer, int>();

        /// <summary>
        ///     Holds the current width allocation of this column in a <em>TableTreeView</em>.
        /// </summary>
        private int width;

        /// <summary>
        ///     A whole number responsible for a proportionate allocation of extra column widths.
        /// </summary>
        private uint weight;

        private WidthFlags widthFlags;

        /// <summary>
        ///     The original width request of this column in a <em>TableTreeView</em>.
        /// </summary>
        private int originalWidthRequest;

        /// <summary>
        ///     The width request of this column in a <em>TableTreeView</em>.
        /// </summary>
        private int widthRequest;

        /// <summary>
        ///     The minimum width of this column in a <em>TableTreeView</em>.
        /// </summary>
        private uint minWidth;

        /// <summary>
        ///     The maximum width of this column in a <em>TableTreeView</em>.
        /// </summary>
        private uint maxWidth;

        /// <summary>
        ///     Is this column to expand causing the <em>TableTreeView</em> to elongate?
        /// </summary>
        private bool expand;

        private ICellRenderer headerCellRenderer;

        /// <summary>
        /// Constructor that creates a <em>TableTreeViewColumn</em> object.
        /// </summary>
        /// <param name="id">The identifier of the column.</param>
        /// <param name="displayName">The display title of the column.</param>
        /// <param name="cellRenderer">The cell renderer (if any) to use if <paramref name="updateCellHandler"/> is not <value>null</value>.</param>
        /// <param name="updateCellHandler">The function to use to bind data to a cell before rendering it.</param>
        public TableTreeViewColumn(string id, string displayName, ICellRenderer cellRenderer, UpdateCellHandlerFunc updateCellHandler)
        {
            // The column starts visible and selectable; DisplayTitle is set through its property,
            // but nothing can be subscribed yet, so no event is raised.
            Flags = TreeListViewColumnFlags.Visible;
            Id = id;
            DisplayTitle = displayName;
            if (cellRenderer != null)
            {
                // A width request of 0 means this first renderer records no width request.
                AddCellRenderer(cellRenderer, 0, updateCellHandler);
            }
            IsSelectable = true;
        }

        /// <summary>
        ///     Get the current full width of the content in this column.
        /// </summary>
        /// <returns>The max of the minimum width of the column and the sum of the widths of this column's cell renderers.</returns>
        public int GetContentWidth(TableTreeView<TKey> tableTreeView, object value, Rectangle cellArea)
        {
            // The height is collected but not returned; only the summed renderer widths are used.
            uint width = 0, height = 0;
            foreach (var cellRenderer in EnumerateCellRenderers())
            {
                // Each renderer is measured against the same cellArea, which is passed by ref and
                // may be changed by a renderer for the next ones.
                cellRenderer.GetSize(tableTreeView, ref cellArea,
                                     out int cellXOffset, out int cellYOffset,
                                     out uint allocationCellWidth, out uint allocationCellHeight);

                width += allocationCellWidth;
                height = Math.Max(height, allocationCellHeight);
            }

            // Example: renderers of 20 and 30 with MinWidth 80 give 80; with MinWidth 40 they give
            // 50.
            return (int) Math.Max(width, MinWidth);
        }

        public IEnumerable<ICellRenderer> EnumerateCellRenderers()
        {
            foreach (var t in cellRenderers)
            {
                yield return t.Item1;
            }
        }

        public IEnumerable<ICellRenderer> EnumerateHeaderCellRenderers()
        {
            if (HeaderCellRenderer != null)
            {
                yield return HeaderCellRenderer;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Renderers are detached only on explicit disposal; from the finalizer path,
                // managed objects are left alone.
                RemoveAllCellRenderers();
            }
        }

        public void EmitStartEditingRequest(string nodePath)
        {
            StartEditingRequest?.Invoke(this, nodePath);
        }

        /// <summary>
        ///     Clip the given width to be between <see cref="MinWidth"/> and <see cref="MaxWidth"/>.
        /// </summary>
        /// <param name="columnWidth">The proposed column width.</param>
        /// <returns>The width to set for the column.</returns>
        public uint ApplyMinMaxWidth(uint columnWidth)
        {
            columnWidth = Math.Max(columnWidth, MinWidth);
            // A MaxWidth of 0 means no upper limit. Example: min 50, max 200: 30 gives 50, 300
            // gives 200; with max 0, 300 stays 300.
            if (MaxWidth != 0)
            {
                return Math.Min(columnWidth, MaxWidth);
            }
            return columnWidth;
        }

        /// <summary>
        ///     Event that is emitted when editing of a cell in this column is requested.
        /// </summary>
        public event StartEditingRequestHandler StartEditingRequest;

        /// <summary>
        ///     Event that is emitted when the width of the column changes.
        /// </summary>
        /// <remarks>
        ///     This event is emitted <em>only</em> when the actual width of the column is changed.  It is not emitted if a new width is requested.
        /// </remarks>
        public event ColumnWidthChangedHandler WidthChanged;

        /// <summary>
        ///     Event that is emitted when the request width (<see cref="WidthRequest"/>) changes.
        /// </summary>
        /// <remarks>
        ///     This event is emitted when the request width is changed.  The actual width of the column may not change, however, so the event does not imply that a
        ///     <see cref="WidthChanged"/> event is to follow.
        /// </remarks>
        public event ColumnWidthChangedHandler WidthRequestChanged;

        /// <summary>
        ///     The current width allocation of this column in a TableTreeView object.
        /// </summary>
        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                if (width != value)
                {
                    width = value;
                    WidthChanged?.Invoke(this);
                }
            }
        }

        /// <summary>
        ///     Calculates a width to be used when rendering the column based on the column's flags.
        /// </summary>
        /// <remarks>
        ///     If <see cref="WidthRequest"/> is greater than zero, returns <see cref="WidthRequest"/>.
        ///     If <see cref="WidthRequest"/> is less than zero, returns <paramref name="requestedWidth"/>.
        /// </remarks>
        public uint GetValidWidth(uint requestedWidth)
        {
            // A positive request overrides requestedWidth and is not clamped by MinWidth or
            // MaxWidth.
            if (WidthRequest > 0)
            {
                return (uint)WidthRequest;
            }
            // A negative request returns requestedWidth unchanged, also with no clamping; only a
            // request of exactly 0 clamps to the min/max range.
            if (WidthRequest < 0)
            {
                return requestedWidth;
            }
            if (requestedWidth < minWidth)
            {
                requestedWidth = minWidth;
            }
            if (maxWidth != 0 && requestedWidth > maxWidth)
            {
                requestedWidth = maxWidth;
            }
            return requestedWidth;
        }

        protected void EmitWidthRequestChanged()
        {
            WidthRequestChanged?.Invoke(this);
        }

        /// <summary>
        ///     Is this column to expand causing the TableTreeView's width to elongate?
        /// </summary>
        public bool Expand
        {
            get
            {
                return expand;
            }
            set
            {
                if (value != expand)
                {
                    expand = value;
                    EmitWidthRequestChanged();
                }
            }
        }

        /// <summary>
        ///     A whole number responsible for a proportionate allocation of extra column widths.
        /// </summary>
        public uint Weight
        {
            get
            {
                return weight;
            }
            set
            {
                if (value != weight)
                {
                    weight = value;
                    EmitWidthRequestChanged();
                }
            }
        }

        /// <summary>
        ///     Resets <see cref="WidthRequest"/> to be automatically detemined.
        /// </summary>
        public void ResetWidthRequest()
        {
            // Both stored requests are kept, but with the flags cleared WidthRequest reads 0 until
            // it is set again; no event is raised here.
            widthFlags = WidthFlags.None;
        }

        /// <summary>
        ///     The width request of this column in a <em>TableTreeView</em>.
        /// </summary>
        /// <value>
        ///     If the result is less than zero, the width is arbitrary.  If the result is greater than zero the width has been explicitly set (and <see cref="Expand"/> is false).
        /// </value>
        public int WidthRequest
        {
            get
            {
                // The latest explicit request wins, then the first one ever set, and otherwise 0.
                if (widthFlags.HasFlag(WidthFlags.WidthSet))
                {
                    return widthRequest;
                }
                if (widthFlags.HasFlag(WidthFlags.OriginalWidthSet))
                {
                    return originalWidthRequest;
                }
                return 0;
            }
            set
            {
                // Only the first value set since creation or ResetWidthRequest is kept as the
                // original.
                if (!widthFlags.HasFlag(WidthFlags.OriginalWidthSet))
                {
                    originalWidthRequest = value;
                    widthFlags |= WidthFlags.OriginalWidthSet;
                }
                // The event also fires when the value equals the old stored number but the flags
                // were cleared by ResetWidthRequest.
                if (widthRequest != value || !widthFlags.HasFlag(WidthFlags.WidthSet))
                {
                    widthRequest = value;
                    widthFlags |= WidthFlags.WidthSet;
                    EmitWidthRequestChanged();
                }
            }
        }

        /// <summary>
        /// Sets the request width to <paramref name="newWidthRequest"/>.
        /// </summary>
        /// <param name="newWidthRequest">The new requested width.</param>
        /// <param name="setOriginal">If true, sets the new width no matter how many times this function is called.  If false, this function behaves like <see cref="WidthRequest"/> and sets
        /// original width to the new width requested only on the first time the function is called.</param>
        public void SetWidthRequest(int newWidthRequest, bool setOriginal)
        {
            if (setOriginal)
            {
                // The original is written before WidthRequest is set, so an original already set
                // is overwritten, and a first call keeps the value in both fields.
                originalWidthRequest = newWidthRequest;
            }
            WidthRequest = newWidthRequest;
        }

        /// <summary>
        ///     The minimum width of this column in a TableTreeView object.
        /// </summary>
        public uint MinWidth
        {
            get
            {
                return minWidth;
            }
            set
            {
                if (value != minWidth)
                {
                    minWidth = value;
                    EmitWidthRequestChanged();
                }
            }
        }

        /// <summary>
        ///     The maximum width of this column in a TableTreeView object.
        /// </summary>
        public uint MaxWidth
        {
            get
            {
                return maxWidth;
            }
            set
            {
                if (value != maxWidth)
                {
                    maxWidth = value;
                    EmitWidthRequestChanged();
                }
            }
        }
    }
}
