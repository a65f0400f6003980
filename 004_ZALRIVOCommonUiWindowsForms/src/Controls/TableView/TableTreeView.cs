using ZALRIVO.Common.Input;
using ZALRIVO.Common.Localization;
using NativeColor = System.Drawing.Color;
using ZALRIVO.Common.Logging;
using ZALRIVO.Common.Tables;
using ZALRIVO.Common.Tables.Traversal;
using ZALRIVO.Common.Tables.Visitors;
using ZALRIVO.Common.Traversal;
using ZALRIVO.Common.Ui.CellEditors;
using ZALRIVO.Common.Ui.Controls;
using ZALRIVO.Common.Ui.DragDrop;
using ZALRIVO.Common.Ui.Input;
using ZALRIVO.Common.Ui.Layout;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.Rendering;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.ToolTip;
using ZALRIVO.Common.Ui.WindowsForms.Input;
using ZALRIVO.Common.Ui.WindowsForms.Workarounds;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
	public partial class TableTreeView<TKey> : ScrollableControl, IAbstractControl
	{
		/// <summary>
		/// Threshold used by InvalidateNodes: a batch of more than 10 keys repaints the whole
		/// control instead of computing a rectangle per node, since each GetNodeRectangle can walk
		/// the model.
		/// </summary>
		private const int MaxNodesBeforeInvalidateAll = 10;
		private readonly List<TKey> orderedVisibleNodeKeys = new List<TKey>();
		/// <summary>
		/// Cache of per-node layout and content info keyed by node key. GetOrCreateNodeInfo stores
		/// an entry only when called with visible=true, which the paint path does, and the model
		/// event handlers and InvalidateNodeInfos drop entries so the next lookup rebuilds them
		/// from the model.
		/// </summary>
		private readonly Dictionary<TKey, TableTreeViewNodeInfo<TKey>> visibleNodeInfos = new Dictionary<TKey, TableTreeViewNodeInfo<TKey>>();
		/// <summary>
		/// Keys that IsStartEditingKey treats as a request to open an editor on the primary
		/// selected cell. Enter is also an activation key, and in OnKeyDownEvent each renderer is
		/// offered the key, then editing, then activation, so an editable cell edits before it
		/// activates.
		/// </summary>
		private readonly HashSet<Keys> startEditingKeys = new HashSet<Keys> { Keys.Enter };
		/// <summary>
		/// Keys that activate the primary selected node in OnKeyDownEvent, but only when
		/// ActivationMode is not None.
		/// </summary>
		private readonly HashSet<Keys> activationKeys = new HashSet<Keys> { Keys.Enter, Keys.Space };

		private DragDropHandler dragDropHandler;
		/// <summary>
		/// Non-null exactly while a cell editor is open: StartEditing sets it,
		/// CellEditorOnEditingFinished clears it, and IsEditing reads it.
		/// </summary>
		private ICellEditor activeCellEditor;
		/// <summary>
		/// Per-node-type column width caches holding requested widths, absolute widths per depth
		/// and the maximum depth. Layout and hit testing read them, and resize, expand/collapse and
		/// column events invalidate parts of them.
		/// </summary>
		private readonly TableTreeViewColumnWidthCaches columnWidthCaches = new TableTreeViewColumnWidthCaches();
		private ZALRIVO.Common.Tables.ITableTree<TKey> model;

		private PointerInputHandler pointerInputHandler;
		private KeyInputHandler keyInputHandler;
		private DragDropInputHandler dragDropInputHandler;
		private TableTreeViewToolTip<TKey> toolTip;
		/// <summary>
		/// Mirrors the window handle lifetime so QueueResizeInternal does no layout work when the
		/// deferred call runs while no handle exists.
		/// </summary>
		private bool handleCreated;
		/// <summary>
		/// Read by ModelOnNodesRemoved to choose a replacement selection by parent key and child
		/// index. When it is null, no replacement is attempted.
		/// </summary>
		private TableTreePosition<TKey> lastPrimarySelectionPosition;

		private string noDataMessage = TextTranslation.GetString("No data available");
		private string emptyMessage;

		/// <summary>
		/// Last scroll position seen by OnExposeEvent. The int.MaxValue start value cannot match a
		/// real position, so the first paint always raises Scrolled.
		/// </summary>
		private int visibleAutoScrollPositionX = int.MaxValue;
		private int visibleAutoScrollPositionY = int.MaxValue;

		/// <summary>
		/// When set, UpdateAbsoluteSizes sizes every other node type's columns to the master type's
		/// total row width. A width request change then invalidates every cache instead of just the
		/// changed type's cache.
		/// </summary>
		protected uint? MasterNodeTypeId;

		/// <summary>
		/// Drop marker state written by SetDropDestinationMarker and cleared by
		/// ResetDropDestinationMarker. The key and position are only meaningful while
		/// dropDestinationValid is true.
		/// </summary>
		private bool dropDestinationValid;
		private TKey dropDestinationNodeKey;
		private RelativeTreePosition dropDestinationPosition;

		/// <summary>
		/// Teardown detaches event handlers before disposing their owners: the tool tip, the
		/// broadcast subscription, the input handlers, the column sets, the selection and the
		/// drag-drop handler. The selection and drag-drop handler go through their setters so their
		/// events are unhooked, and the model is detached last.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (toolTip != null)
				{
					toolTip.Popup -= ToolTipOnPopup;
					toolTip.Dispose();
					toolTip = null;
				}

				UiBroadcast.FinishEditingRequest -= UiBroadcastOnFinishEditingRequest;

				UninitializeInput();

				ColumnSelection.Modified -= ColumnSelectionOnModified;

				// A copy is iterated because RemoveSet changes ColumnSets during the loop, which
				// would invalidate a live enumerator.
				foreach (TableTreeViewColumnSet<TKey> columnSet in new List<TableTreeViewColumnSet<TKey>>(ColumnSets))
				{
					ColumnSets.RemoveSet(columnSet.RowTypeId);
					columnSet.Dispose();
				}

				var selection = Selection;
				if (selection != null)
				{
					Selection = null;
					selection.Dispose();
				}

				var dragDropHandler = this.DragDropHandler;
				if (dragDropHandler != null)
				{
					this.DragDropHandler = null;
					dragDropHandler.Dispose();
				}

				// Assigning null runs the Model setter, which unsubscribes all eight model events
				// and clears the selection's key comparer.
				Model = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Repaints only the selected rows, because the column focus is drawn only on the primary
		/// selected row. The list of changed node types is not used.
		/// </summary>
		private void ColumnSelectionOnModified(IEnumerable<uint> nodeTypes)
		{
			var selectedNodeKeys = Selection.ToList();
			InvalidateNodes(selectedNodeKeys);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);

			// QueueResize does nothing before a handle exists, so a resize is queued now to
			// compute the scrollable content size for the first time.
			handleCreated = true;
			QueueResize();
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			handleCreated = false;

			base.OnHandleDestroyed(e);
		}

		public TableTreeViewActivationMode ActivationMode { get; set; }

		/// <summary>
		/// The column index is stored per node type in ColumnSelection, keyed by the node type of
		/// the primary selection. The getter returns 0 when there is no primary selection or no
		/// index for that type, and the setter does nothing without a primary selection.
		/// </summary>
		[Obsolete("Use ColumnSelection.Get/SetSelectedIndex()")]
		public int SelectedColumnIndex
		{
			get
			{
				TKey primarySelectedNodeKey;
				uint selectedIndex;
				if (Selection.GetPrimarySelection(out primarySelectedNodeKey) && ColumnSelection.GetSelectedIndex((uint)GetNodeType(primarySelectedNodeKey), out selectedIndex))
				{
					return (int)selectedIndex;
				}

				return 0;
			}
			protected set
			{
				TKey primarySelectedNodeKey;
				if (Selection.GetPrimarySelection(out primarySelectedNodeKey))
				{
					ColumnSelection.SetSelectedIndex((uint)GetNodeType(primarySelectedNodeKey), (uint)value);
				}
			}
		}

		private TableTreeViewSelection<TKey> selection;

		/// <summary>
		/// Swapping selections moves the Modified subscription and copies the model's key comparer
		/// and null key onto the new selection, so key equality matches the model. Without a model,
		/// the comparer stays unset until the Model setter assigns it.
		/// </summary>
		public TableTreeViewSelection<TKey> Selection
		{
			get { return selection; }
			private set
			{
				if (value != selection)
				{
					if (selection != null)
					{
						selection.Modified -= SelectionOnModified;
						selection.KeyEqualityComparer = null;
					}

					selection = value;

					if (selection != null)
					{
						selection.Modified += SelectionOnModified;

						if (Model != null)
						{
							selection.KeyEqualityComparer = Model.KeyGenerator;
							Selection.NullKey = model.KeyGenerator.NullKey;
						}
					}
				}
			}
		}

		/// <summary>
		/// Lazily yields the selected keys that still exist in the model, while holding the model's
		/// read lock. Because this is an iterator, the lock is taken on the first MoveNext and
		/// released only when enumeration ends or the enumerator is disposed. Yields nothing when
		/// Model is null.
		/// </summary>
		public IEnumerable<TKey> EnumerateSelectedNodeKeys()
		{
			var model = Model;
			if (model != null)
			{
				try
				{
					model.LockRead();

					foreach (TKey nodeKey in Selection)
					{
						if (model.ContainsKey(nodeKey))
						{
							yield return nodeKey;
						}
					}
				}
				finally
				{
					model.UnlockRead();
				}
			}
		}

		public TableTreeViewColumnSelection ColumnSelection { get; private set; }

		/// <summary>
		/// Passed to the selection in the constructor as its default-selection source; it picks the
		/// first model node that CanSelectNode accepts.
		/// </summary>
		protected virtual bool GetDefaultSelectionFunction(out TKey nodeKey)
		{
			return TableModelHelper<TKey>.GetFirstNodeKey(Model, CanSelectNode, out nodeKey);
		}

		/// <summary>
		/// User selection also requires visibility, meaning every ancestor is expanded, so keyboard
		/// navigation passes over nodes hidden under collapsed parents.
		/// </summary>
		protected virtual bool CanUserSelectNode(TKey nodeKey)
		{
			return IsNodeVisible(nodeKey) && CanSelectNode(nodeKey);
		}

		protected virtual bool CanSelectNode(TKey nodeKey)
		{
			var model = Model;
			return model != null && model.ContainsKey(nodeKey);
		}

		/// <summary>
		/// Scrolls the primary selected row into view on the UI thread. When its node type has a
		/// selected column, the target is that cell and horizontal scrolling is enabled; otherwise
		/// the row rectangle is used and only vertical scrolling happens, because
		/// columnSelectionEnabled stays false.
		/// </summary>
		protected void OnSelectionChanged()
		{
			WindowsFormsHelper.BeginInvokeIfRequired(this, () =>
			{
				TKey primarySelectedNodeKey;
				if (Selection.GetPrimarySelection(out primarySelectedNodeKey))
				{
					Rectangle rectangle;

					uint nodeType = (uint)GetNodeType(primarySelectedNodeKey);
					bool columnSelectionEnabled = false;
					uint selectedColumnIndex;
					if (ColumnSelection.GetSelectedIndex(nodeType, out selectedColumnIndex))
					{
						rectangle = GetCellRectangle(primarySelectedNodeKey, (int)selectedColumnIndex, true);
						if (rectangle != null)
						{
							columnSelectionEnabled = true;
						}
					}
					else
					{
						rectangle = GetNodeRectangle(primarySelectedNodeKey);
					}

					// A null rectangle means the node or the visible column could not be placed,
					// and no scrolling happens.
					if (rectangle != null)
					{
						double x;
						double y;

						ScrollTo(rectangle, out x, out y, columnSelectionEnabled, true);
					}
				}
			});
		}

		public uint VisibleHeight { get; set; }

		public event ScrollToRectangleRequestHandler ScrollToRectangleRequest;

		/// <summary>
		/// Raises ScrollToRectangleRequest with an empty completion callback, so the scrolled-by
		/// amounts that handlers report are discarded.
		/// </summary>
		protected void EmitScrollToRectangleRequest(System.Drawing.Rectangle rectangle)
		{
			var handler = this.ScrollToRectangleRequest;
			if (handler != null)
			{
				handler(rectangle, (scrolledByX, scrolledByY) =>
				{
				});
			}
		}

		/// <summary>
		/// Returns the node's row rectangle in unscrolled content coordinates. It starts after the
		/// depth indentation and runs to the content width. It is null when there is no model or
		/// the node cannot be placed.
		/// </summary>
		public Rectangle GetNodeRectangle(TKey nodeKey)
		{
			if (Model != null)
			{
				int contentWidth = Math.Max(Size.Width, AutoScrollMinSize.Width);

				// With fixed heights the rectangle is pure arithmetic. Example: depth 2,
				// DepthPadding 16, display index 5 and TotalNodeHeight 24 give x=32 and y=120,
				// with width contentWidth-32 and height FixedNodeHeight.
				if (DrawStyle.FixedNodeHeight.HasValue)
				{
					int fixedRowHeight = DrawStyle.FixedNodeHeight.Value;
					uint totalNodeHeight = DrawStyle.TotalNodeHeight;

					uint nodeDepth;
					if (!TableModelHelper<TKey>.GetNodeDepth(Model, nodeKey, IsRootNodeVisible, out nodeDepth))
					{
						return null;
					}

					uint depthPadding = nodeDepth*DrawStyle.DepthPadding;

					uint nodeIndex;
					if (!TableModelHelper<TKey>.GetNodeIndex(Model, nodeKey, IsRootNodeVisible, IsNodeExpanded, out nodeIndex))
					{
						return null;
					}

					uint x = depthPadding;
					int y = (int)(totalNodeHeight*nodeIndex);
					int width = (int)(contentWidth - depthPadding);
					int height = fixedRowHeight;
					return new Rectangle((int)x, y, (uint)width, (uint)height);
				}
				else
				{
					// With variable heights, visible nodes are visited in display order until the
					// key matches. Returning false stops the traversal, and result stays null if
					// the key is never visited.
					Rectangle result = null;

					var visitor = new TreeListViewNodeVisitor<TKey>(this, (nodeVisitor, visitedModel, visitedNodeKey) =>
					{
						TableTreeViewNodeInfo<TKey> node = nodeVisitor.Node;
						long depthPadding = node.Depth*DrawStyle.DepthPadding;
						if (visitedNodeKey.Equals(nodeKey))
						{
							result = new Rectangle((int)depthPadding, node.Y, (uint)(contentWidth - depthPadding), (uint)node.Height);
							return false;
						}

						return true;
					});
					TraverseModel(visitor);
					return result;
				}
			}

			return null;
		}

		/// <summary>
		/// Only column sets that contain a column with WidthRequest &lt;= 0 depend on the control
		/// width, so only their absolute widths are invalidated. The inner break stops after the
		/// first such column in each set, and a resize is queued only if some set was affected.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);

			bool sizeRequestChanged = false;
			foreach (TableTreeViewColumnSet<TKey> columnSet in ColumnSets)
			{
				foreach (TableTreeViewColumn<TKey> column in columnSet.EnumerateVisibleColumns())
				{
					if (column.WidthRequest <= 0)
					{
						columnWidthCaches.InvalidateAbsoluteWidths(columnSet.RowTypeId);
						sizeRequestChanged = true;
						break;
					}
				}
			}

			if (sizeRequestChanged)
			{
				QueueResize();
			}
		}

		/// <summary>
		/// Guards sizeRequest, the memoized result of GetSizeRequest, so a resize that clears it
		/// cannot interleave with a computation that is filling it.
		/// </summary>
		private readonly object sizeRequestLock = new object();

		/// <summary>
		/// Runs through queueResizeInvoker. Clearing sizeRequest forces GetSizeRequest to traverse
		/// the model again instead of returning the memoized size, and the fresh size becomes
		/// AutoScrollMinSize.
		/// </summary>
		private void QueueResizeInternal()
		{
			if (!handleCreated)
			{
				return;
			}

			lock (sizeRequestLock)
			{
				sizeRequest = null;
			}

			System.Drawing.Size requestedSize = GetSizeRequest();
			AutoScrollMinSize = new System.Drawing.Size(requestedSize.Width, requestedSize.Height);
		}

		private readonly UpdateInvoker queueResizeInvoker;

		/// <summary>
		/// Returns false when no handle exists, so callers such as ModelOnNodesModified can repaint
		/// directly instead. OnHandleCreated queues the resize that was skipped.
		/// </summary>
		private bool QueueResize()
		{
			if (this.IsHandleCreated)
			{
				queueResizeInvoker.Invoke(QueueResizeInternal);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Added nodes only change the content size here. Their node infos are built lazily when
		/// they are first painted.
		/// </summary>
		protected virtual void ModelOnNodesAdded(object sender, TableModelNodeEventArgs<TKey> e)
		{
			QueueResize();
		}

		/// <summary>
		/// Cached infos for the changed keys are dropped first so the repaint rebuilds them. When
		/// no resize can be queued, the rows are invalidated directly instead.
		/// </summary>
		protected virtual void ModelOnNodesModified(object sender, TableModelNodeEventArgs<TKey> e)
		{
			InvalidateNodeInfos(e.EnumerateNodeKeys());
			if (!QueueResize())
			{
				InvalidateNodes(e.EnumerateNodeKeys());
			}
		}

		/// <summary>
		/// Moved nodes can change position and depth, so every cache's requested widths are
		/// invalidated and recomputed by the queued resize traversal.
		/// </summary>
		protected virtual void ModelOnNodesMoved(object sender, TableModelNodeEventArgs<TKey> e)
		{
			columnWidthCaches.InvalidateRequestedWidths();
			QueueResize();
		}

		/// <summary>
		/// Runs before the model removes nodes. If the primary selected node is among them, the
		/// selection moves to the nearest surviving node, searching forward through expanded nodes
		/// first, then backward, and it is cleared if both searches fail. Calls from another thread
		/// are re-posted to the UI thread with BeginInvoke and run later.
		/// </summary>
		protected virtual void ModelOnNodesWillBeRemoved(object sender, TableModelNodeEventArgs<TKey> e)
		{
			var tableModel = (ITableModel<TKey>)sender;

			if (InvokeRequired)
			{
				this.BeginInvoke((Action)(() =>
				{
					ModelOnNodesWillBeRemoved(tableModel, e);
				}));

				return;
			}

			TKey selectedNodeKey;
			if (Selection.GetPrimarySelection(out selectedNodeKey))
			{
				// The set uses the model's key comparer, so membership follows the model's own key
				// equality rather than TKey.Equals.
				var nodeKeysToBeRemoved = new HashSet<TKey>(e.EnumerateNodeKeys(), tableModel.KeyGenerator);
				if (nodeKeysToBeRemoved.Contains(selectedNodeKey))
				{
					// Approach: Search for suitable successor to the selected node. If there isn't a successor,
					// search for suitable predecessor for the selected node.

					TKey walkedNodeKey = selectedNodeKey;
					// Steps forward while the walked key is itself being removed. Example: with A,
					// B, C, D in order, B selected and B and C removed, the walk ends on D. If
					// GetNextKey fails, the loop stops with whatever key it returned, and that key
					// is then tested for the null key.
					while (nodeKeysToBeRemoved.Contains(walkedNodeKey))
					{
						if (!TableModelHelper<TKey>.GetNextKey(tableModel, walkedNodeKey, IsNodeExpanded, out walkedNodeKey))
						{
							break;
						}
					}

					if (!Tables.TableModelHelper.IsNullKey(tableModel.KeyGenerator, walkedNodeKey))
					{
						Selection.Set(walkedNodeKey);
						return;
					}

					// The backward search restarts from the original selected key, not from where
					// the forward search stopped.
					walkedNodeKey = selectedNodeKey;
					while (nodeKeysToBeRemoved.Contains(walkedNodeKey))
					{
						if (!TableModelHelper<TKey>.GetPreviousKey(tableModel, walkedNodeKey, IsNodeExpanded, out walkedNodeKey))
						{
							break;
						}
					}

					if (!Tables.TableModelHelper.IsNullKey(tableModel.KeyGenerator, walkedNodeKey))
					{
						Selection.Set(walkedNodeKey);
						return;
					}

					Selection.Clear();
				}
			}
		}

		/// <summary>
		/// After removal, removed keys are dropped from the selection. If nothing remains selected,
		/// a previous primary position is known and its parent still exists, the child now at the
		/// same index is selected, clamped to the last child; the parent itself is selected when it
		/// has no children left and is not the null key. Example: index 4 under a parent now
		/// holding 3 children selects index 2.
		/// </summary>
		protected virtual void ModelOnNodesRemoved(object sender, TableModelNodesRemovedEventArgs<TKey> e)
		{
			TableTreePosition<TKey> selectedNodePosition = lastPrimarySelectionPosition;

			Selection.Remove(e.EnumerateNodeKeys());

			if (Model != null && Selection.Count == 0 && selectedNodePosition != null && Model.ContainsKey(selectedNodePosition.ParentNodeKey))
			{
				int successorIndex = Math.Min((int)Model.GetChildCount(selectedNodePosition.ParentNodeKey) - 1, (int)selectedNodePosition.Index);
				if (successorIndex >= 0)
				{
					TKey successorKey;
					if (Model.TryGetNodeKeyAtIndex(selectedNodePosition.ParentNodeKey, (uint)successorIndex, out successorKey))
					{
						Selection.Set(successorKey);
					}
				}
				else if (!Tables.TableModelHelper.IsNullKey(Model.KeyGenerator, selectedNodePosition.ParentNodeKey))
				{
					Selection.Set(selectedNodePosition.ParentNodeKey);
				}
			}

			// Cached infos for removed keys are discarded and the content size is recomputed,
			// since the rows below the removed ones shift up.
			InvalidateNodeInfos(e.EnumerateNodeKeys());
			QueueResize();
		}

		/// <summary>
		/// Model event suspension maps onto the nesting rendering counter. Each suspend needs a
		/// matching resume before OnPaint draws again.
		/// </summary>
		protected virtual void ModelOnEventsSuspended(object sender, EventArgs e)
		{
			SuspendRendering();
		}

		protected virtual void ModelOnEventsResumed(object sender, EventArgs e)
		{
			ResumeRendering();
		}

		/// <summary>
		/// Detaching here unsubscribes all model events before the model is disposed, so no handler
		/// runs against a disposed model.
		/// </summary>
		protected virtual void ModelOnWillBeDisposed(object sender, EventArgs eventArgs)
		{
			Model = null;
		}

		public event TableTreeView<TKey>.StateChangedHandler EditingStarted;
		public event TableTreeView<TKey>.StateChangedHandler EditingFinished;

		public ITableTreeViewActionController<TKey> ActionController { get; set; }

		public IsEditableDelegate IsEditableFunction { get; set; }

		private TableTreeViewColumnSetCollection<TKey> columnSets;
		private bool nodesCanBeCollapsed;
		private bool showGroupExpanders;

		public event EventHandler<TableTreeViewDragDropEventArgs<TKey>> DragDropOnNode;

		public event TableTreeView<TKey>.NodeActivatedHandler NodeActivated;

		/// <summary>
		/// Moves the four drag-drop subscriptions from the old handler to the new one. By default
		/// the view reacts only to drop and finish; move and leave are empty virtual hooks for
		/// subclasses.
		/// </summary>
		public DragDropHandler DragDropHandler
		{
			get { return dragDropHandler; }
			private set
			{
				if (value != dragDropHandler)
				{
					if (dragDropHandler != null)
					{
						dragDropHandler.DragMove -= DragDropHandlerOnDragMove;
						dragDropHandler.DragLeave -= DragDropHandlerOnDragLeave;
						dragDropHandler.DragFinished -= DragDropHandlerOnDragFinished;
						dragDropHandler.DragDrop -= DragDropHandlerOnDragDrop;
					}

					dragDropHandler = value;

					if (dragDropHandler != null)
					{
						dragDropHandler.DragMove += DragDropHandlerOnDragMove;
						dragDropHandler.DragLeave += DragDropHandlerOnDragLeave;
						dragDropHandler.DragFinished += DragDropHandlerOnDragFinished;
						dragDropHandler.DragDrop += DragDropHandlerOnDragDrop;
					}
				}
			}
		}

		protected virtual void DragDropHandlerOnDragLeave(object sender, EventArgs e)
		{
		}

		protected virtual void DragDropHandlerOnDragMove(object sender, AbstractDragEventArgs args)
		{
		}

		/// <summary>
		/// Handler following DND Drop event on destination target.
		/// call DND callbacks according to data and selection.
		/// </summary>
		protected virtual void DragDropHandlerOnDragDrop(object sender, AbstractDragEventArgs args)
		{
			// DragDropOnNode is raised only while a drop marker is set through
			// SetDropDestinationMarker. The marker itself is cleared later, when DragFinished
			// arrives.
			TKey nodeKey;
			RelativeTreePosition relativePosition;
			if (GetDropDestination(out nodeKey, out relativePosition))
			{
				EmitDragDropOnNode(args, nodeKey, relativePosition);
			}
		}

		protected virtual void DragDropHandlerOnDragFinished(object sender, DragFinishedEventArgs e)
		{
			// The marker is cleared whenever a drag ends, whether or not a drop happened.
			ResetDropDestinationMarker();
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Some controls are eating some shortcuts that workarounds cannot subscribe to
			// so ignore these.
			if (IsEditing && activeCellEditor != null && StolenShortcutKeysWorkaround.IsDisabledKey(activeCellEditor.GetType(), keyData))
			{
				// Returning false without calling the base reports the key as not a command key,
				// so it goes on to the hosted editor control instead of being consumed here.
				return false;
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}

		#region input

		/// <summary>
		/// The drag-drop handler is built on the pointer handler, so the pointer handler must exist
		/// first. UninitializeInput disposes them in reverse order.
		/// </summary>
		private void InitializeInput()
		{
			PointerInputHandler = new PointerInputHandler(this);
			KeyInputHandler = new KeyInputHandler(this);

			DragDropInputHandler = new DragDropInputHandler(this, PointerInputHandler);
		}

		/// <summary>
		/// Each handler is detached through its setter, which unhooks its events, before it is
		/// disposed.
		/// </summary>
		private void UninitializeInput()
		{
			var dragDropInputHandler = this.DragDropInputHandler;
			if (dragDropInputHandler != null)
			{
				this.DragDropInputHandler = null;
				dragDropInputHandler.Dispose();
			}

			var keyInputHandler = this.KeyInputHandler;
			if (keyInputHandler != null)
			{
				this.KeyInputHandler = null;
				keyInputHandler.Dispose();
			}

			var pointerInputHandler = this.PointerInputHandler;
			if (pointerInputHandler != null)
			{
				this.PointerInputHandler = null;
				pointerInputHandler.Dispose();
			}
		}

		/// <summary>
		/// Moves the four button event subscriptions from the old handler to the new one. The
		/// private setter is how InitializeInput and UninitializeInput attach and detach pointer
		/// input.
		/// </summary>
		protected PointerInputHandler PointerInputHandler
		{
			get { return pointerInputHandler; }
			private set
			{
				if (value != pointerInputHandler)
				{
					if (pointerInputHandler != null)
					{
						PointerInputHandler.ButtonPressed -= OnButtonPressed;
						PointerInputHandler.ButtonReleased -= OnButtonReleased;
						PointerInputHandler.ButtonClick -= OnButtonClicked;
						PointerInputHandler.ButtonDoubleClick -= OnButtonDoubleClicked;
					}

					pointerInputHandler = value;

					if (pointerInputHandler != null)
					{
						PointerInputHandler.ButtonPressed += OnButtonPressed;
						PointerInputHandler.ButtonReleased += OnButtonReleased;
						PointerInputHandler.ButtonClick += OnButtonClicked;
						PointerInputHandler.ButtonDoubleClick += OnButtonDoubleClicked;
					}
				}
			}
		}

		/// <summary>
		/// Moves the KeyPressed and KeyDown subscriptions between handlers in the same way as the
		/// pointer handler setter.
		/// </summary>
		public KeyInputHandler KeyInputHandler
		{
			get { return keyInputHandler; }
			private set
			{
				if (value != keyInputHandler)
				{
					if (keyInputHandler != null)
					{
						KeyInputHandler.KeyPressed -= OnKeyPressedEvent;
						KeyInputHandler.KeyDown -= OnKeyDownEvent;
					}

					keyInputHandler = value;

					if (keyInputHandler != null)
					{
						KeyInputHandler.KeyPressed += OnKeyPressedEvent;
						KeyInputHandler.KeyDown += OnKeyDownEvent;
					}
				}
			}
		}

		/// <summary>
		/// Hooks DraggingStarted to the OnDragBegin virtual hook, which is empty by default.
		/// </summary>
		protected DragDropInputHandler DragDropInputHandler
		{
			get { return dragDropInputHandler; }
			private set
			{
				if (value != dragDropInputHandler)
				{
					if (dragDropInputHandler != null)
					{
						DragDropInputHandler.DraggingStarted -= OnDragBegin;
					}

					dragDropInputHandler = value;

					if (dragDropInputHandler != null)
					{
						DragDropInputHandler.DraggingStarted += OnDragBegin;
					}
				}
			}
		}

		/// <summary>
		/// Claims a character as input when a key-handling renderer of the primary selected row's
		/// selected column wants it, so WinForms delivers it to the key path instead of treating it
		/// as a dialog key. Each renderer is updated for this node before it is asked, as every
		/// renderer use in this class does.
		/// </summary>
		protected override bool IsInputChar(char charCode)
		{
			TKey primarySelectedNodeKey;
			if (Model != null && !IsEditing && Selection.GetPrimarySelection(out primarySelectedNodeKey))
			{
				TableTreeViewColumn<TKey> column = TableTreeViewHelpers.GetVisibleColumn(this, primarySelectedNodeKey, (uint)SelectedColumnIndex);
				if (column != null)
				{
					foreach (CellRenderers.ICellRenderer cellRenderer in column.EnumerateCellRenderers())
					{
						var keyEventHandlingCellRenderer = cellRenderer as IKeyEventHandlingCellRenderer;
						if (keyEventHandlingCellRenderer != null)
						{
							TableTreeViewNodeInfo<TKey> nodeInfo = GetOrCreateNodeInfo(primarySelectedNodeKey, false);
							column.UpdateCellRenderer(cellRenderer, nodeInfo, Model, primarySelectedNodeKey);

							ICollectionPath path = Model.GetNodePath(primarySelectedNodeKey);
							if (keyEventHandlingCellRenderer.IsInputChar(charCode, path.ToString()))
							{
								return true;
							}
						}
					}
				}
			}

			return base.IsInputChar(charCode);
		}

		/// <summary>
		/// Any press first commits an open editor and takes focus. Only presses with Count == 1
		/// reach the left and right handlers; double clicks are handled in OnButtonDoubleClicked.
		/// </summary>
		protected void OnButtonPressed(object sender, ButtonEventArgs args)
		{
			if (IsEditing)
			{
				FinishEditing(false);
			}

			if (!this.Focused)
			{
				Focus();
			}

			if (args.Count == 1)
			{
				switch (args.ButtonId)
				{
				case ButtonId.Left:
					OnLeftButtonPressEvent(args);
					break;

				case ButtonId.Right:
					OnRightButtonPressEvent(args);
					break;
				}
			}
		}

		/// <summary>
		/// Lays the column's renderers out across the cell width with LinearLayout, where a
		/// renderer without a width request gets -1, and returns the renderer whose span contains
		/// x. Example: if the layout yields widths 20 and 100 for a cell at X=100, the spans are
		/// [100,120) and [120,220), so x=130 hits the second. Returns null when x is outside every
		/// span.
		/// </summary>
		private CellRenderers.ICellRenderer GetCellRendererAtPosition(TableTreeViewColumn<TKey> column, Rectangle cellRectangle, int x)
		{
			var cellRendererSections = new List<LinearLayoutSection>();
			foreach (CellRenderers.ICellRenderer cellRenderer in column.EnumerateCellRenderers())
			{
				int widthRequest;
				if (column.GetCellRendererWidthRequest(cellRenderer, out widthRequest))
				{
					cellRendererSections.Add(new LinearLayoutSection(widthRequest, 0, uint.MaxValue));
				}
				else
				{
					cellRendererSections.Add(new LinearLayoutSection(-1, 0, uint.MaxValue));
				}
			}

			uint[] layout;
			LinearLayout.GetAbsoluteSizes(cellRectangle.Width, cellRendererSections, null, out layout);
			int currentX = cellRectangle.X;
			uint i = 0;
			foreach (CellRenderers.ICellRenderer cellRenderer in column.EnumerateCellRenderers())
			{
				uint cellRendererWidth = layout[i];
				long nextX = currentX + cellRendererWidth;

				if (x >= currentX && x < nextX)
				{
					return cellRenderer;
				}

				currentX = (int)nextX;
				++i;
			}

			return null;
		}

		/// <summary>
		/// First completes any pointer grab. A grabbed cell renderer gets the release with a null
		/// rectangle and no allowed actions, and a true result ends handling; the finally releases
		/// the grab in every case. Otherwise, a left release goes to the pointer-handling renderer
		/// under the pointer, and the cell is repainted when it reports a change.
		/// </summary>
		protected void OnButtonReleased(object sender, ButtonEventArgs args)
		{
			// Button coordinates are control-relative. Subtracting AutoScrollPosition, which is
			// zero or negative, converts them to content coordinates. Example: Y=10 with
			// AutoScrollPosition.Y=-200 gives y=210.
			long x = args.X - AutoScrollPosition.X;
			long y = args.Y - AutoScrollPosition.Y;

			if (PointerInputHandler.GrabContextObject != null)
			{
				try
				{
					var grabbedCellInfo = PointerInputHandler.GrabContextObject as GrabbedCellInfo;
					if (grabbedCellInfo != null)
					{
						var grabbedCellRenderer = grabbedCellInfo.CellRenderer as IPointerEventHandlingCellRenderer<TKey>;
						if (grabbedCellRenderer != null)
						{
							var allowedActions = AllowedActions.None;
							var grabbedNodeInfo = GetOrCreateNodeInfo(grabbedCellInfo.NodeKey, false, true);

							if (grabbedCellRenderer.OnButtonReleased(null, grabbedNodeInfo, (int)x, (int)y, ref allowedActions))
							{
								return;
							}
						}
					}
				}
				finally
				{
					PointerInputHandler.Ungrab();
				}
			}

			if (Model == null)
			{
				return;
			}

			ButtonId buttonId = args.ButtonId;
			if (buttonId == ButtonId.Left)
			{
				ContentInfo contentInfo;
				if (GetContentInfo((int)x, (int)y, out contentInfo) &&
					contentInfo.Element == TableTreeViewContentElement.Cell)
				{
					TKey nodeKey = contentInfo.NodeKey;
					TableTreeViewColumn<TKey> column = contentInfo.Column;

					if (column != null)
					{
						var cellRenderer = GetCellRendererAtPosition(column, contentInfo.CellRectangle, (int)x);
						if (cellRenderer != null)
						{
							var pointerEventHandlingCellRenderer = cellRenderer as IPointerEventHandlingCellRenderer<TKey>;
							if (pointerEventHandlingCellRenderer != null)
							{
								var allowedActions = AllowedActions.All;
								var nodeInfo = GetOrCreateNodeInfo(nodeKey, false);

								column.UpdateCellRenderer(pointerEventHandlingCellRenderer, nodeInfo, Model, nodeKey);
								if (pointerEventHandlingCellRenderer.OnButtonReleased(contentInfo.CellRectangle, nodeInfo, contentInfo.CellX, contentInfo.CellY, ref allowedActions))
								{
									Invalidate(new System.Drawing.Rectangle(contentInfo.CellRectangle.X, contentInfo.CellRectangle.Y, (int)contentInfo.CellRectangle.Width, (int)contentInfo.CellRectangle.Height));
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles a completed left click in two passes. First it derives the allowed actions from
		/// the node's selection state: a non-primary node may select but not edit, and the primary
		/// node may edit but not reselect. It then lets expanders and pointer-handling renderers
		/// react. The second pass then applies selection, activation or editing for the clicked
		/// element.
		/// </summary>
		protected void OnButtonClicked(object sender, ButtonEventArgs buttonEvent)
		{
			var model = Model;
			if (model == null)
			{
				return;
			}

			ButtonId buttonId = buttonEvent.ButtonId;
			long x = buttonEvent.X - AutoScrollPosition.X;
			long y = buttonEvent.Y - AutoScrollPosition.Y;
			AllowedActions allowedActions = AllowedActions.SelectRow | AllowedActions.Activate | AllowedActions.Edit;

			if (buttonId != ButtonId.Left)
			{
				return;
			}

			ContentInfo contentInfo;
			if (GetContentInfo((int)x, (int)y, out contentInfo))
			{
				var nodeKey = contentInfo.NodeKey;
				bool isNodeSelectable = IsNodeSelectable(nodeKey);
				var isNodeSelected = Selection.IsSelected(nodeKey);
				var isNodePrimarySelected = false;
				TKey primarySelectedNodeKey;
				if (isNodeSelected && Selection.GetPrimarySelection(out primarySelectedNodeKey))
				{
					isNodePrimarySelected = model.KeyGenerator.Equals(primarySelectedNodeKey, nodeKey);
				}

				if (!isNodePrimarySelected)
				{
					allowedActions &= ~AllowedActions.Edit;
				}
				else
				{
					allowedActions &= ~AllowedActions.SelectRow;
				}

				// A Control-click on a selectable node ends here and only toggles a node that is
				// already selected. Adding an unselected node happens on press in
				// OnLeftButtonPressEvent, which may also mark the button so that no click follows.
				if (isNodeSelectable && (ModifierKeys & Keys.Control) != 0)
				{
					if (isNodeSelected)
					{
						Selection.Toggle(contentInfo.NodeKey);
					}

					return;
				}

				switch (contentInfo.Element)
				{
				case TableTreeViewContentElement.Expander:
					{
						// Alt on the expander applies the change to the whole subtree, choosing
						// the direction from the clicked node's current state.
						if ((ModifierKeys & Keys.Alt) != 0)
						{
							// Expand/Collapse the complete subtree

							if (NodeMetadata.IsExpanded(nodeKey))
							{
								CollapseAll(nodeKey);
							}
							else
							{
								ExpandAll(nodeKey);
							}
						}
						else
						{
							// A plain expander click flips one node. Requested sizes are
							// invalidated because the set of visible rows, and with it the content
							// height, changes.
							NodeMetadata.ToggleNodeExpanded(nodeKey);
							columnWidthCaches.InvalidateRequestedSizes();
							QueueResize();
						}
						break;
					}
				case TableTreeViewContentElement.Cell:
					var column = contentInfo.Column;
					if (column != null)
					{
						int columnIndex = GetVisibleColumnIndex(nodeKey, column);

						// Clicking a selectable column moves the column selection for this node's
						// type, through the SelectedColumnIndex setter.
						if (column.IsSelectable)
						{
							SelectedColumnIndex = columnIndex;
						}

						// The renderer under the pointer gets the click first, with the whole cell
						// as its rectangle. If it does not return true, every pointer-handling
						// renderer is offered the click in turn, with a rectangle shifted right by
						// the positive width requests summed up to and including its own. The
						// first renderer that returns true repaints the cell and stops the loop.
						uint localX = 0;
						var cellRectangle = contentInfo.CellRectangle;
						CellRenderers.ICellRenderer clickedCellRenderer = GetCellRendererAtPosition(column, cellRectangle, (int)x);
						if (clickedCellRenderer != null)
						{
							var pointerEventHandlingCellRenderer = clickedCellRenderer as IPointerEventHandlingCellRenderer<TKey>;
							if (pointerEventHandlingCellRenderer != null)
							{
								var rendererRectangle = new Rectangle((int)(cellRectangle.X + localX), cellRectangle.Y, cellRectangle.Width - localX, cellRectangle.Height);
								var nodeInfo = GetOrCreateNodeInfo(nodeKey, false);
								column.UpdateCellRenderer(clickedCellRenderer, nodeInfo, Model, nodeKey);

								long localCellX = Math.Max(0, contentInfo.CellX - localX);
								if (pointerEventHandlingCellRenderer.OnButtonClicked(this, rendererRectangle, nodeInfo, (int)localCellX, contentInfo.CellY, ref allowedActions))
								{
									Invalidate(new System.Drawing.Rectangle(contentInfo.CellRectangle.X, contentInfo.CellRectangle.Y, (int)contentInfo.CellRectangle.Width, (int)contentInfo.CellRectangle.Height));
									break;
								}
							}
						}

						foreach (CellRenderers.ICellRenderer cellRenderer in column.EnumerateCellRenderers())
						{
							int widthRequest;
							column.GetCellRendererWidthRequest(cellRenderer, out widthRequest);
							if (widthRequest > 0)
							{
								localX += (uint)widthRequest;
							}

							var pointerEventHandlingCellRenderer = cellRenderer as IPointerEventHandlingCellRenderer<TKey>;
							if (pointerEventHandlingCellRenderer != null)
							{
								var rendererRectangle = new Rectangle((int)(contentInfo.CellRectangle.X + localX), contentInfo.CellRectangle.Y, contentInfo.CellRectangle.Width - localX, contentInfo.CellRectangle.Height);
								var nodeInfo = GetOrCreateNodeInfo(nodeKey, false);
								column.UpdateCellRenderer(cellRenderer, nodeInfo, Model, nodeKey);

								long localCellX = Math.Max(0, contentInfo.CellX - localX);
								if (pointerEventHandlingCellRenderer.OnButtonClicked(this, rendererRectangle, nodeInfo, (int)localCellX, contentInfo.CellY, ref allowedActions))
								{
									Invalidate(new System.Drawing.Rectangle(contentInfo.CellRectangle.X, contentInfo.CellRectangle.Y, (int)contentInfo.CellRectangle.Width, (int)contentInfo.CellRectangle.Height));
									break;
								}
							}
						}
					}
					break;
				}

				// This pass runs after the first for every click. A Node click selects the row. A
				// Cell click lets clickable renderers consume it, then activates or starts editing
				// for the first renderer whose mode allows it, and otherwise selects the row if
				// allowed. An Indentation click selects the row, and an Expander click selects
				// nothing.
				switch (contentInfo.Element)
				{
				case TableTreeViewContentElement.Node:
					Selection.Set(contentInfo.NodeKey);
					break;

				case TableTreeViewContentElement.Cell:
					var column = contentInfo.Column;
					if (column != null)
					{
						foreach (CellRenderers.ICellRenderer cellRenderer in column.EnumerateCellRenderers())
						{
							var nodeInfo = GetOrCreateNodeInfo(nodeKey, false);
							column.UpdateCellRenderer(cellRenderer, nodeInfo, Model, nodeKey);

							var clickableCellRenderer = cellRenderer as IClickableCellRenderer;
							if (clickableCellRenderer != null)
							{
								ICollectionPath nodePath = TableModelHelper<TKey>.GetNodePath(model, nodeKey);
								if (clickableCellRenderer.OnButtonClickEvent(sender, buttonEvent, nodePath.ToString(), contentInfo.CellRectangle, contentInfo.CellX, contentInfo.CellY))
								{
									Invalidate(new System.Drawing.Rectangle(contentInfo.CellRectangle.X, contentInfo.CellRectangle.Y, (int)contentInfo.CellRectangle.Width, (int)contentInfo.CellRectangle.Height));
									return;
								}
							}

							switch (cellRenderer.Mode)
							{
							case CellRendererMode.Activatable:
								// Single-click activation also needs the Edit action, which only
								// the already primary selected node keeps, so the first click on
								// another row selects it instead of activating it.
								if (allowedActions.HasFlag(AllowedActions.Edit) && ActivationMode == TableTreeViewActivationMode.SingleClick)
								{
									OnActivate(nodeKey);
									return;
								}
								break;

							case CellRendererMode.Editable:
								// A click starts editing only on the already primary selected row,
								// and only if IsEditable accepts the whole current selection for
								// this column.
								if (allowedActions.HasFlag(AllowedActions.Edit) && IsEditable(Selection, contentInfo.Column))
								{
									StartEditing(nodeKey, Selection, contentInfo.Column, contentInfo.CellRectangle, buttonEvent);
									return;
								}
								break;
							}
						}

						if (allowedActions.HasFlag(AllowedActions.SelectRow))
						{
							Selection.Set(nodeKey);
						}
					}
					break;

				case TableTreeViewContentElement.Indentation:
					Selection.Set(nodeKey);
					break;
				}
			}
			else
			{
				// A click outside every row clears the selection only when the selection mode
				// allows it to be empty.
				if (Selection.ExtendedMode.HasFlag(ExtendedSelectionMode.CanBeEmpty))
				{
					Selection.Clear();
				}
			}
		}

		/// <summary>
		/// Left double clicks on a row go to OnNodeDoubleClicked, which activates the node only in
		/// DoubleClick activation mode.
		/// </summary>
		protected void OnButtonDoubleClicked(object sender, ButtonEventArgs args)
		{
			ButtonId buttonId = args.ButtonId;
			if (buttonId == ButtonId.Left)
			{
				TKey nodeKey;
				uint nodeY;
				uint nodeHeight;
				uint nodeDepth;
				long x = args.X - AutoScrollPosition.X;
				long y = args.Y - AutoScrollPosition.Y;
				if (GetNodeAtPosition(x, y, out nodeKey, out nodeY, out nodeHeight, out nodeDepth))
				{
					OnNodeDoubleClicked(nodeKey, args);
				}
			}
		}

		/// <summary>
		/// Uses the same horizontal renderer layout as GetCellRendererAtPosition, but finds a
		/// renderer by reference and returns its slice of the cell. Example: if the layout gives
		/// widths 20 and 100 at X=100, the second renderer's slice is X=120, width 100. Returns
		/// false when the renderer is not in the column.
		/// </summary>
		private bool GetCellRendererRectangle(Rectangle cellRectangle, TableTreeViewColumn<TKey> column, CellRenderers.ICellRenderer cellRenderer, out Rectangle cellRendererRectangle)
		{
			int cellRendererIndex = -1;
			var cellRendererSections = new List<LinearLayoutSection>();

			int i = 0;
			foreach (CellRenderers.ICellRenderer iCellRenderer in column.EnumerateCellRenderers())
			{
				int widthRequest;
				if (!column.GetCellRendererWidthRequest(iCellRenderer, out widthRequest))
				{
					widthRequest = -1;
				}

				cellRendererSections.Add(new LinearLayoutSection(widthRequest, 0, uint.MaxValue));

				if (ReferenceEquals(cellRenderer, iCellRenderer))
				{
					cellRendererIndex = i;
				}

				i++;
			}

			if (cellRendererIndex >= 0)
			{
				uint[] layout;
				LinearLayout.GetAbsoluteSizes(cellRectangle.Width, cellRendererSections, null, out layout);
				int x = cellRectangle.X;
				i = 0;
				foreach (uint cellRendererWidth in layout)
				{
					if (i == cellRendererIndex)
					{
						cellRendererRectangle = new Rectangle(x, cellRectangle.Y, cellRendererWidth, cellRectangle.Height);
						return true;
					}

					x += (int)cellRendererWidth;
					++i;
				}
			}

			cellRendererRectangle = null;
			return false;
		}

		/// <summary>
		/// Decides whether and where the tool tip appears. The popup position arrives in control
		/// coordinates, is converted to content coordinates for hit testing, and is converted back
		/// when written out. Only cells with non-blank text from GetToolTipText show a tip; every
		/// other case cancels.
		/// </summary>
		private void ToolTipOnPopup(object sender, TableTreeViewToolTip<TKey>.PopupEventArgs popupEventArgs)
		{
			int x = popupEventArgs.X - AutoScrollPosition.X;
			int y = popupEventArgs.Y - AutoScrollPosition.Y;

			ContentInfo contentInfo;
			if (GetContentInfo(x, y, out contentInfo))
			{
				TableTreeViewContentElement element = contentInfo.Element;

				if (element == TableTreeViewContentElement.Cell)
				{
					TKey nodeKey = contentInfo.NodeKey;
					TableTreeViewColumn<TKey> column = contentInfo.Column;
					Rectangle cellRectangle = contentInfo.CellRectangle;

					string toolTipTitle;
					bool isCellContent;
					CellRenderers.ICellRenderer cellRenderer;
					string toolTipText = GetToolTipText(nodeKey, column.Id, out toolTipTitle, out isCellContent, out cellRenderer);

					if (!string.IsNullOrWhiteSpace(toolTipText))
					{
						// The tip starts one pixel above the cell and is two pixels taller, so it
						// covers the cell's top and bottom border.
						int toolTipY = cellRectangle.Y - 1;
						uint toolTipHeight = cellRectangle.Height + 2;

						Size preferedNativeControlSize;
						// Cell-content text is measured without a width limit to find out whether
						// it overflows; other text is measured against the cell width.
						if (isCellContent)
						{
							preferedNativeControlSize = UiHelper.MeasureText(this, toolTipText);
						}
						else
						{
							preferedNativeControlSize = UiHelper.MeasureText(this, cellRectangle.Width, toolTipText);
						}

						Rectangle cellRendererRectangle = cellRectangle;
						Rectangle resultCellRendererRectangle;
						if (cellRenderer != null && GetCellRendererRectangle(contentInfo.CellRectangle, contentInfo.Column, cellRenderer,  out resultCellRendererRectangle))
						{
							cellRendererRectangle = resultCellRendererRectangle;
						}

						popupEventArgs.X = cellRendererRectangle.X + AutoScrollPosition.X;
						popupEventArgs.Y = toolTipY + AutoScrollPosition.Y;
						popupEventArgs.MinWidth = cellRendererRectangle.Width;
						popupEventArgs.MinHeight = cellRendererRectangle.Height;

						// Resize cell-tool-tips if needed
						if (isCellContent)
						{
							// Content that already fits within the renderer width and the padded
							// height is fully visible, so no tip is shown. Example: 60x18 text in
							// a 100-wide cell 20 high (padded 22) cancels, while 140-wide text
							// enlarges the tip to 140.
							if (preferedNativeControlSize.Width <= cellRendererRectangle.Width && preferedNativeControlSize.Height <= toolTipHeight)
							{
								// No resizing required
								popupEventArgs.Cancel = true;
								return;
							}

							popupEventArgs.Width = Math.Max(cellRendererRectangle.Width, preferedNativeControlSize.Width);
							popupEventArgs.Height = Math.Max(toolTipHeight, preferedNativeControlSize.Height);
						}
						else
						{
							// Descriptive tips are moved down by the cell height so they appear
							// under the cell instead of covering it.
							popupEventArgs.Y += (int)contentInfo.CellRectangle.Height;
						}

						popupEventArgs.ToolTipTitle = toolTipTitle;
						popupEventArgs.ToolTipText = toolTipText;

						return;
					}
				}
			}

			popupEventArgs.Cancel = true;
		}

		/// <summary>
		/// Query for tooltip display event. Implementers should override this method
		/// to provide specific tooltip text, depending on node or column under pointer event.
		/// </summary>
		/// <param name="nodeKey">Node key model.</param>
		/// <param name="columnId">Column identifier model.</param>
		/// <param name="title">Output title value.</param>
		/// <param name="isCellContent">Output value, true if tooltip content is the same show as the cell value, and then tooltip has the same dimensions as the cell content</param>
		protected virtual string GetToolTipText(TKey nodeKey, string columnId, out string title, out bool isCellContent, out CellRenderers.ICellRenderer cellRenderer)
		{
			// The default supplies no text, so ToolTipOnPopup cancels every tip unless this is
			// overridden.
			title = null;
			isCellContent = false;
			cellRenderer = null;
			return null;
		}

		/// <summary>
		/// Press-time selection handling. It computes which actions the press still permits, lets
		/// the column's CellRenderer handle the press when it handles pointer events, and then
		/// updates row and column selection according to the Control and Shift modifiers. When the
		/// selection changes and ResetOnSelectionChanged is allowed, the button is marked NoClick
		/// and reset so the release does not also act as a click on the newly selected item.
		/// </summary>
		private void OnLeftButtonPressEvent(ButtonEventArgs buttonEvent)
		{
			if (Selection.Mode == SelectionMode.None)
			{
				return;
			}

			int x = (int)(buttonEvent.X - AutoScrollPosition.X);
			int y = (int)(buttonEvent.Y - AutoScrollPosition.Y);

			ContentInfo contentInfo;
			if (GetContentInfo(x, y, out contentInfo))
			{
				TKey nodeKey = contentInfo.NodeKey;
				var nodeInfo = GetOrCreateNodeInfo(nodeKey, false);

				var allowedActions = AllowedActions.All;
				if (Selection.Mode == SelectionMode.None)
				{
					allowedActions &= ~AllowedActions.SelectRow;
				}
				if (ColumnSelection.Mode == TableTreeViewCellSelectionMode.None)
				{
					allowedActions &= ~AllowedActions.SelectColumn;
				}

				if (ResetUserActionForUnselectedItems)
				{
					allowedActions |= AllowedActions.ResetOnSelectionChanged;
				}

				bool columnSelected = false;
				uint selectedColumnIndex = 0;

				switch (contentInfo.Element)
				{
				case TableTreeViewContentElement.Expander:
					// Expander presses are left entirely to OnButtonClicked, so pressing an
					// expander never changes the selection.
					return;
				case TableTreeViewContentElement.Cell:
					var column = contentInfo.Column;
					if (column != null)
					{
						if (column.IsSelectable)
						{
							int columnIndex = GetVisibleColumnIndex(nodeKey, column);
							if (columnIndex >= 0)
							{
								selectedColumnIndex = (uint)columnIndex;
								// columnSelected is true when the pressed column is not yet
								// selected for this node type. Such a press only moves the column
								// selection and must not also start editing.
								columnSelected = !ColumnSelection.IsSelected((uint)nodeInfo.NodeTypeId, selectedColumnIndex);
 
								if (columnSelected)
								{
									allowedActions &= ~AllowedActions.Edit;
								}
							}
						}

						var pointerEventHandlingCellRenderer = column.CellRenderer as IPointerEventHandlingCellRenderer<TKey>;
						if (pointerEventHandlingCellRenderer != null)
						{
							column.UpdateCellRenderer(pointerEventHandlingCellRenderer, nodeInfo, Model, nodeKey);
							if (pointerEventHandlingCellRenderer.OnButtonPressed(contentInfo.CellRectangle, nodeInfo, contentInfo.CellX, contentInfo.CellY, ref allowedActions))
							{
								Invalidate(new System.Drawing.Rectangle(contentInfo.CellRectangle.X, contentInfo.CellRectangle.Y, (int)contentInfo.CellRectangle.Width, (int)contentInfo.CellRectangle.Height));
							}
						}
					}
					break;
				}

				if (IsNodeSelectable(nodeKey))
				{
					bool wasSelected;
					bool isSelected = Selection.IsSelected(nodeKey, out wasSelected);

					if (Selection.Mode == SelectionMode.Multiple)
					{
						// With multiple selection, Control adds an unselected node while keeping
						// the others. Pressing an already selected node with Control changes
						// nothing here and returns.
						if ((ModifierKeys & Keys.Control) != 0)
						{
							FinishEditing(false);

							if (!isSelected)
							{
								Selection.Add(nodeKey, true);

								if (contentInfo.Element != TableTreeViewContentElement.Expander && allowedActions.HasFlag(AllowedActions.ResetOnSelectionChanged))
								{
									PointerInputHandler.SetPressedButtonFlags(buttonEvent.ButtonId, AbstractPointerInputHandler.ButtonPressFlags.NoClick);
								}

								if (allowedActions.HasFlag(AllowedActions.ResetOnSelectionChanged))
								{
									PointerInputHandler.ResetPressedButton(buttonEvent.ButtonId);
								}
							}

							return;
						}

						// Shift replaces the selection with the visible nodes from the selection
						// start (the anchor) to the pressed node, in display order.
						if ((ModifierKeys & Keys.Shift) != 0)
						{
							FinishEditing(false);

							TKey selectionStart;
							if (Selection.GetSelectionStart(out selectionStart))
							{
								var selectedContent = new List<TKey>(EnumerateVisibleNodeKeysBetween(selectionStart, nodeKey));
								Selection.Set(selectedContent.ToArray());
							}

							if (contentInfo.Element != TableTreeViewContentElement.Expander && allowedActions.HasFlag(AllowedActions.ResetOnSelectionChanged))
							{
								PointerInputHandler.SetPressedButtonFlags(buttonEvent.ButtonId, AbstractPointerInputHandler.ButtonPressFlags.NoClick);
							}

							if (allowedActions.HasFlag(AllowedActions.ResetOnSelectionChanged))
							{
								PointerInputHandler.ResetPressedButton(buttonEvent.ButtonId);
							}

							return;
						}
					}

					// A plain press acts only when the row is not yet selected or the column
					// selection moves. Pressing the already selected cell changes nothing here, so
					// the later click can edit or activate it.
					bool columnSelectionChanged = allowedActions.HasFlag(AllowedActions.SelectColumn) & columnSelected;
					if (!isSelected | columnSelectionChanged)
					{
						FinishEditing(false);

						if (!isSelected)
						{
							Selection.Set(nodeKey);
						}

						if (columnSelectionChanged)
						{
							ColumnSelection.SetSelectedIndex((uint)nodeInfo.NodeTypeId, selectedColumnIndex);
						}

						if (contentInfo.Element != TableTreeViewContentElement.Expander && allowedActions.HasFlag(AllowedActions.ResetOnSelectionChanged))
						{
							PointerInputHandler.SetPressedButtonFlags(buttonEvent.ButtonId, AbstractPointerInputHandler.ButtonPressFlags.NoClick);
						}

						if (allowedActions.HasFlag(AllowedActions.ResetOnSelectionChanged))
						{
							PointerInputHandler.ResetPressedButton(buttonEvent.ButtonId);
						}
					}
				}
			}
		}

		/// <summary>
		/// A right press selects the row under the pointer unless it is already selected, so a
		/// multi-selection survives for context actions. A right press outside every row commits an
		/// open editor.
		/// </summary>
		private void OnRightButtonPressEvent(ButtonEventArgs buttonEvent)
		{
			int x = (int)(buttonEvent.X - AutoScrollPosition.X);
			int y = (int)(buttonEvent.Y - AutoScrollPosition.Y);

			// Change primary selected row
			TKey nodeKey;
			TableTreeViewColumn<TKey> column;
			int cellX, cellY;
			System.Drawing.Rectangle cellRectangle;
			if (GetNodeKeyAtPosition(x, y, out nodeKey, out column, out cellX, out cellY, out cellRectangle))
			{
				if (CanUserSelectNode(nodeKey))
				{
					if (!Selection.IsSelected(nodeKey))
					{
						Selection.Set(nodeKey);
					}

					if (column != null && column.IsSelectable)
					{
						SelectedColumnIndex = GetVisibleColumnIndex(nodeKey, column);
					}
				}
			}
			else
			{
				FinishEditing(false);
			}
		}

		protected void OnKeyPressedEvent(object sender, KeyPressedEventArgs args)
		{
			// Offers the typed character to the key-handling renderers of the primary selected
			// cell while not editing; the first renderer that returns true consumes it.
			if (args.Handled)
			{
				return;
			}

			// Using key press event for dispatching events to cell renderers, to get proper char compose
			if (Model != null && !IsEditing)
			{
				TKey primarySelectedNodeKey;
				if (Selection.GetPrimarySelection(out primarySelectedNodeKey))
				{
					TableTreeViewColumn<TKey> column = TableTreeViewHelpers.GetVisibleColumn(this, primarySelectedNodeKey, (uint)SelectedColumnIndex);
					if (column != null)
					{
						foreach (CellRenderers.ICellRenderer cellRenderer in column.EnumerateCellRenderers())
						{
							var keyEventHandlingCellRenderer = cellRenderer as IKeyEventHandlingCellRenderer;
							if (keyEventHandlingCellRenderer != null)
							{
								TableTreeViewNodeInfo<TKey> nodeInfo = GetOrCreateNodeInfo(primarySelectedNodeKey, false);
								column.UpdateCellRenderer(cellRenderer, nodeInfo, Model, primarySelectedNodeKey);

								ICollectionPath path = Model.GetNodePath(primarySelectedNodeKey);
								if (keyEventHandlingCellRenderer.OnKeyPress(args, path.ToString()))
								{
									return;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Key handling in two stages. While not editing and with a primary selection, each
		/// renderer of the selected column may consume the key, start editing or activate, and an
		/// unconsumed activation key then activates the node. The switch then handles navigation
		/// keys.
		/// </summary>
		protected virtual void OnKeyDownEvent(object sender, KeyCodeEventArgs<Keys> args)
		{
			if (args.Handled)
			{
				return;
			}

			var model = Model;
			if (model != null)
			{
				var key = args.KeyCode;

				// Get selected node (one of them, actually)
				TKey nodeKey;
				if (!IsEditing)
				{
					if (Selection.GetPrimarySelection(out nodeKey))
					{
						bool startTreeViewEdit = IsStartEditingKey(key, args.Flags);
						bool activate = false;
						if (IsNodeSelectable(nodeKey))
						{
							if (ActivationMode != TableTreeViewActivationMode.None)
							{
								if (activationKeys.Contains(args.KeyCode))
								{
									activate = true;
								}
							}

							TableTreeViewColumn<TKey> column = TableTreeViewHelpers.GetVisibleColumn(this, nodeKey, (uint)SelectedColumnIndex);
							if (column != null)
							{
								foreach (CellRenderers.ICellRenderer cellRenderer in column.EnumerateCellRenderers())
								{
									bool nodeInfoUpdated = false;

									var keyEventHandlingCellRenderer = cellRenderer as IKeyEventHandlingCellRenderer;
									if (keyEventHandlingCellRenderer != null)
									{
										TableTreeViewNodeInfo<TKey> nodeInfo = GetOrCreateNodeInfo(nodeKey, false);
										column.UpdateCellRenderer(cellRenderer, nodeInfo, Model, nodeKey);
										nodeInfoUpdated = true;

										ICollectionPath path = Model.GetNodePath(nodeKey);
										if (keyEventHandlingCellRenderer.OnKeyDown(args, path.ToString()))
										{
											return;
										}
									}

									if (startTreeViewEdit && IsEditable(Selection, column))
									{
										Rectangle cellRectangle = GetCellRectangle(nodeKey, SelectedColumnIndex, true);
										if (cellRectangle != null)
										{
											if (!nodeInfoUpdated)
											{
												TableTreeViewNodeInfo<TKey> nodeInfo = GetOrCreateNodeInfo(nodeKey, false);
												column.UpdateCellRenderer(cellRenderer, nodeInfo, Model, nodeKey);
												nodeInfoUpdated = true;
											}

											if (StartEditing(nodeKey, Selection, column, cellRectangle, args))
											{
												return;
											}
										}
									}

									if (activate && cellRenderer.Mode.HasFlag(CellRendererMode.Activatable))
									{
										Rectangle cellRectangle = GetCellRectangle(nodeKey, SelectedColumnIndex, true);
										if (cellRectangle != null)
										{
											if (!nodeInfoUpdated)
											{
												TableTreeViewNodeInfo<TKey> nodeInfo = GetOrCreateNodeInfo(nodeKey, false);
												column.UpdateCellRenderer(cellRenderer, nodeInfo, Model, nodeKey);
												nodeInfoUpdated = true;
											}

											ICollectionPath path = TableModelHelper<TKey>.GetNodePath(Model, nodeKey);
											if (cellRenderer.Activate(args, this, path.ToString(), cellRectangle, cellRectangle, CellRendererState.Selected))
											{
												return;
											}
										}
									}
								}
							}

							if (activate)
							{
								OnActivate(nodeKey);
								return;
							}
						}
					}
					else
					{
						// Without a primary selection, or while editing, nodeKey is the model's
						// null key, so the navigation below acts relative to the root.
						nodeKey = model.NullKey;
					}
				}
				else
				{
					nodeKey = model.NullKey;
				}

				switch (key)
				{
				case Keys.Escape:
					break;

				// Without cell selection, Left collapses expanded selected nodes or otherwise
				// moves to the parent. With cell selection, Control collapses (Shift makes it
				// recursive). Otherwise the column focus moves to the previous selectable column,
				// or to the last visible column when none is selected yet, and only when no column
				// move is possible does Left collapse or select the parent.
				case Keys.Left:
					if (!IsEditing)
					{
						if (ColumnSelection.Mode == TableTreeViewCellSelectionMode.None)
						{
							CollapseNodesOrSelectParentNode(this, Selection, nodeKey);
						}
						else
						{
							if (args.Flags.HasFlag(KeyEventFlags.Control) && Model != null)
							{
								// Collapse children nodes
								if (args.Flags.HasFlag(KeyEventFlags.Shift))
								{
									foreach (TKey selectedNodeKey in Selection)
									{
										CollapseAll(selectedNodeKey);
									}
								}
								else
								{
									Collapse(Selection);
								}

								return;
							}

							uint nodeTypeId = (uint)GetNodeType(nodeKey);
							uint selectedColumnIndex;
							if (ColumnSelection.GetSelectedIndex(nodeTypeId, out selectedColumnIndex))
							{
								uint previousSelectableColumnIndex;
								TableTreeViewColumn<TKey> newSelectedColumn = GetPreviousSelectableColumn(nodeKey, (uint)SelectedColumnIndex, out previousSelectableColumnIndex);

								if (newSelectedColumn != null)
								{
									ColumnSelection.SetSelectedIndex((uint)GetNodeType(nodeKey), previousSelectableColumnIndex);
									OnSelectionChanged();
									return;
								}
							}
							else if (SelectLastVisibleColumn(this, nodeTypeId))
							{
								return;
							}

							CollapseNodesOrSelectParentNode(this, Selection, nodeKey);
						}
					}
					break;

				// Without cell selection, Right on a node with children calls ExpandNode; when
				// that returns false the first child is selected instead. With cell selection,
				// Control expands (Shift makes it recursive); otherwise the column focus moves to
				// the next selectable column and stays on the last one.
				case Keys.Right:
					if (!IsEditing)
					{
						if (ColumnSelection.Mode == TableTreeViewCellSelectionMode.None)
						{
							if (model == null || TableModelHelper<TKey>.GetChildCount(model, nodeKey) == 0)
							{
								break;
							}

							if (!NodeMetadata.ExpandNode(nodeKey))
							{
								TKey childNodeKey;
								if (!model.TryGetNodeKeyAtIndex(nodeKey, 0, out childNodeKey))
								{
									break;
								}

								Selection.Set(childNodeKey);
							}
							else
							{
								columnWidthCaches.InvalidateRequestedSizes();
								QueueResize();
							}
						}
						else
						{
							if (args.Flags.HasFlag(KeyEventFlags.Control) && Model != null)
							{
								// Expand children nodes
								if (args.Flags.HasFlag(KeyEventFlags.Shift))
								{
									foreach (TKey selectedNodeKey in Selection)
									{
										ExpandAll(selectedNodeKey);
									}
								}
								else
								{
									Expand(Selection);
								}

								return;
							}

							uint nextSelectableColumnIndex;
							TableTreeViewColumn<TKey> newSelectedColumn = GetNextSelectableColumn(nodeKey, (uint)SelectedColumnIndex, out nextSelectableColumnIndex);

							if (newSelectedColumn != null)
							{
								SelectedColumnIndex = (int)nextSelectableColumnIndex;
								OnSelectionChanged();
							}
						}
					}

					break;

				// Control+Up jumps to the parent when the user can select it; plain Up moves one
				// selectable node up.
				case Keys.Up:
					if (args.Flags.HasFlag(KeyEventFlags.Control) && Model != null)
					{
						SelectParentNode(this, nodeKey);
						break;
					}

					SelectPreviousNode(this);
					break;

				case Keys.Down:
					SelectNextNode(this);
					break;

				// Works only with fixed row heights; with variable heights the key returns
				// unhandled. The selection moves back up to one page of visible nodes,
				// VisibleHeight / TotalNodeHeight steps, and lands on the last user-selectable
				// node passed. Example: 240/24 gives 10 steps; if the tenth node is not
				// selectable, the nearest selectable node visited before it is chosen.
				case Keys.PageUp:
					{
						uint visibleNodesHeight = VisibleHeight;
						if (visibleNodesHeight <= 0)
						{
							break;
						}

						int? maybeFixedNodeHeight = DrawStyle.FixedNodeHeight;
						if (!maybeFixedNodeHeight.HasValue)
						{
							return;
						}

						// Fast search
						uint totalNodeHeight = DrawStyle.TotalNodeHeight;
						uint visibleNodesCount = visibleNodesHeight/totalNodeHeight;

						// Walk backwards
						bool nodeFound = false;
						TKey selectedNodeKey = model.NullKey;

						TKey walkedNodeKey;
						if (Selection.GetPrimarySelection(out walkedNodeKey))
						{
							for (int i = 0; i < visibleNodesCount; i++)
							{
								TKey traversedNodeKey;
								if (!model.TryGetPreviousKey(walkedNodeKey, IsNodeVisible, out traversedNodeKey))
								{
									break;
								}

								walkedNodeKey = traversedNodeKey;
								if (CanUserSelectNode(walkedNodeKey))
								{
									selectedNodeKey = walkedNodeKey;
									nodeFound = true;
								}
							}

							if (!nodeFound)
							{
								break;
							}

							Selection.Set(selectedNodeKey);
						}
					}
					break;

				// Mirror of PageUp that walks forward with TryGetNextKey.
				case Keys.PageDown:
					{
						uint visibleNodesHeight = VisibleHeight;
						if (visibleNodesHeight <= 0)
						{
							break;
						}

						int? maybeFixedNodeHeight = DrawStyle.FixedNodeHeight;
						if (!maybeFixedNodeHeight.HasValue)
						{
							return;
						}

						// Fast search
						uint totalNodeHeight = DrawStyle.TotalNodeHeight;
						uint visibleNodesCount = visibleNodesHeight / totalNodeHeight;

						// Walk forwards
						bool nodeFound = false;
						TKey selectedNodeKey = model.NullKey;

						TKey walkedNodeKey;
						if (Selection.GetPrimarySelection(out walkedNodeKey))
						{
							for (int i = 0; i < visibleNodesCount; i++)
							{
								TKey traversedNodeKey;
								if (!model.TryGetNextKey(walkedNodeKey, IsNodeVisible, out traversedNodeKey))
								{
									break;
								}

								walkedNodeKey = traversedNodeKey;
								if (CanUserSelectNode(walkedNodeKey))
								{
									selectedNodeKey = walkedNodeKey;
									nodeFound = true;
								}
							}

							if (!nodeFound)
							{
								break;
							}

							Selection.Set(selectedNodeKey);
						}
					}
					break;

				// Home alone moves the column focus to index 0 for the primary node's type, and
				// Control+Home selects the first visible node. Flags must equal a case exactly, so
				// other modifier combinations do nothing.
				case Keys.Home:
					{
						if (IsEditing)
						{
							FinishEditing(false);
						}

						switch (args.Flags)
						{
						case 0:
							// Select first column of primary selection
							{
								TKey primarySelectedNodeKey;
								if (!Selection.GetPrimarySelection(out primarySelectedNodeKey))
								{
									break;
								}

								int nodeType = GetNodeType(primarySelectedNodeKey);
								ColumnSelection.SetSelectedIndex((uint)nodeType, 0);
								break;
							}

						case KeyEventFlags.Control:
							// Select first node
							{
								TKey firstVisibleItemKey = GetFirstVisibleItemKey();
								if (Tables.TableModelHelper.IsNullKey(Model.KeyGenerator, firstVisibleItemKey))
								{
									break;
								}

								Selection.Set(firstVisibleItemKey);
							}
							break;
						}
					}
					break;

				// End alone focuses the last visible column (count - 1), and Control+End selects
				// the last visible node. A node type without a column set does nothing.
				case Keys.End:
					if (IsEditing)
					{
						FinishEditing(false);
					}

					switch (args.Flags)
					{
					case 0:
						// Select last column of primary selection
						{
							TKey primarySelectedNodeKey;
							if (Selection.GetPrimarySelection(out primarySelectedNodeKey))
							{
								int nodeType = GetNodeType(primarySelectedNodeKey);
								int count = ColumnSets.Get(nodeType).EnumerateVisibleColumns().Count();

								if (count > 0)
								{
									ColumnSelection.SetSelectedIndex((uint)nodeType, (uint)(count - 1));
								}
							}
						}
						break;

					case KeyEventFlags.Control:
						// Select last node
						{
							TKey lastVisibleItemKey = GetLastVisibleItemKey();
							if (Tables.TableModelHelper.IsNullKey(Model.KeyGenerator, lastVisibleItemKey))
							{
								break;
							}
							Selection.Set(lastVisibleItemKey);
						}
						break;
					}
					break;

				default:
					// Don't handle undefined keys
					return;
				}
			}
		}

		#endregion

		#region input utils

		/// <summary>
		/// With fixed row heights the wheel delta is rescaled so scrolling moves whole rows:
		/// notches × lines per notch × TotalNodeHeight. Example: delta 120, scroll delta 120, 3
		/// lines and 24-pixel rows give 72 pixels. The Handled flag of the rescaled event is copied
		/// back to the original.
		/// </summary>
		protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
		{
			if (!DrawStyle.FixedNodeHeight.HasValue)
			{
				base.OnMouseWheel(e);
				return;
			}
			var modedE = new System.Windows.Forms.HandledMouseEventArgs(e.Button, e.Clicks, e.X, e.Y, (int)(((double)e.Delta / SystemInformation.MouseWheelScrollDelta * SystemInformation.MouseWheelScrollLines) * DrawStyle.TotalNodeHeight), false);
			
			base.OnMouseWheel(modedE);
			if (e is System.Windows.Forms.HandledMouseEventArgs)
				((System.Windows.Forms.HandledMouseEventArgs)e).Handled = modedE.Handled;
		}

		#endregion

		/// <summary>
		/// Drops every cached node info so the next paint rebuilds them from the model. It does not
		/// repaint by itself.
		/// </summary>
		public void InvalidateNodeInfos()
		{
			visibleNodeInfos.Clear();
		}

		public void InvalidateNodeInfos(IEnumerable<TKey> nodeKeys, bool invalidateNodes = false)
		{
			// The keys are copied once so a lazy sequence is not enumerated twice when
			// invalidateNodes also repaints them.
			TKey[] invalidatedNodeInfos = nodeKeys.ToArray();
			foreach (TKey nodeKey in invalidatedNodeInfos)
			{
				visibleNodeInfos.Remove(nodeKey);
			}

			// Update node infos and repaint nodes
			if (invalidateNodes)
			{
				InvalidateNodes(invalidatedNodeInfos);
			}
		}

		/// <summary>
		/// Returns the cached info if present; otherwise it builds one through CreateNodeInfo and
		/// UpdateNodeInfo for the node's type. Only visible=true stores the result, so lookups for
		/// hit testing, editing or tool tips build throwaway infos without filling the cache.
		/// </summary>
		public TableTreeViewNodeInfo<TKey> GetOrCreateNodeInfo(TKey nodeKey, bool visible)
		{
			TableTreeViewNodeInfo<TKey> nodeInfo;
			if (visibleNodeInfos.TryGetValue(nodeKey, out nodeInfo))
			{
				return nodeInfo;
			}

			int nodeTypeId = GetNodeType(nodeKey);
			nodeInfo = CreateNodeInfo(nodeKey, nodeTypeId);
			if (nodeInfo != null)
			{
				UpdateNodeInfo(nodeKey, nodeTypeId, nodeInfo);

				if (visible)
				{
					visibleNodeInfos[nodeKey] = nodeInfo;
				}
			}

			return nodeInfo;
		}

		/// <summary>
		/// Same as GetOrCreateNodeInfo, but passes contentRequired through so callers can skip the
		/// column set's content callback. A cached entry is returned as it is, regardless of what
		/// content it was built with.
		/// </summary>
		public TableTreeViewNodeInfo<TKey> GetOrCreateNodeInfo2(TKey nodeKey, bool visible, bool contentRequired)
		{
			TableTreeViewNodeInfo<TKey> nodeInfo;
			if (visibleNodeInfos.TryGetValue(nodeKey, out nodeInfo))
			{
				return nodeInfo;
			}

			int nodeTypeId = GetNodeType(nodeKey);
			nodeInfo = CreateNodeInfo(nodeKey, nodeTypeId);
			if (nodeInfo != null)
			{
				UpdateNodeInfo(nodeKey, nodeTypeId, nodeInfo, contentRequired);

				if (visible)
				{
					visibleNodeInfos[nodeKey] = nodeInfo;
				}
			}

			return nodeInfo;
		}

		/// <summary>
		/// Also refreshes the info against its column set when updateCellRenderers is true, even if
		/// it came from the cache; content is always requested here.
		/// </summary>
		public TableTreeViewNodeInfo<TKey> GetOrCreateNodeInfo(TKey nodeKey, bool visible, bool updateCellRenderers)
		{
			TableTreeViewNodeInfo<TKey> nodeInfo = GetOrCreateNodeInfo(nodeKey, visible);

			if (updateCellRenderers && nodeInfo != null)
			{
				TableTreeViewColumnSet<TKey> columnSet = ColumnSets.Get(nodeInfo.NodeTypeId);
				if (columnSet != null)
				{
					nodeInfo.Update(this, columnSet, nodeInfo, Model, nodeKey, true);
				}
			}

			return nodeInfo;
		}

		/// <summary>
		/// Variant of the overload above that also forwards contentRequired to the refresh.
		/// </summary>
		public TableTreeViewNodeInfo<TKey> GetOrCreateNodeInfo2(TKey nodeKey, bool visible, bool updateCellRenderers, bool contentRequired)
		{
			TableTreeViewNodeInfo<TKey> nodeInfo = GetOrCreateNodeInfo2(nodeKey, visible, contentRequired);

			if (updateCellRenderers && nodeInfo != null)
			{
				TableTreeViewColumnSet<TKey> columnSet = ColumnSets.Get(nodeInfo.NodeTypeId);
				if (columnSet != null)
				{
					nodeInfo.Update(this, columnSet, nodeInfo, Model, nodeKey, contentRequired);
				}
			}

			return nodeInfo;
		}

		/// <summary>
		/// Fills a node info from its node type's column set. The set's UpdateNodeInfo callback
		/// runs only when content is required, and then the info updates itself from the columns. A
		/// fixed row height overrides the height that update produced, and a node type without a
		/// column set gets height 0.
		/// </summary>
		protected void UpdateNodeInfo(TKey nodeKey, int nodeTypeId, TableTreeViewNodeInfo<TKey> nodeInfo, bool contentRequired = true)
		{
			TableTreeViewColumnSet<TKey> columnSet;
			if (ColumnSets.TryGetSet(nodeTypeId, out columnSet))
			{
				if (columnSet.UpdateNodeInfo != null & contentRequired)
				{
					columnSet.UpdateNodeInfo(Model, nodeKey, nodeInfo);
				}

				nodeInfo.Update(this, columnSet, nodeInfo, Model, nodeKey, contentRequired);
				nodeInfo.Height = nodeInfo.Height;

				if (DrawStyle.FixedNodeHeight.HasValue)
				{
					nodeInfo.Height = DrawStyle.FixedNodeHeight.Value;
				}
			}
			else
			{
				nodeInfo.Height = 0;
			}
		}

		/// <summary>
		/// Factory hook for subclasses. Returning null makes GetOrCreateNodeInfo return null
		/// without caching anything.
		/// </summary>
		protected virtual TableTreeViewNodeInfo<TKey> CreateNodeInfo(TKey nodeKey, int nodeTypeId)
		{
			return new TableTreeViewNodeInfo<TKey>(nodeKey, nodeTypeId);
		}

		protected void EmitDragDropOnNode(AbstractDragEventArgs args, TKey destinationNodeKey, RelativeTreePosition destinationPosition)
		{
			EventHandler<TableTreeViewDragDropEventArgs<TKey>> handler = DragDropOnNode;
			if (handler != null)
				handler(this, new TableTreeViewDragDropEventArgs<TKey>(args, destinationNodeKey, destinationPosition));
		}

		public ITableTreeViewRenderer<TKey> Renderer { get; protected set; }
		/// <summary>
		/// Returns the visible part of the content in content coordinates. AutoScrollPosition is
		/// zero or negative, so negating it gives the top-left offset. Example: position (-30,-200)
		/// with a 400x300 client area gives (30,200,400,300). It is null when the client area is
		/// empty.
		/// </summary>
		public Rectangle GetScrollableContentRectangle()
		{
			var controlBounds = this.ClientRectangle;

			int minX = -AutoScrollPosition.X;
			int minY = -AutoScrollPosition.Y;

			int maxX = minX + controlBounds.Width;
			int maxY = minY + controlBounds.Height;

			if (maxX > minX && maxY > minY)
			{
				return new Rectangle(minX, minY, (uint)(maxX - minX), (uint)(maxY - minY));
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Replacing the model moves all eight event subscriptions, sets the selection's key
		/// comparer and null key from the new model, calls OnModelChanged and queues a resize. The
		/// selected keys themselves are not cleared here.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[System.ComponentModel.Browsable(false)]
		public ITableTree<TKey> Model
		{
			get { return model; }

			set
			{
				if (value != model)
				{
					if (model != null)
					{
						model.NodesAdded -= ModelOnNodesAdded;
						model.NodesRemoved -= ModelOnNodesRemoved;
						model.NodesModified -= ModelOnNodesModified;
						model.NodesMoved -= ModelOnNodesMoved;
						model.NodesWillBeRemoved -= ModelOnNodesWillBeRemoved;
						model.WillBeDisposed -= ModelOnWillBeDisposed;
						model.EventsSuspended -= ModelOnEventsSuspended;
						model.EventsResumed -= ModelOnEventsResumed;

						if (Selection != null)
						{
							Selection.KeyEqualityComparer = null;
						}
					}

					var oldModel = model;

					model = value;

					if (model != null)
					{
						model.NodesAdded += ModelOnNodesAdded;
						model.NodesRemoved += ModelOnNodesRemoved;
						model.NodesModified += ModelOnNodesModified;
						model.NodesMoved += ModelOnNodesMoved;
						model.NodesWillBeRemoved += ModelOnNodesWillBeRemoved;
						model.WillBeDisposed += ModelOnWillBeDisposed;
						model.EventsSuspended += ModelOnEventsSuspended;
						model.EventsResumed += ModelOnEventsResumed;

						if (Selection != null)
						{
							Selection.KeyEqualityComparer = model.KeyGenerator;
							Selection.NullKey = model.KeyGenerator.NullKey;
						}
					}

					OnModelChanged(oldModel, model);

					QueueResize();
				}
			}
		}

		public virtual void OnModelChanged(ITableTree<TKey> oldModel, ITableTree<TKey> newModel)
		{
		}

		/// <summary>
		/// Modifier flags are ignored by default; an override can use them to require or exclude
		/// modifiers.
		/// </summary>
		protected virtual bool IsStartEditingKey(Keys key, KeyEventFlags flags)
		{
			return startEditingKeys.Contains(key);
		}

		/// <summary>
		/// Result of GetContentInfo describing which part of a row lies under a point. Column and
		/// the cell fields are set only for Cell, where CellX and CellY are offsets from the cell's
		/// top-left corner.
		/// </summary>
		private class ContentInfo
		{
			public TableTreeViewContentElement Element { get; private set; }

			public TKey NodeKey { get; private set; }

			public TableTreeViewColumn<TKey> Column { get; private set; }

			public int CellX { get; set; }

			public int CellY { get; set; }

			public Rectangle CellRectangle { get; set; }

			public ContentInfo(TableTreeViewContentElement element, TKey nodeKey, TableTreeViewColumn<TKey> column)
			{
				Element = element;
				NodeKey = nodeKey;
				Column = column;
			}
		}

		/// <summary>
		/// Expected in PointerInputHandler.GrabContextObject while a cell renderer holds a pointer
		/// grab. OnButtonReleased delivers the release to that renderer for that node.
		/// </summary>
		private class GrabbedCellInfo
		{
			public TKey NodeKey { get; private set; }

			public CellRenderers.ICellRenderer CellRenderer { get; private set; }

			public GrabbedCellInfo(TKey nodeKey, CellRenderers.ICellRenderer cellRenderer)
			{
				NodeKey = nodeKey;
				CellRenderer = cellRenderer;
			}
		}

		/// <summary>
		/// Builds the renderer, column sets, metadata, draw style, selection and column selection
		/// before the input handlers and tool tip, whose events lead into code that reads them.
		/// </summary>
		public TableTreeView()
		{
			// These styles make the control fully owner-drawn and double buffered, so OnPaint also
			// has to fill the empty space below the last row.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
			ResetUserActionForUnselectedItems = true;

			queueResizeInvoker = new UpdateInvoker(this);

			EmptyMessage = "Empty";

			Renderer = new TableTreeViewRenderer<TKey>(this);
			ColumnSets = new TableTreeViewColumnSetCollection<TKey>();
			NodeMetadata = new TableTreeViewMetadata<TKey>();
			DrawStyle = new TableTreeViewStyle();

			// Single selection by default. The default-selection function lets the selection pick
			// the first selectable node when it needs one.
			Selection = new TableTreeViewSelection<TKey>
			{
				Mode = SelectionMode.Single,
				GetDefaultSelectionFunction = GetDefaultSelectionFunction
			};

			ColumnSelection = new TableTreeViewColumnSelection
			{
				Mode = TableTreeViewCellSelectionMode.Single
			};

			ColumnSelection.Modified += ColumnSelectionOnModified;

			DragDropHandler = new DragDropHandler(this);

			InitializeInput();

			UiBroadcast.FinishEditingRequest += UiBroadcastOnFinishEditingRequest;

			toolTip = new TableTreeViewToolTip<TKey>(this, ResetMouseEventArgs);
			toolTip.Popup += ToolTipOnPopup;
		}

		#region Expanding and collapsing

		/// <summary>
		/// When false, IsNodeExpanded reports every node as expanded, so the tree is shown fully
		/// open whatever NodeMetadata holds.
		/// </summary>
		public bool NodesCanBeCollapsed
		{
			get
			{
				return nodesCanBeCollapsed;
			}
			set
			{
				if (nodesCanBeCollapsed != value)
				{
					nodesCanBeCollapsed = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// The null-key root always counts as expanded, so its children are visible even when the
		/// root has no metadata entry.
		/// </summary>
		public virtual bool IsNodeExpanded(TKey nodeKey)
		{
			return !NodesCanBeCollapsed || Tables.TableModelHelper<TKey>.IsNullKey(Model, nodeKey) || NodeMetadata.IsExpanded(nodeKey);
		}

		/// <summary>
		/// A flat ITableCollection model has no hierarchy, so membership alone makes a node
		/// visible. For a tree, the null key is never visible, and any other node is visible when
		/// every ancestor found by climbing TryGetParentKey is expanded; the first collapsed
		/// ancestor returns false.
		/// </summary>
		protected virtual bool IsNodeVisible(TKey nodeKey)
		{
			{
				var collection = Model as ITableCollection<TKey>;
				if (collection != null)
				{
					return collection.ContainsKey(nodeKey);
				}
			}

			if (!Tables.TableModelHelper<TKey>.IsNullKey(Model, nodeKey))
			{
				ITableTree<TKey> model = Model;
				if (model != null)
				{
					TKey parentNodeKey;
					for (; model.TryGetParentKey(nodeKey, out parentNodeKey); nodeKey = parentNodeKey)
					{
						if (!IsNodeExpanded(parentNodeKey))
						{
							return false;
						}
					}
				}

				return true;
			}

			return false;
		}

		protected TableTreeViewMetadata<TKey> NodeMetadata { get; private set; }

		#endregion

		#region Group expanders

		public bool ShowGroupExpanders
		{
			get
			{
				return this.showGroupExpanders;
			}
			set
			{
				if (showGroupExpanders != value)
				{
					showGroupExpanders = value;
					Invalidate();
				}
			}
		}

		#endregion

		public TableTreeViewStyle DrawStyle { get; set; }

		/// <summary>
		/// Nesting counter for SuspendRendering and ResumeRendering; OnPaint draws nothing while it
		/// is above zero.
		/// </summary>
		private uint suspendRenderingDepth;
		/// <summary>
		/// Non-zero while OnPaint is running. OnColumnWidthChanged checks it so it does not force a
		/// synchronous repaint from inside a paint.
		/// </summary>
		public uint renderingDepth;


		protected void SuspendRendering()
		{
			++suspendRenderingDepth;
		}

		/// <summary>
		/// Repaints once the outermost resume brings the counter back to zero.
		/// </summary>
		protected void ResumeRendering()
		{
			if (--suspendRenderingDepth == 0)
				Invalidate();
		}

		/// <summary>
		/// Holds an asynchronous model's read lock for the whole paint so the data cannot change
		/// mid-draw. Exceptions are written to the console instead of escaping the paint message.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (suspendRenderingDepth > 0)
			{
				return;
			}

			try
			{
				++renderingDepth;

				var tableModelAsync = model as ITableModelAsync;
				if (tableModelAsync != null)
				{
					try
					{
						tableModelAsync.LockRead();
						OnExposeEvent(e);
					}
					finally
					{
						tableModelAsync.UnlockRead();
					}
				}
				else
				{
					OnExposeEvent(e);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			finally
			{
				--renderingDepth;
			}
		}

		/// <summary>
		/// Drawn centred when there is no model. Null is stored as empty, and an empty message is
		/// not drawn.
		/// </summary>
		public string NoDataMessage
		{
			get
			{
				return this.noDataMessage;
			}
			set
			{
				this.noDataMessage = value ?? string.Empty;
				Invalidate();
			}
		}

		/// <summary>
		/// Message that shows when the tree view has no elements
		/// </summary>
		public string EmptyMessage
		{
			get
			{
				return this.emptyMessage;
			}
			set
			{
				// Null becomes empty, and OnExposeEvent skips drawing an empty message.
				this.emptyMessage = value ?? string.Empty;
				Invalidate();
			}
		}

		/// <summary>
		/// Fast paint path for fixed row heights. The visible row range comes straight from the
		/// clip rectangle, the first node is found by display index, and later rows follow through
		/// GetNextKey, so only rows inside the clip are visited. Each row draws its background,
		/// indentation, columns, expander, focus and horizontal grid; the area below the rows is
		/// then filled and the drop marker drawn.
		/// </summary>
		protected void DrawWithFixedNodeHeight(IRenderContext renderContext, uint fixedRowHeight)
		{
			TKey selectedNodeKey;
			Selection.GetPrimarySelection(out selectedNodeKey);

			uint ydiff = DrawStyle.HorizontalGridWidth;

			// A zero height falls back to a built-in default, so the row divisions below cannot
			// divide by zero even when the grid width is also 0.
			if (fixedRowHeight == 0)
			{
				fixedRowHeight = 0x17; // 23
			}

			var clipRectangle = renderContext.ClipRectangle;

			var ysum = fixedRowHeight + ydiff;

			// Rows step by height plus grid width. Example: height 20 and grid 1 give a step of
			// 21; a clip from Y=100 of height 50 gives firstRow 100/21 = 4 and lastRow (150+20)/21
			// = 8, rounding up so a partly visible row is still drawn.
			int t = clipRectangle.Y;
			int t2 = (int)(clipRectangle.Y + clipRectangle.Height);
			uint firstRow = (uint)(t/ysum);
			uint lastRow = (uint)((t2 + ysum - 1)/ysum);
 
			TKey nodeKey;
			uint walkerIndex = 0;
			uint walkRow = firstRow;

			int containerWidth = this.ClientRectangle.Width;
			int containerHeight = this.ClientRectangle.Height;

			int contentWidth = Math.Max(containerWidth, AutoScrollMinSize.Width);
			int contentHeight = Math.Max(containerHeight, AutoScrollMinSize.Height);

			var cellRectangle = new MutableRectangle((uint)contentWidth, (uint)contentHeight);
			var visibleRowRectangle = new MutableRectangle((uint)containerWidth, 0u);

			uint totalNodeWidth = cellRectangle.Width;

			if (TableModelHelper<TKey>.GetNodeKeyAtIndex(
				    model, IsNodeExpanded, firstRow, out nodeKey, ref walkerIndex, TableModelHelper<TKey>.GetNullKey(model), IsRootNodeVisible))
			{
				var nodesToUpdate = new List<TableTreeViewNodeInfo<TKey>>((int)(lastRow - firstRow) + 1);

				for (; walkRow <= lastRow; walkRow++)
				{
					int rowY = (int)(walkRow*ysum);
					cellRectangle.Y = rowY;

					// visible=true caches the info, and its Y and Depth are overwritten with this
					// row's position, which later hit tests and GetNodeRectangle read.
					var nodeInfo = GetOrCreateNodeInfo(nodeKey, true);
					nodeInfo.Y = rowY;
					nodeInfo.Depth = TableModelHelper<TKey>.GetNodeDepth(Model, nodeKey, IsRootNodeVisible);
					nodesToUpdate.Add(nodeInfo);

					object value;
					// A node with no value in column 0 is not drawn, but it still uses up its row
					// slot because continue advances walkRow.
					if (!model.TryGetValue(nodeKey, 0u, out value))
					{
						if (TableModelHelper<TKey>.GetNextKey(model, nodeKey, IsNodeExpanded, out nodeKey))
							continue;
						break;
					}

					TableTreeViewColumnSet<TKey> columnSet;
					// The row width is the sum of the node type's absolute column widths at this
					// depth.
					var columnWidths = GetColumnWidthCache(nodeKey, out columnSet).GetAbsoluteColumnWidths((uint)nodeInfo.Depth);

					uint updatedWidth = 0;
					foreach (uint width in columnWidths)
					{
						updatedWidth += width;
					}

					MutableRectangle rowRectangle = new MutableRectangle(cellRectangle.X, cellRectangle.Y, updatedWidth, (uint)nodeInfo.Height);

					visibleRowRectangle.Y = rowY;
					visibleRowRectangle.Height = (uint)nodeInfo.Height;

					bool isPrimarySelected;
					bool isSelected = Selection.IsSelected(nodeKey, out isPrimarySelected);

					// Renderer state flags combine focus, selection, primary selection and the
					// disabled state; renderers use them to choose colours.
					var rendererState = (CellRendererState)0;
					if (this.Focused)
					{
						rendererState |= CellRendererState.Focused;
					}
					if (isSelected)
					{
						rendererState |= CellRendererState.Selected;
						if (isPrimarySelected)
						{
							rendererState |= CellRendererState.Primary;
						}
					}
					if (!Enabled)
					{
						rendererState |= CellRendererState.Insensitive;
					}

					nodeInfo.Update(this, columnSet, columnWidths, nodeInfo, model, nodeKey, true);
					nodeInfo.IsFirstChild = Model.IsFirstNode(nodeKey);
					nodeInfo.IsLastChild = Model.IsLastNode(nodeKey);

					nodeInfo.Height = (int)fixedRowHeight;

					TableTreeViewColumnSet<TKey> otherColumnSet;
					if (ColumnSets.TryGetSet(nodeInfo.NodeTypeId, out otherColumnSet))
					{
						var columnWidthCache = columnWidthCaches.GetOrCreate(
							nodeInfo.NodeTypeId, UpdateColumnCountHandler, UpdateColumnWidthsRequestHandler,
							UpdateAbsoluteSizes);

						NodePartitioningInfo nodePartitioningInfo = new NodePartitioningInfo();
						GetNodePartitioning(totalNodeWidth, (uint)nodeInfo.Depth, columnWidthCache.MaxDepth, nodePartitioningInfo);

						rowRectangle.X = (int)nodePartitioningInfo.ContentPosition;
						rowRectangle.Width = updatedWidth;

						// Paint node
						Color3b backgroundColor;
						Renderer.DrawNodeBackground(renderContext, nodeInfo, visibleRowRectangle, rowRectangle, rendererState, out backgroundColor);
						// When the background renderer reports no colour, the plain background for
						// the state is passed to the cell renderers so text can be drawn against a
						// known colour.
						if (backgroundColor == null)
						{
							backgroundColor = Renderer.GetBackgroundColor(rendererState);
						}

						MutableRectangle childRectangle = new MutableRectangle(0, rowRectangle.Y, 0, fixedRowHeight);

						// Draw depth padding
						if (nodePartitioningInfo.DepthPaddingWidth > 0)
						{
							childRectangle.X = (int)nodePartitioningInfo.DepthPaddingPosition;
							childRectangle.Width = nodePartitioningInfo.DepthPaddingWidth;

							if (childRectangle.IntersectsWith(clipRectangle))
							{
								Renderer.DrawNodeIndentation(renderContext, nodeInfo, value, nodeKey, visibleRowRectangle,
								                             childRectangle, clipRectangle, rendererState);
							}
						}

						// Draw columns
						if (nodePartitioningInfo.ContentWidth > 0)
						{
							childRectangle.X = (int)nodePartitioningInfo.ContentPosition;
							childRectangle.Width = nodePartitioningInfo.ContentWidth;

							if (childRectangle.IntersectsWith(clipRectangle))
							{
								DrawRowForeground(value, nodeKey, renderContext, nodeInfo, rowRectangle, childRectangle,
								                              clipRectangle, rendererState, backgroundColor);
							}
						}

						// Draw expander
						if (nodePartitioningInfo.ExpanderWidth > 0 && TableModelHelper<TKey>.GetChildCount(Model, nodeKey) > 0)
						{
							childRectangle.X = (int)nodePartitioningInfo.ExpanderPosition;
							childRectangle.Width = nodePartitioningInfo.ExpanderWidth;

							if (childRectangle.IntersectsWith(clipRectangle))
							{
								Renderer.DrawExpander(renderContext, childRectangle, DrawStyle.GroupExpanderSize, IsNodeExpanded(nodeKey));
							}
						}

						childRectangle.X = (int)nodePartitioningInfo.ContentPosition;
						childRectangle.Width = nodePartitioningInfo.ContentWidth;
						// The focus frame goes around the selected column on the primary row.
						// index walks all columns through the width array, while visibleIndex
						// counts only visible columns, because the column selection stores a
						// visible-column index.
						if (ColumnSelection.Mode != TableTreeViewCellSelectionMode.None && isPrimarySelected)
						{
							Renderer.DrawNodeFocus(renderContext, rowRectangle, rendererState);

							// Draw cell focus
							var x = childRectangle.X;
							if (otherColumnSet.ColumnCount > SelectedColumnIndex)
							{
								var columnWidths2 = columnWidthCache.GetAbsoluteColumnWidths((uint)nodeInfo.Depth);
								uint index = 0;
								uint visibleIndex = 0;
								foreach (var column in otherColumnSet.EnumerateColumns())
								{
									if (column.Visible)
									{
										int nodeWidth = (int)columnWidths2[index];
										if (visibleIndex == (uint)SelectedColumnIndex)
										{
											Rectangle cellRectangle2 = new Rectangle(x, rowRectangle.Y, (uint)nodeWidth, (uint)nodeInfo.Height);
											Renderer.DrawCellFocus(renderContext, nodeInfo, value, nodeKey, rowRectangle, cellRectangle2, clipRectangle, rendererState);
											break;
										}
										else
										{
											x += nodeWidth;
											++visibleIndex;
										}
									}

									++index;
								}
							}
						}

						// Draw horizontal grid
						if (ydiff > 0)
						{
							Rectangle gridRectangle = new Rectangle(0, rowRectangle.Y, (uint)(rowRectangle.X + rowRectangle.Width), rowRectangle.Height);
							Renderer.DrawHorizontalGrid(renderContext, nodeInfo, value, nodePartitioningInfo, gridRectangle, rendererState);
							cellRectangle.Y += (int)ydiff;
						}
					}

					if (!TableModelHelper<TKey>.GetNextKey(model, nodeKey, IsNodeExpanded, out nodeKey))
					{
						break;
					}
				}
			}

			// The empty-area fill starts at row walkRow + 1. Example: after a break on row 8 with
			// height 20 and grid 1, the fill starts at 9 × 21 = 189.
			uint atRow = walkRow + 1;
			cellRectangle.Y = (int)(atRow*fixedRowHeight + atRow*ydiff);

			var contentRectangle = GetScrollableContentRectangle();
			Rectangle remainingScrollable = null;

			uint destWidth2 = contentRectangle.Width - 1;
			// The fill reaches down to the bottom of the clip rectangle, minus one pixel.
			int destHeight = t2 - cellRectangle.Y - 1;
			if (destWidth2 > 0 && destHeight > 0)
			{
				remainingScrollable = new Rectangle(0, cellRectangle.Y, contentRectangle.Width - 1, (uint)destHeight);
			}

			if (remainingScrollable != null && remainingScrollable.GetIntersection(clipRectangle) != null)
			{
				var rendererState = (CellRendererState)0;
				if (!Enabled)
				{
					rendererState |= CellRendererState.Insensitive;
				}

				renderContext.SetColor(Renderer.GetBackgroundColor(rendererState));
				renderContext.FillRectangle(remainingScrollable);
			}

			// A null-key destination means a drop into empty space and is marked over the filled
			// area; otherwise the marker is drawn over the destination row with its relative
			// position.
			if (dropDestinationValid)
			{
				if (Tables.TableModelHelper.IsNullKey(Model.KeyGenerator, dropDestinationNodeKey))
				{
					if (remainingScrollable != null)
					{
						Renderer.DrawDropDestination(renderContext, remainingScrollable, default(RelativeTreePosition));
					}
				}
				else
				{
					Rectangle dropDestinationRectangle = GetNodeRectangle(dropDestinationNodeKey);
					Renderer.DrawDropDestination(renderContext, dropDestinationRectangle, dropDestinationPosition);
				}
			}
		}

		/// <summary>
		/// Raised from OnExposeEvent when a paint sees a different scroll position than the last
		/// one, so it fires on the repaint after scrolling rather than on the scroll itself.
		/// </summary>
		public event Action Scrolled;

		private void EmitScrolled()
		{
			var handler = Scrolled;
			if (handler != null)
			{
				handler();
			}
		}

		/// <summary>
		/// Paints in content coordinates: the graphics is translated by the scroll position and the
		/// clip is shifted the opposite way, so node rectangles can be used unscrolled. It draws
		/// nothing while the model reports an update in progress and draws placeholder text when
		/// there is no model or the model is empty. Fixed row heights go to DrawWithFixedNodeHeight
		/// under the read lock; otherwise the visible nodes are walked with a visitor.
		/// </summary>
		protected void OnExposeEvent(PaintEventArgs paintEventArgs)
		{
			var nativeClipRectangle = paintEventArgs.ClipRectangle;

			var autoScrollPosition = this.AutoScrollPosition;
			int posX = autoScrollPosition.X;
			int posY = autoScrollPosition.Y;
			if (visibleAutoScrollPositionX != posX || visibleAutoScrollPositionY != posY)
			{
				visibleAutoScrollPositionX = posX;
				visibleAutoScrollPositionY = posY;
				EmitScrolled();
			}

			// Translate to our current scroll position
			Rectangle clipRectangle = new Rectangle(nativeClipRectangle.X - posX, nativeClipRectangle.Y - posY, (uint)nativeClipRectangle.Width, (uint)nativeClipRectangle.Height);
			paintEventArgs.Graphics.TranslateTransform(posX, posY);

			var tableModel = model;
			if (tableModel != null)
			{
				var updateInfo = tableModel.UpdateInfo;
				// Updating is read under the update info's lock. While the model is updating, the
				// paint returns without drawing anything.
				lock (updateInfo)
				{
					if (tableModel.UpdateInfo.Updating)
						return;
				}
			}

			var renderContext = new RenderContext(paintEventArgs.Graphics, clipRectangle, false);
			try
			{
				int contentWidth = Math.Max(AutoScrollMinSize.Width, this.Bounds.Width);
				int contentHeight = Math.Max(AutoScrollMinSize.Height, this.Bounds.Height);

				var cellRectangle = new MutableRectangle((uint)contentWidth, (uint)contentHeight);

				ITableTree<TKey> localModel = Model;
				if (localModel == null)
				{
					renderContext.SetColor(Renderer.GetBackgroundColor(CellRendererState.Insensitive));
					renderContext.FillRectangle(clipRectangle);
					if (!string.IsNullOrEmpty(NoDataMessage))
					{
						renderContext.EllipsizeMode = EllipsizeMode.None;

						renderContext.SetColor(Color3b.Black);
						using (var dialogueBoxFont = new ZALRIVO.Common.Ui.WindowsForms.Font(Font, false, false))
						{
							renderContext.SetFont(dialogueBoxFont);
							renderContext.DrawText(NoDataMessage ?? string.Empty, cellRectangle, TextPosition.Center);
						}
					}
					return;
				}

				if (localModel.Count == 0)
				{
					Renderer.DrawTableBackground(renderContext, cellRectangle, GetGlobalRendererState());
					if (!string.IsNullOrEmpty(EmptyMessage))
					{
						renderContext.EllipsizeMode = EllipsizeMode.None;
						renderContext.SetColor(Color3b.Black);
						using (var dialogueBoxFont = new ZALRIVO.Common.Ui.WindowsForms.Font(Font, false, false))
						{
							renderContext.SetFont(dialogueBoxFont);
							renderContext.DrawText(EmptyMessage ?? string.Empty, cellRectangle, TextPosition.Center);
						}
					}
					return;
				}

				var nodeArea = new MutableRectangle((uint)contentWidth, (uint)contentHeight);
				var visibleRowRectangle = new MutableRectangle((uint)contentWidth, (uint)contentHeight);

				var globalRendererState = GetGlobalRendererState();

				Renderer.DrawTableBackground(renderContext, nodeArea, globalRendererState);

				uint totalNodeWidth = nodeArea.Width;
				int lastRowY = -1;
				int lastRowHeight = -1;
				uint depth = 0;

				TKey primarySelectedKey;
				Selection.GetPrimarySelection(out primarySelectedKey);

				uint gridHeight;

				var fixedRowHeight = DrawStyle.FixedNodeHeight;
				// The read lock is released by the finally after the fixed-height path returns.
				if (fixedRowHeight.HasValue)
				{
					try
					{
						model.LockRead();
						DrawWithFixedNodeHeight(renderContext, (uint)fixedRowHeight.Value);
						return;
					}
					finally
					{
						model.UnlockRead();
					}
				}
				else
				{
					gridHeight = DrawStyle.HorizontalGridWidth;
				}

				// Variable-height path: the visitor supplies each visible node's Y and height in
				// display order. Nodes outside the clip are skipped, and returning true keeps the
				// traversal going to the last node.
				TreeListViewNodeVisitor<TKey> traversal = new TreeListViewNodeVisitor<TKey>(this, lastRowY, lastRowHeight, depth, depth, (visitor, visitedModel, visitedNodeKey) =>
				{
					TableTreeViewNodeInfo<TKey> nodeInfo = visitor.Node;
					nodeArea.Y = nodeInfo.Y;
					nodeArea.Height = (uint)nodeInfo.Height;

					visibleRowRectangle.Y = nodeArea.Y;
					visibleRowRectangle.Height = nodeArea.Height;
 
					if (nodeArea.IntersectsWith(clipRectangle))
					{
						CellRendererState rendererState = globalRendererState;

						bool isNodePrimarySelected = false;
						object value = visitedModel.GetValue(visitedNodeKey, 0);

						if (Selection.IsSelected(visitedNodeKey))
						{
							rendererState |= CellRendererState.Selected;
							isNodePrimarySelected = Model.KeyGenerator.Equals(primarySelectedKey, visitedNodeKey);
							if (isNodePrimarySelected)
							{
								rendererState |= CellRendererState.Primary;
							}
						}

						Color3b backgroundColor;
						Renderer.DrawNodeBackground(renderContext, nodeInfo, visibleRowRectangle, nodeArea, rendererState, out backgroundColor);

						cellRectangle.Y = nodeInfo.Y;
						cellRectangle.Height = (uint)nodeInfo.Height;

						// Draw atomic cell renderers
						int nodeTypeId = GetNodeType(visitedNodeKey);
						TableTreeViewColumnSet<TKey> columnSet;
						if (ColumnSets.TryGetSet(nodeTypeId, out columnSet))
						{
							var columnWidthCache = columnWidthCaches.GetOrCreate(
								nodeTypeId, UpdateColumnCountHandler, UpdateColumnWidthsRequestHandler,
								UpdateAbsoluteSizes);

							NodePartitioningInfo nodePartitioningInfo = new NodePartitioningInfo();
							GetNodePartitioning(totalNodeWidth, (uint)nodeInfo.Depth, columnWidthCache.MaxDepth, nodePartitioningInfo);

							// Draw indentation
							if (nodePartitioningInfo.DepthPaddingWidth > 0)
							{
								cellRectangle.X = (int)nodePartitioningInfo.DepthPaddingPosition;
								cellRectangle.Width = nodePartitioningInfo.DepthPaddingWidth;
								if (cellRectangle.IntersectsWith(clipRectangle))
								{
									MutableRectangle cellRectangleCopy = cellRectangle;
									Renderer.DrawNodeIndentation(renderContext, nodeInfo, value, visitedNodeKey, nodeArea, cellRectangleCopy, clipRectangle, rendererState);
								}
							}

							// Draw columns
							if (nodePartitioningInfo.ContentWidth > 0)
							{
								cellRectangle.X = (int)nodePartitioningInfo.ContentPosition;
								cellRectangle.Width = nodePartitioningInfo.ContentWidth;
								if (cellRectangle.IntersectsWith(clipRectangle))
								{
									MutableRectangle cellRectangleCopy = cellRectangle;
									DrawRowForeground(value, visitedNodeKey, renderContext, nodeInfo, nodeArea,
									                  cellRectangleCopy, clipRectangle, rendererState, backgroundColor);
								}
							}

							// Draw expander
							if (nodePartitioningInfo.ExpanderWidth > 0 && TableModelHelper<TKey>.GetChildCount(Model, visitedNodeKey) > 0)
							{
								cellRectangle.X = (int)nodePartitioningInfo.ExpanderPosition;
								cellRectangle.Width = nodePartitioningInfo.ExpanderWidth;
								if (cellRectangle.IntersectsWith(clipRectangle))
								{
									UiHelpers.DrawExpander(renderContext, cellRectangle, nodePartitioningInfo.ExpanderWidth, nodePartitioningInfo.ExpanderWidth, IsNodeExpanded(visitedNodeKey));
								}
							}


							// Draw primary node focus
							cellRectangle.X = (int)nodePartitioningInfo.ContentPosition;
							cellRectangle.Width = nodePartitioningInfo.ContentWidth;
							// The focus frame surrounds column SelectedColumnIndex of the primary
							// row, placed after the summed widths of the columns before it.
							if (ColumnSelection.Mode != TableTreeViewCellSelectionMode.None && isNodePrimarySelected)
							{
								int x = cellRectangle.X;
								int columnCount = columnSet.ColumnCount;
								if (columnCount > SelectedColumnIndex)
								{
									var columnWidths = columnWidthCache.GetAbsoluteColumnWidths((uint)nodeInfo.Depth);
									for (int i = 0; i < columnCount; i ++)
									{
										int nodeWidth = (int)columnWidths[i];

										// Draw cell focus
										if (i == SelectedColumnIndex)
										{
											Rectangle cellRectangle2 = new Rectangle(x, nodeInfo.Y, (uint)nodeWidth, (uint)nodeInfo.Height);
											Renderer.DrawCellFocus(renderContext, nodeInfo, value, visitedNodeKey, nodeArea, cellRectangle2, clipRectangle, rendererState);
											break;
										}

										x += nodeWidth;
									}
								}
							}

							// Draw grid
							if (gridHeight > 0 && !nodeInfo.IsLastChild)
							{
								Rectangle gridRectangle = new Rectangle(nodeArea.X + (int)nodePartitioningInfo.ContentPosition, nodeArea.Y, nodeArea.Width, nodeArea.Height);
								Renderer.DrawVerticalGrid(renderContext, nodeInfo, value, gridRectangle, rendererState);
							}
						}
					}

					return true;
				});
				TraverseModel(traversal);

				// Fill empty area declared to atomic renderer for table background
				int lastNodeBottom = traversal.Node.Y + traversal.Node.Height;
				Rectangle visibleRectangle = new Rectangle(0, lastNodeBottom, (uint)this.Bounds.Width, (uint)(this.Bounds.Height - lastNodeBottom));
				visibleRectangle = visibleRectangle.GetIntersection(clipRectangle);
				if (visibleRectangle != null)
				{
					CellRendererState rendererState = 0;
					if (!Enabled)
					{
						rendererState |= CellRendererState.Insensitive;
					}
					renderContext.SetColor(Renderer.GetBackgroundColor(rendererState));
					renderContext.FillRectangle(visibleRectangle);
				}
			}
			finally
			{
				if (renderContext != null)
					renderContext.Dispose();
			}
		}

		/// <summary>
		/// Flags shared by every row in a paint, to which per-row selection flags are added.
		/// </summary>
		protected virtual CellRendererState GetGlobalRendererState()
		{
			CellRendererState globalRendererState = 0;

			if (this.Focused)
			{
				globalRendererState |= CellRendererState.Focused;
			}
			if (!Enabled)
			{
				globalRendererState |= CellRendererState.Insensitive;
			}

			return globalRendererState;
		}

		/// <summary>
		/// Draws one row's cells left to right. Widths come from the node type's cache for the
		/// node's depth and are indexed over all columns, so hidden columns are skipped without
		/// using any x. Each visible cell is clipped to the remaining row width and gets its
		/// background. Each visible renderer then draws into a slice as wide as its positive width
		/// request, or as wide as the cell width still left.
		/// </summary>
		protected virtual void DrawRowForeground(object value, TKey nodeKey, IRenderContext context, TableTreeViewNodeInfo<TKey> nodeInfo,
		                                         IRectangle rowRectangle, IRectangle cellRectangle,
		                                         IRectangle clipRectangle, CellRendererState rendererState,
		                                         Color3b backgroundColor)
		{
			if (Model == null)
			{
				return;
			}

			uint width = cellRectangle.Width;
			var rectangle = new MutableRectangle(cellRectangle.X, cellRectangle.Y, 0, cellRectangle.Height);
			var nodeTypeId = GetNodeType(nodeKey);
			TableTreeViewColumnSet<TKey> columnSet;
			if (!ColumnSets.TryGetSet(nodeTypeId, out columnSet))
			{
				return;
			}

			var columnWidths = columnWidthCaches.GetOrCreate(nodeTypeId, UpdateColumnCountHandler, UpdateColumnWidthsRequestHandler, UpdateAbsoluteSizes).GetAbsoluteColumnWidths((uint)nodeInfo.Depth);

			uint gridWidth = DrawStyle.VerticalGridWidth;

			{
				uint index = 0;
				foreach (TableTreeViewColumn<TKey> column in EnumerateAllColumns(nodeKey))
				{
					if (!column.Visible)
					{
						++index;
						continue;
					}

					var availableWidth = (int)columnWidths[index];

					// Limit painting to visible area
					if (availableWidth > width)
					{
						availableWidth = (int)width;
					}

					rectangle.Width = (uint)availableWidth;

					var cellRendererMode = CellRendererMode.Inert;

					// A cell with at least one editable renderer gets the editable background
					// mode.
					foreach (CellRenderers.ICellRenderer cellRenderer in column.EnumerateCellRenderers())
					{
						if (cellRenderer.Mode == CellRendererMode.Editable)
						{
							cellRendererMode = CellRendererMode.Editable;
							break;

						}
					}

					var cellRendererState = rendererState;

					// Add cell-focus
					if (ColumnSelection.Mode != TableTreeViewCellSelectionMode.None && index == SelectedColumnIndex)
					{
						cellRendererState |= CellRendererState.CellFocused;
					}

					// Render background
					Color3b otherBackgroundColor;
					Renderer.DrawCellBackground(context, nodeInfo, column, rectangle, cellRendererState, cellRendererMode, out otherBackgroundColor);
					// A cell-specific background colour is kept for this cell's renderers and for
					// later cells that report none.
					backgroundColor = otherBackgroundColor ?? backgroundColor;

					// Render content

					int subAvailableWidth = availableWidth;
					int subRelativeX = 0;
					foreach (var cellRenderer in column.EnumerateCellRenderers())
					{
						column.UpdateCellRenderer(cellRenderer, nodeInfo, Model, nodeKey);

						if (!cellRenderer.Visible)
						{
							continue;
						}

						uint subAvailableWidth2;
						int requestWidth;
						if (!column.GetCellRendererWidthRequest(cellRenderer, out requestWidth))
						{
							requestWidth = -1;
						}

						// Example: a 100-wide cell with renderers requesting 16 and nothing draws
						// the first at offset 0 with width 16 and the second at offset 16 with the
						// remaining 84.
						if (requestWidth > 0)
						{
							subAvailableWidth2 = (uint)requestWidth;
						}
						else
						{
							subAvailableWidth2 = (uint)subAvailableWidth;
						}

						Rectangle childRectangle = new Rectangle(rectangle.X + subRelativeX, rectangle.Y, subAvailableWidth2, rectangle.Height);
						Rectangle childClipRectangle = childRectangle.GetIntersection(clipRectangle) ?? Rectangle.Empty;

						// A renderer whose slice lies outside the clip is not drawn, but its width
						// still advances the slice position.
						if (childClipRectangle.Width > 0)
						{
							cellRenderer.Width = (int)subAvailableWidth2;

							try
							{
								// Clipping to the whole cell keeps a renderer out of neighbouring
								// cells, and the finally pops the clip even when Render throws.
								context.PushClipRectangle(rectangle.ToImmutable());
								cellRenderer.Render(context, this, rectangle, childRectangle, childClipRectangle, cellRendererState, backgroundColor);
							}
							finally
							{
								context.PopClipRectangle();
							}
						}

						if (subAvailableWidth2 > 0)
						{
							subRelativeX += (int)subAvailableWidth2;
							subAvailableWidth -= (int)subAvailableWidth2;
						}
					}

					// The vertical grid line is drawn for every visible column except the one at
					// index 0.
					if (gridWidth > 0 && index > 0)
					{
						Renderer.DrawVerticalGrid(context, nodeInfo, value, rectangle, cellRendererState);
					}

					// Update bounds
					rectangle.X += (int)rectangle.Width;
					width -= rectangle.Width;
					++index;
				}
			}
		}

		/// <summary>
		/// Returns highlight text only when the row is both selected and the control focused;
		/// otherwise it returns normal control text.
		/// </summary>
		protected virtual NativeColor GetForegroundColor(CellRendererState rendererState)
		{
			bool selected = rendererState.HasFlag(CellRenderers.CellRendererState.Selected);
			bool focused = rendererState.HasFlag(CellRenderers.CellRendererState.Focused);

			if (selected && focused)
			{
				return SystemColors.HighlightText;
			}
			else
			{
				return SystemColors.ControlText;
			}
		}

		/// <summary>
		/// A group node is one with children. CollectGroupNodeKeysVisitor uses this test to gather
		/// nodes for ExpandAll and CollapseAll.
		/// </summary>
		protected virtual bool IsGroupNode(TKey nodeKey)
		{
			var model = Model;
			return model != null && model.GetChildCount(nodeKey) != 0;
		}

		#region size query

		private Size? sizeRequest;
		/// <summary>
		/// Returns the memoized content size or computes it with a model traversal; on success it
		/// also sets AutoScrollMinSize and repaints. If the computation throws, the current
		/// AutoScrollMinSize is memoized and another resize is queued to retry. The lock makes
		/// concurrent callers wait, and they then get the memoized value.
		/// </summary>
		public System.Drawing.Size GetSizeRequest()
		{
			lock (sizeRequestLock)
			{
				if (sizeRequest != null)
					return new System.Drawing.Size((int)sizeRequest.Value.Width, (int)sizeRequest.Value.Height);

				var reqSize = new System.Drawing.Size(this.Width, this.Height);

				try
				{
					GetRequestedContentSize(ref reqSize);
					sizeRequest = new Size((uint)reqSize.Width, (uint)reqSize.Height);

					AutoScrollMinSize = reqSize;
					Invalidate();

					return reqSize;
				}
				catch (Exception)
				{
					System.Drawing.Size oldSize = AutoScrollMinSize;
					sizeRequest = new Size((uint)oldSize.Width, (uint)oldSize.Height);
					QueueResize();
					return oldSize;
				}
			}
		}

		#endregion

		#region mouse utils

        /// <summary>
        /// Hit-tests a point in content coordinates. It finds the row, then classifies x as the
        /// expander (only on nodes with children), as indentation before ContentPosition, as a cell
        /// by summing absolute widths, or as the empty area past the last column. Example:
        /// ContentPosition 32 and widths 100 and 80 make x=20 indentation, x=150 column 1 with
        /// CellX 18, and x=300 Node.
        /// </summary>
        private bool GetContentInfo(int x, int y, out ContentInfo contentInfo)
		{
			TKey nodeKey;
			uint rowY;
			uint rowHeight;
			uint nodeDepth;
			if (GetNodeAtPosition(x, y, out nodeKey, out rowY, out rowHeight, out nodeDepth))
			{
				TableTreeViewColumnSet<TKey> columnSet;
				var columnWidthCache = GetColumnWidthCache(nodeKey, out columnSet);

				int containerWidth = Bounds.Width;

				NodePartitioningInfo nodePartitioningInfo = new NodePartitioningInfo();
				GetNodePartitioning((uint)containerWidth, nodeDepth, columnWidthCache.MaxDepth, nodePartitioningInfo);

				// Check if click is on node expander
				if (TableModelHelper<TKey>.GetChildCount(Model, nodeKey) > 0 && nodePartitioningInfo.ExpanderWidth > 0 && x >= nodePartitioningInfo.ExpanderPosition && x <= (nodePartitioningInfo.ExpanderPosition + nodePartitioningInfo.ExpanderWidth))
				{
					contentInfo = new ContentInfo(TableTreeViewContentElement.Expander, nodeKey, null);
					return true;
				}

				// Scan column widths
				var columnWidths = columnWidthCache.GetAbsoluteColumnWidths(nodeDepth);

				uint columnIndex = 0;
				uint x0 = nodePartitioningInfo.ContentPosition;

				// Click is on depth padding area
				if (x < x0)
				{
					contentInfo = new ContentInfo(TableTreeViewContentElement.Indentation, nodeKey, null);
					return true;
				}

				// Click is on column widths
				foreach (uint columnWidth in columnWidths)
				{
					uint x1 = x0 + columnWidth;
					if (x < x1)
					{
						TableTreeViewColumn<TKey> column = columnSet.GetColumn(columnIndex);

						contentInfo = new ContentInfo(TableTreeViewContentElement.Cell, nodeKey, column) { CellX = (int)(x - x0), CellY = (int)(y - rowY), CellRectangle = new Rectangle((int)x0, (int)rowY, columnWidth, rowHeight) };
						return true;
					}

					x0 = x1;
					++columnIndex;
				}

				// Click is on empty area
				contentInfo = new ContentInfo(TableTreeViewContentElement.Node, nodeKey, null);
				return true;
			}

			contentInfo = null;
			return false;
		}

		/// <summary>
		/// Any node present in the model is selectable; unlike CanUserSelectNode, this does not
		/// require the node to be visible.
		/// </summary>
		protected virtual bool IsNodeSelectable(TKey nodeKey)
		{
			var model = Model;
			if (model != null && model.ContainsKey(nodeKey))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// When true, which is the constructor default, a press that changes the selection
		/// suppresses the following click, so selecting a row does not also edit or activate it.
		/// </summary>
		public bool ResetUserActionForUnselectedItems { get; set; }

		#endregion

		#region keyboard utilities

		/// <summary>
		/// Gives the node type's column selection its last visible column. Returns false when the
		/// type has no column set or no visible column.
		/// </summary>
		public static bool SelectLastVisibleColumn(TableTreeView<TKey> tableTreeView, uint nodeTypeId)
		{
			TableTreeViewColumnSet<TKey> columnSet = tableTreeView.ColumnSets.Get((int)nodeTypeId);
			if (columnSet != null)
			{
				var lastVisibleColumn = columnSet.EnumerateVisibleColumnsReverse().FirstOrDefault();
				if (lastVisibleColumn != null)
				{
					int columnIndex = columnSet.GetVisibleColumnIndex(lastVisibleColumn.Id);
					if (columnIndex >= 0)
					{
						tableTreeView.ColumnSelection.SetSelectedIndex(nodeTypeId, (uint)columnIndex);
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Selects the parent only if CanUserSelectNode accepts it, which for tree models rejects
		/// the null-key root.
		/// </summary>
		public static bool SelectParentNode(TableTreeView<TKey> tableTreeView, TKey nodeKey)
		{
			if (tableTreeView != null)
			{
				var model = tableTreeView.Model;

				if (model != null)
				{
					TKey parentNodeKey;
					if (model.TryGetParentKey(nodeKey, out parentNodeKey) && tableTreeView.CanUserSelectNode(parentNodeKey))
					{
						tableTreeView.Selection.Set(parentNodeKey);
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Collapsing comes first: only when no node in tableTreeView.Selection could be collapsed
		/// does the selection move to the primary node's parent. The selectedNodeKey argument is
		/// not read.
		/// </summary>
		public static bool CollapseNodesOrSelectParentNode(TableTreeView<TKey> tableTreeView, IEnumerable<TKey> selectedNodeKey, TKey primarySelectedNodeKey)
		{
			if (tableTreeView != null && tableTreeView.Model != null)
			{
				// Collapse nodes or select parent node
				if (tableTreeView.Collapse(tableTreeView.Selection))
				{
					return true;
				}

				// Select parent node
				return SelectParentNode(tableTreeView, primarySelectedNodeKey);
			}

			return false;
		}

		#endregion

		/// <summary>
		/// Moves the selection up to the nearest earlier node the user can select, skipping hidden
		/// or rejected nodes. With no selection the target is the last visible node, and with no
		/// selectable predecessor the primary node is kept. Shift extends from the selection start,
		/// and a target the user cannot select clears the selection.
		/// </summary>
		public static void SelectPreviousNode(TableTreeView<TKey> tableTreeView)
		{
			var model = tableTreeView.Model;

			if (model != null)
			{
				TKey lastVisibleItemKey = tableTreeView.GetLastVisibleItemKey();

				if (tableTreeView.Selection.Count > 0)
				{
					TKey primarySelectedNodeKey;
					tableTreeView.Selection.GetPrimarySelection(out primarySelectedNodeKey);

					var canSelectNode = false;
					TKey nextKey;
					TKey candidateKey = primarySelectedNodeKey;

					while (model.TryGetPreviousKey(candidateKey, out nextKey))
					{
						if (tableTreeView.CanUserSelectNode(nextKey))
						{
							canSelectNode = true;
							break;
						}

						candidateKey = nextKey;
					}

					if (canSelectNode)
					{
						lastVisibleItemKey = nextKey;
					}
					else
					{
						lastVisibleItemKey = primarySelectedNodeKey;
					}
				}

				if (tableTreeView.IsEditing)
				{
					tableTreeView.FinishEditing(false);
				}

				if (tableTreeView.CanUserSelectNode(lastVisibleItemKey))
				{
					TKey selectionStart;
					// Block selection
					if ((ModifierKeys & Keys.Shift) != 0 && tableTreeView.Selection.GetSelectionStart(out selectionStart))
					{
						tableTreeView.Selection.Set(tableTreeView.EnumerateVisibleNodeKeysBetween(selectionStart, lastVisibleItemKey));
					}
					else
					{
						// Best-effort or direct selection
						tableTreeView.Selection.Set(lastVisibleItemKey);
					}
				}
				else
				{
					tableTreeView.Selection.Clear();
				}
			}
		}

		/// <summary>
		/// Mirror of SelectPreviousNode that walks forward. With no selection it starts from the
		/// first visible node.
		/// </summary>
		public static void SelectNextNode(TableTreeView<TKey> tableTreeView)
		{
			var model = tableTreeView.Model;
			if (model != null)
			{
				TKey firstVisibleItemKey = tableTreeView.GetFirstVisibleItemKey();

				if (tableTreeView.Selection.Count > 0)
				{
					TKey primarySelectedNodeKey;
					tableTreeView.Selection.GetPrimarySelection(out primarySelectedNodeKey);

					var canSelectNode = false;
					TKey nextKey;
					TKey candidateKey = primarySelectedNodeKey;

					while (model.TryGetNextKey(candidateKey, out nextKey))
					{
						if (tableTreeView.CanUserSelectNode(nextKey))
						{
							canSelectNode = true;
							break;
						}

						candidateKey = nextKey;
					}

					if (canSelectNode)
					{
						firstVisibleItemKey = nextKey;
					}
					else
					{
						firstVisibleItemKey = primarySelectedNodeKey;
					}
				}

				if (tableTreeView.IsEditing)
				{
					tableTreeView.FinishEditing(false);
				}

				if (tableTreeView.CanUserSelectNode(firstVisibleItemKey))
				{
					TKey selectionStart;
					// Block selection
					if ((ModifierKeys & Keys.Shift) != 0 && tableTreeView.Selection.GetSelectionStart(out selectionStart))
					{
						tableTreeView.Selection.Set(tableTreeView.EnumerateVisibleNodeKeysBetween(selectionStart, firstVisibleItemKey));
					}
					else
					{
						// Best-effort or direct selection
						tableTreeView.Selection.Set(firstVisibleItemKey);
					}
				}
				else
				{
					tableTreeView.Selection.Clear();
				}
			}
		}

		#region editing

		/// <summary>
		/// Yields the nodes from startKey to endKey inclusive in display order through expanded
		/// nodes, walking backwards when endKey's path sorts before startKey's. A missing start
		/// yields just the end. A missing end yields the first top-level node, or nothing if there
		/// is none. Equal paths yield only the start.
		/// </summary>
		protected IEnumerable<TKey> EnumerateVisibleNodeKeysBetween(TKey startKey, TKey endKey)
		{
			ITableTree<TKey> model = Model;
			if (model != null)
			{
				if (!model.ContainsKey(startKey) && model.ContainsKey(endKey))
				{
					// Single select invalid content
					yield return endKey;
					yield break;
				}

				if (!model.ContainsKey(endKey))
				{
					if (TableModelHelper<TKey>.GetChildCount(model, model.NullKey) > 0)
					{
					    TKey firstKey;
					    if (model.GetNodeKeyAtIndex(0, out firstKey))
						{
							yield return firstKey;
							yield break;
						}
					}

					// Nothing selectable in this collection
					yield break;
				}

				yield return startKey;

				ICollectionPath startPath = TableModelHelper<TKey>.GetNodePath(model, startKey);
				ICollectionPath endPath = TableModelHelper<TKey>.GetNodePath(model, endKey);

				var comparer = new TableTreePathComparer();
				int direction = comparer.Compare(endPath, startPath);

				if (direction < 0)
				{
					TKey nodeKey = startKey;
					while (TableModelHelper<TKey>.GetPreviousKey(model, nodeKey, IsNodeExpanded, out nodeKey))
					{
						yield return nodeKey;

						if (model.KeyGenerator.Equals(nodeKey, endKey))
						{
							yield break;
						}
					}
				}
				else if (direction > 0)
				{
					TKey nodeKey = startKey;
					while (TableModelHelper<TKey>.GetNextKey(model, nodeKey, IsNodeExpanded, out nodeKey))
					{
						yield return nodeKey;

						if (model.KeyGenerator.Equals(nodeKey, endKey))
						{
							yield break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Opens an editor for the first editable renderer of the column, after the action
		/// controller, if any, agrees. The cell is divided into renderer slices as elsewhere, and
		/// the editor is placed in the editable renderer's slice. Returns true once an editable
		/// renderer is found, even if it produced no editor, so callers try nothing further.
		/// </summary>
		private bool StartEditing(TKey primaryNodeKey, IEnumerable<TKey> nodeKeys, TableTreeViewColumn<TKey> column, Rectangle cellRectangle, System.EventArgs handledEvent)
		{
			if (ActionController != null && !ActionController.CanEdit(nodeKeys, primaryNodeKey))
			{
				return false;
			}

			TableTreeViewNodeInfo<TKey> nodeInfo = GetOrCreateNodeInfo(primaryNodeKey, false);

			var cellRendererSections = new List<LinearLayoutSection>();
			foreach (CellRenderers.ICellRenderer cellRenderer in column.EnumerateCellRenderers())
			{
				int widthRequest;
				if (!column.GetCellRendererWidthRequest(cellRenderer, out widthRequest))
				{
					widthRequest = -1;
				}

				cellRendererSections.Add(new LinearLayoutSection(widthRequest, 0, uint.MaxValue));
			}

			uint[] layout;
			LinearLayout.GetAbsoluteSizes(cellRectangle.Width, cellRendererSections, null, out layout);
			uint i = 0;
			uint cx = 0;
			foreach (CellRenderers.ICellRenderer cellRenderer in column.EnumerateCellRenderers())
			{
				uint cellRendererWidth = layout[i];
				column.UpdateCellRenderer(cellRenderer, nodeInfo, Model, nodeInfo.Key);

				if (cellRenderer.Mode == CellRendererMode.Editable)
				{
					// The slice is inset one pixel on each side and shifted by the scroll position
					// into control coordinates. Example: a cell at (200,300) 120 wide with scroll
					// (0,-250) and an editable first renderer places the editor at (201,51), 118
					// wide.
					Rectangle finalCellRectangle = new Rectangle(cellRectangle.X+ AutoScrollPosition.X + 1 + (int)cx, cellRectangle.Y + AutoScrollPosition.Y + 1, cellRendererWidth - 2, cellRectangle.Height - 2);

					// Start control editor
					ICellEditor cellEditor = cellRenderer.StartEditing(finalCellRectangle);
					if (cellEditor != null)
					{
						// The editor is hooked, added as a child control and focused.
						// activeCellEditor is set before EditingStarted, so handlers already see
						// IsEditing as true.
						cellEditor.EditingFinished += CellEditorOnEditingFinished;

						this.Controls.Add((Control)cellEditor.NativeControl);

						cellEditor.Focus();

						activeCellEditor = cellEditor;

						EmitEditingStarted();

						return true;
					}

					return true;
				}
				else
				{
					cx += cellRendererWidth;
					++i;
				}
			}

			return false;
		}

		private void EmitEditingStarted()
		{
			var handler = EditingStarted;
			if (handler != null)
			{
				handler(this);
			}
		}

		private void EmitEditingFinished()
		{
			var handler = EditingFinished;
			if (handler != null)
			{
				handler(this);
			}
		}

		/// <summary>
		/// Cleanup runs with rendering suspended, so removing the editor control and raising
		/// EditingFinished cannot paint intermediate states; the finally resumes rendering and
		/// repaints.
		/// </summary>
		protected virtual void CellEditorOnEditingFinished(object sender, CellEditorEditingFinishedEventArgs e)
		{
			ICellEditor cellEditor = (ICellEditor)sender;
			try
			{
				SuspendRendering();

				activeCellEditor = null;

				this.Controls.Remove((Control)cellEditor.NativeControl);

				EmitEditingFinished();
			}
			finally
			{
				ResumeRendering();
			}
		}

		/// <summary>
		/// Asks the active editor to finish, committing unless cancel is true. The view's own
		/// cleanup happens when the editor raises EditingFinished, not here.
		/// </summary>
		protected void FinishEditing(bool cancel)
		{
			var cellEditor = activeCellEditor;
			if (cellEditor != null)
			{
				cellEditor.FinishEditing(cancel, EventArgs.Empty);
			}
		}

		protected bool IsEditing
		{
			get { return activeCellEditor != null; }
		}

		#endregion

		#region get node at position

		/// <summary>
		/// Maps a display row index to a node. When the root row is shown it takes index 0 and
		/// counting starts at 1; otherwise counting starts at 0. With collapsible nodes the search
		/// follows the expansion state; otherwise every node counts.
		/// </summary>
		public bool GetVisibleNodeAtIndexForFixedRowHeight(uint nodeIndex, out TKey nodeKey)
		{
			uint stackedNodeIndex;
			if (IsRootNodeVisible)
			{
				if (nodeIndex == 0)
				{
					nodeKey = Model.NullKey;
					return true;
				}
				else
				{
					stackedNodeIndex = 1;
				}
			}
			else
			{
				stackedNodeIndex = 0;
			}

			if (NodesCanBeCollapsed)
			{
				return TableModelHelper<TKey>.GetNodeKeyAtIndex(Model, IsNodeExpanded, nodeIndex, out nodeKey, ref stackedNodeIndex, Model.NullKey);
			}
			else
			{
				return TableModelHelper<TKey>.GetNodeKeyAtIndex(Model, nodeIndex, out nodeKey, ref stackedNodeIndex, Model.NullKey);
			}
		}

		/// <summary>
		/// Finds the row that contains y by visiting visible nodes until one spans it; x is not
		/// used. Returns false with the null key when y is below every row.
		/// </summary>
		protected bool GetNodeAtPosition(double x, double y, out TKey nodeKey)
		{
			ITableTree<TKey> model = Model;
			if (model != null)
			{
				bool result = false;
				TKey resultNodeKey = model.NullKey;

				int rendererBoundsY = Bounds.Y;
				int rendererBoundsMaxY = rendererBoundsY + Bounds.Height;

				uint nodeHeight = 0;
				uint totalNodeHeight = 0;

				int? maybeFixedNodeHeight = DrawStyle.FixedNodeHeight;
				if (maybeFixedNodeHeight.HasValue)
				{
					nodeHeight = (uint)maybeFixedNodeHeight.Value;
					totalNodeHeight = DrawStyle.TotalNodeHeight;
				}

				TreeListViewNodeVisitor<TKey> visitor = new TreeListViewNodeVisitor<TKey>(this, rendererBoundsY, rendererBoundsMaxY, nodeHeight, totalNodeHeight,
					(nodeVisitor, visitedModel, visitedRowKey) =>
					{
						TableTreeViewNodeInfo<TKey> nodeInfo = nodeVisitor.Node;
						if (y >= nodeInfo.Y && y < (nodeInfo.Y + nodeInfo.Height))
						{
							result = true;
							resultNodeKey = visitedRowKey;
							return false;
						}

						return true;
					});
				TraverseModel(visitor);
				nodeKey = resultNodeKey;
				return result;
			}

			nodeKey = default(TKey);
			return false;
		}

		/// <summary>
		/// With fixed heights the row index is y / TotalNodeHeight. Example: y=130 with 24-pixel
		/// steps is row 5, whose Y is 120. With variable heights the visible nodes are visited as
		/// in the simpler overload, and x is again unused.
		/// </summary>
		protected bool GetNodeAtPosition(double x, double y, out TKey nodeKey, out uint nodeY, out uint nodeHeight, out uint nodeDepth)
		{
			ITableTree<TKey> model = Model;
			if (model != null)
			{
				bool result = false;
				TKey resultNodeKey = model.NullKey;

				uint resultNodeY = 0;
				uint resultNodeHeight = 0;
				uint resultNodeDepth = 0;

				int rendererBoundsY = Bounds.Y;
				int rendererBoundsMaxY = rendererBoundsY + Bounds.Height;

				uint fixedNodeHeight = 0;
				TreeListViewNodeVisitor<TKey> visitor;

				int? maybeFixedNodeHeight = DrawStyle.FixedNodeHeight;
				if (maybeFixedNodeHeight.HasValue)
				{
					fixedNodeHeight = (uint)maybeFixedNodeHeight.Value;
					uint totalNodeHeight = DrawStyle.TotalNodeHeight;

					uint yindex = (uint)(y / totalNodeHeight);
					uint ymargin = yindex * totalNodeHeight;

					if (GetVisibleNodeAtIndexForFixedRowHeight(yindex, out nodeKey))
					{
						nodeHeight = fixedNodeHeight;
						nodeY = ymargin;
						nodeDepth = (uint)TableModelHelper<TKey>.GetNodeDepth(Model, nodeKey, IsRootNodeVisible);
						return true;
					}
					else
					{
						nodeDepth = 0;
						nodeHeight = fixedNodeHeight;
						nodeY = 0;
						return false;
					}
				}
				else
				{
					visitor = new TreeListViewNodeVisitor<TKey>(this, rendererBoundsY, rendererBoundsMaxY, fixedNodeHeight, fixedNodeHeight,
						(nodeVisitor, visitedModel, visitedNodeKey) =>
						{
							TableTreeViewNodeInfo<TKey> nodeInfo = nodeVisitor.Node;
							if (y >= nodeInfo.Y && y < (nodeInfo.Y + nodeInfo.Height))
							{
								result = true;
								resultNodeKey = visitedNodeKey;
								resultNodeY = (uint)nodeInfo.Y;
								resultNodeHeight = (uint)nodeInfo.Height;
								resultNodeDepth = (uint)nodeInfo.Depth;
								return false;
							}

							return true;
						});
				}

				TraverseModel(visitor);
				nodeKey = resultNodeKey;
				nodeY = resultNodeY;
				nodeHeight = resultNodeHeight;
				nodeDepth = resultNodeDepth;
				return result;
			}

			nodeKey = default(TKey);
			nodeY = 0;
			nodeHeight = 0;
			nodeDepth = 0;
			return false;
		}

		/// <summary>
		/// Gets the node corresponding to a given position. The result is set in the nodeKey parameter
		/// </summary>
		/// <param name="x">x coordinate, according to widget.</param>
		/// <param name="y">y coordinate, according to widget.</param>
		/// <param name="nodeKey">Node key that has been found.</param>
		/// <param name="column">Column at the position.</param>
		/// <param name="cellX">Node x-coordinate, according to the cell area.</param>
		/// <param name="cellY">Node y-coordinate, according to the cell area.</param>
		/// <param name="cellArea">Area of the cell at the position.</param>
		/// <returns><c>true</c>, if node at position was gotten, <c>false</c> otherwise.</returns>
		public bool GetNodeKeyAtPosition(int x, int y, out TKey nodeKey, out TableTreeViewColumn<TKey> column, out int cellX, out int cellY, out System.Drawing.Rectangle cellArea)
		{
			ITableTree<TKey> model = Model;
			if (model == null)
			{
				nodeKey = default(TKey);
				column = null;
				cellX = 0;
				cellY = 0;
				cellArea = System.Drawing.Rectangle.Empty;
				return false;
			}

			bool result = false;
			TKey resultNodeKey = model.NullKey;
			TableTreeViewColumn<TKey> resultColumn = null;
			int resultCellX = 0;
			int resultCellY = 0;
			System.Drawing.Rectangle resultCellArea = new System.Drawing.Rectangle();

			int rendererBoundsY = Bounds.Y;
			int rendererBoundsMaxY = rendererBoundsY + Bounds.Height;

			uint fixedNodeHeight = 0;
			TreeListViewNodeVisitor<TKey> visitor;
			int? maybeFixedNodeHeight = DrawStyle.FixedNodeHeight;

			// Optimize vertical visits if a fixed node height is specified
			if (maybeFixedNodeHeight.HasValue)
			{
				fixedNodeHeight = (uint)maybeFixedNodeHeight.Value;
				uint totalNodeHeight = DrawStyle.TotalNodeHeight;

				uint yindex = (uint)(y/totalNodeHeight);
				uint ymargin = yindex*totalNodeHeight;
				uint yadjust = (uint)(y - ymargin);

				cellY = (int)yadjust;

				if (GetVisibleNodeAtIndexForFixedRowHeight(yindex, out nodeKey))
				{
					cellX = 0;
					System.Drawing.Rectangle visitedRowRectangle = new System.Drawing.Rectangle(0, (int)ymargin, Bounds.Width, (int)fixedNodeHeight);
					int columnIndex;
					GetColumnAtPosition(x, y, nodeKey, visitedRowRectangle, out columnIndex, out column, out cellX, out cellY, out cellArea);
					return true;
				}
				else
				{
					cellArea = System.Drawing.Rectangle.Empty;
					cellX = 0;
					column = null;
					return false;
				}
			}

			visitor = new TreeListViewNodeVisitor<TKey>(this, rendererBoundsY, rendererBoundsMaxY, fixedNodeHeight, fixedNodeHeight,
				(nodeVisitor, visitedModel, visitedRowKey) =>
				{
					TableTreeViewNodeInfo<TKey> nodeInfo = nodeVisitor.Node;
					// Variable heights: column offsets start at DepthPadding × depth. Hidden
					// columns are skipped but still advance the width index, and the first column
					// that spans x fills the cell outputs.
					if (nodeInfo.Y <= y && nodeInfo.Y + nodeInfo.Height > y)
					{
						long relativeX = DrawStyle.DepthPadding*nodeInfo.Depth;

						object[] values = visitedModel.GetValues(visitedRowKey);

						resultNodeKey = visitedRowKey;
						result = true;
						long x0 = relativeX;

						var columnWidths = GetColumnWidthCache(visitedRowKey).GetAbsoluteColumnWidths((uint)nodeInfo.Depth);

						uint columnIndex = 0;
						foreach (TableTreeViewColumn<TKey> visitedColumn in EnumerateAllColumns(values))
						{
							if (!visitedColumn.Visible)
							{
								++columnIndex;
								continue;
							}

							uint columnWidth = columnWidths[columnIndex];
							if (x >= x0 && x < (x0 + columnWidth))
							{
								resultColumn = visitedColumn;
								resultCellX = (int)(x - x0);
								resultCellY = y - nodeInfo.Y;
								resultCellArea.X = (int)x0;
								resultCellArea.Y = nodeInfo.Y;
								resultCellArea.Width = (int)columnWidth;
								resultCellArea.Height = nodeInfo.Height;
								break;
							}

							x0 += columnWidth;

							++columnIndex;
						}
						return false;
					}

					return true;
				});

			TraverseModel(visitor);
			cellX = resultCellX;
			cellY = resultCellY;
			cellArea = resultCellArea;
			column = resultColumn;
			nodeKey = resultNodeKey;
			return result;
		}

		/// <summary>
		/// Scans the node type's visible columns from the content position and updates each visible
		/// column's renderers for this node on the way. It reports the column that contains x, with
		/// x and y relative to the cell. Width indices count all columns. Returns false with an
		/// empty rectangle when x is in the indentation or past the last column.
		/// </summary>
		public bool GetColumnAtPosition(int x, int y, TKey nodeKey, System.Drawing.Rectangle rowRectangle, out int columnIndex, out TableTreeViewColumn<TKey> column, out int cellX, out int cellY, out System.Drawing.Rectangle cellRectangle)
		{
			columnIndex = 0;
			{
				cellRectangle = new System.Drawing.Rectangle(rowRectangle.X, rowRectangle.Y, 0, rowRectangle.Height);

				int nodeTypeId = GetNodeType(nodeKey);
				TableTreeViewColumnSet<TKey> columnSet;
				if (ColumnSets.TryGetSet(nodeTypeId, out columnSet))
				{
					var columnWidthCache = columnWidthCaches.GetOrCreate(nodeTypeId, UpdateColumnCountHandler, UpdateColumnWidthsRequestHandler, UpdateAbsoluteSizes);

					// Scan column widths
					int depth = TableModelHelper<TKey>.GetNodeDepth(model, nodeKey, IsRootNodeVisible);

					NodePartitioningInfo nodePartitioningInfo = new NodePartitioningInfo();
					GetNodePartitioning((uint)rowRectangle.Width, (uint)depth, columnWidthCache.MaxDepth, nodePartitioningInfo);

					int xd = (int)nodePartitioningInfo.ContentPosition;
					uint[] columnWidths = columnWidthCache.GetAbsoluteColumnWidths((uint)depth);

					TableTreeViewNodeInfo<TKey> nodeInfo = GetOrCreateNodeInfo(nodeKey, false);

					foreach (TableTreeViewColumn<TKey> visitedColumn in EnumerateAllColumns(nodeKey))
					{
						if (!visitedColumn.Visible)
						{
							++columnIndex;
							continue;
						}

						// Update the cell renderers
						foreach (var cellRenderer in visitedColumn.EnumerateCellRenderers())
						{
							visitedColumn.UpdateCellRenderer(cellRenderer, nodeInfo, model, nodeKey);
						}

						var columnWidth = (int) columnWidths[columnIndex];
						cellRectangle.Width = columnWidth;

						if (x >= xd && x < (xd + columnWidth))
						{
							cellX = x - xd;
							cellY = y - rowRectangle.Y;
							cellRectangle.X = xd;
							cellRectangle.Width = columnWidth;
							column = visitedColumn;
							return true;
						}

						xd += columnWidth;

						++columnIndex;
					}
				}
			}

			column = null;
			cellX = 0;
			cellY = 0;
			cellRectangle = System.Drawing.Rectangle.Empty;
			return false;
		}

		/// <summary>
		/// Lays the columns of a node type out at depth 0 across the client width and returns the
		/// first visible column whose right edge lies beyond x. The rectangle spans the control's
		/// full height. Only the right edge is tested, so an x inside the indentation matches the
		/// first visible column.
		/// </summary>
		public bool GetColumnAtPositionForNodeType(int nodeTypeId, double x, out TableTreeViewColumn<TKey> outColumn, out Rectangle cellRectangle)
		{
			if (x >= 0)
			{
				TableTreeViewColumnSet<TKey> columnSet;
				var columnWidthCache = GetColumnWidthCacheForNodeType(nodeTypeId, out columnSet);
				if (columnWidthCache != null)
				{
					// Scan column widths
					uint[] columnWidths = columnWidthCache.GetAbsoluteColumnWidths(0);

					NodePartitioningInfo nodePartitioningInfo = new NodePartitioningInfo();
					GetNodePartitioning((uint)this.ClientRectangle.Width, 0, columnWidthCache.MaxDepth, nodePartitioningInfo);

					int xd = (int)nodePartitioningInfo.ContentPosition;
					uint index = 0;
					foreach (var column in columnSet.EnumerateColumns())
					{
						if (!column.Visible)
						{
							++index;
							continue;
						}

						var columnWidth = columnWidths[index];
						int xn = xd + (int)columnWidth;
						if (x < xn)
						{
							outColumn = column;
							cellRectangle = new Rectangle(xd, 0, columnWidth, (uint)this.Height);
							return true;
						}

						xd = xn;
						++index;
					}
				}
			}

		    outColumn = null;
			cellRectangle = null;
			return false;
		}

		#endregion

		public void EmitNodeActivated(TKey nodeKey)
		{
			var handler = NodeActivated;
			if (handler != null)
			{
				handler(this, nodeKey);
			}
		}

		protected void OnNodeDoubleClicked(TKey nodeKey, ButtonEventArgs args)
		{
			TableTreeViewActivationMode activationMode = ActivationMode;
			if (activationMode == TableTreeViewActivationMode.DoubleClick)
			{
				OnActivate(nodeKey);
				PointerInputHandler.ResetPressedButton(args.ButtonId);
			}
		}

		/// <summary>
		/// Activating a node with children toggles its expansion instead of raising NodeActivated,
		/// so only leaf nodes reach the event.
		/// </summary>
		public virtual void OnActivate(TKey nodeKey)
		{
			var currentModel = model;
			if (currentModel != null && currentModel.GetChildCount(nodeKey) > 0)
			{
				NodeMetadata.ToggleNodeExpanded(nodeKey);
				columnWidthCaches.InvalidateRequestedSizes();
				QueueResize();
			}
			else
			{
				EmitNodeActivated(nodeKey);
			}
		}

		/// <summary>
		/// Can refuse editing for a selection and a column. A non-null message is logged as an
		/// error when it refuses.
		/// </summary>
		public delegate bool IsEditableDelegate(IEnumerable<TKey> nodeKeys, TableTreeViewColumn<TKey> column, out string message);

		public delegate void NodeActivatedHandler(object sender, TKey nodeKey);

		public delegate void StateChangedHandler(TableTreeView<TKey> treeView);

		/// <summary>
		/// When IsEditableFunction is set, its answer alone decides. Otherwise the column counts as
		/// editable if, for any node in the set, some renderer both accepts UpdateCellRenderer and
		/// ends up in Editable mode; an empty set gives false.
		/// </summary>
		protected bool IsEditable(IEnumerable<TKey> nodeKeys, TableTreeViewColumn<TKey> column)
		{
			if (IsEditableFunction != null)
			{
				string message;
				if (!IsEditableFunction(nodeKeys, column, out message))
				{
					if (message != null)
					{
						Logger.Error("The selected row(s) can't be edited. {0}", message);
					}

					return false;
				}

				return true;
			}

			foreach (var nodeKey in nodeKeys)
			{
				TableTreeViewNodeInfo<TKey> nodeInfo = GetOrCreateNodeInfo(nodeKey, false);
				foreach (var cellRenderer in column.EnumerateCellRenderers())
				{
					if (column.UpdateCellRenderer(cellRenderer, nodeInfo, Model, nodeKey) && cellRenderer.Mode == CellRendererMode.Editable)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Expands the given nodes that exist, are collapsed and have children, and recomputes
		/// layout once at the end if any changed. Returns whether anything changed.
		/// </summary>
		public bool Expand(IEnumerable<TKey> nodeKeys)
		{
			bool result = false;

			var model = Model;
			if (model != null)
			{
				foreach (TKey visitedNodeKey in nodeKeys)
				{
					if (model.ContainsKey(visitedNodeKey) && !IsNodeExpanded(visitedNodeKey) && model.GetChildCount(visitedNodeKey) > 0)
					{
						NodeMetadata.ExpandNode(visitedNodeKey);
						result = true;
					}
				}

				if (result)
				{
					columnWidthCaches.InvalidateRequestedSizes();
					QueueResize();
				}
			}

			return result;
		}

		/// <summary>
		/// Mirror of Expand. Its return value lets CollapseNodesOrSelectParentNode fall back to
		/// selecting the parent when nothing could be collapsed.
		/// </summary>
		public bool Collapse(IEnumerable<TKey> nodeKeys)
		{
			bool result = false;
			var model = Model;
			if (model != null)
			{
				foreach (TKey visitedNodeKey in nodeKeys)
				{
					if (model.ContainsKey(visitedNodeKey) && IsNodeExpanded(visitedNodeKey) && model.GetChildCount(visitedNodeKey) > 0)
					{
						NodeMetadata.CollapseNode(visitedNodeKey);
						result = true;
					}
				}

				if (result)
				{
					columnWidthCaches.InvalidateRequestedSizes();
					QueueResize();
				}
			}

			return result;
		}

		/// <summary>
		/// For a real node, it expands in one NodeMetadata call the group nodes that
		/// CollectGroupNodeKeysVisitor gathers from a traversal starting at that node. For the null
		/// key it uses NodeMetadata.ExpandAll. Layout is recomputed only when the metadata reports
		/// a change.
		/// </summary>
		public bool ExpandAll(TKey nodeKey)
		{
			if (!Tables.TableModelHelper.IsNullKey(Model, nodeKey))
			{
				var visitor = new CollectGroupNodeKeysVisitor(IsGroupNode);
				TableTreeTraversal.Traverse(Model, nodeKey, visitor);
				if (!NodeMetadata.ExpandNodes(visitor.EnumerateNodeKeys()))
				{
					return false;
				}
			}
			else
			{
				if (!NodeMetadata.ExpandAll())
				{
					return false;
				}
			}

			columnWidthCaches.InvalidateRequestedSizes();
			QueueResize();

			return true;
		}

		/// <summary>
		/// Mirror of ExpandAll that collapses instead.
		/// </summary>
		public bool CollapseAll(TKey nodeKey)
		{
			if (!Tables.TableModelHelper.IsNullKey(Model, nodeKey))
			{
				var visitor = new CollectGroupNodeKeysVisitor(IsGroupNode);
				TableTreeTraversal.Traverse(Model, nodeKey, visitor);
				if (!NodeMetadata.CollapseNodes(visitor.EnumerateNodeKeys()))
				{
					return false;
				}
			}
			else
			{
				if (!NodeMetadata.CollapseAll())
				{
					return false;
				}
			}

			columnWidthCaches.InvalidateRequestedSizes();
			QueueResize();

			return true;
		}

		/// <summary>
		/// Returns the rectangle of one column in the node's row, counting either all columns or
		/// only visible ones. x starts at the content position and advances only over visible
		/// columns. Example: ContentPosition 16 and visible widths 100 and 80 give x=116, width 80
		/// for visible index 1. Null when the node has no depth or row, or the index is out of
		/// range.
		/// </summary>
		public Rectangle GetCellRectangle(TKey nodeKey, int columnIndex, bool visibleColumnsOnly)
		{
			int nodeDepth = TableModelHelper<TKey>.GetNodeDepth(Model, nodeKey, IsRootNodeVisible);
			if (nodeDepth >= 0)
			{
				Rectangle nodeRectangle = GetNodeRectangle(nodeKey);
				if (nodeRectangle != null)
				{
					TableTreeViewColumnWidthCache columnWidthCache = GetColumnWidthCache(nodeKey);
					uint[] columnWidths = columnWidthCache.GetAbsoluteColumnWidths((uint)nodeDepth);

					NodePartitioningInfo nodePartitioningInfo = new NodePartitioningInfo();
					GetNodePartitioning((uint)this.ClientRectangle.Width, (uint)nodeDepth, columnWidthCache.MaxDepth, nodePartitioningInfo);

					int x = (int)nodePartitioningInfo.ContentPosition;
					uint index = 0;
					uint visibleIndex = 0;
					foreach (TableTreeViewColumn<TKey> column in EnumerateAllColumns(nodeKey))
					{
						if (index == columnIndex && !visibleColumnsOnly)
						{
							return new Rectangle(x, nodeRectangle.Y, columnWidths[index], nodeRectangle.Height);
						}

						if (column.Visible)
						{
							if (visibleIndex == columnIndex && visibleColumnsOnly)
							{
								return new Rectangle(x, nodeRectangle.Y, columnWidths[index], nodeRectangle.Height);
							}

							x += (int)columnWidths[index];
							++visibleIndex;
						}

						++index;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Scans forward from the column after columnIndex until TableTreeViewHelpers.GetColumn
		/// returns null and returns the first selectable column; the out index is 0 when none is
		/// found.
		/// </summary>
		private TableTreeViewColumn<TKey> GetNextSelectableColumn(TKey nodeKey, uint columnIndex, out uint nextSelectableColumnIndex)
		{
			uint index = columnIndex + 1;
			TableTreeViewColumn<TKey> column;
			while ((column = TableTreeViewHelpers.GetColumn(this, nodeKey, index)) != null)
			{
				if (column.IsSelectable)
				{
					nextSelectableColumnIndex = index;
					return column;
				}

				++index;
			}

			nextSelectableColumnIndex = 0;
			return null;
		}

		/// <summary>
		/// Scans backward from the column before columnIndex and returns the first selectable
		/// column. Going below index 0 returns null with an out index of 0.
		/// </summary>
		private TableTreeViewColumn<TKey> GetPreviousSelectableColumn(TKey nodeKey, uint columnIndex, out uint previousSelectableColumnIndex)
		{
			int index = (int)columnIndex - 1;
			TableTreeViewColumn<TKey> column;
			while ((column = TableTreeViewHelpers.GetColumn(this, nodeKey, (uint)index)) != null)
			{
				if (column.IsSelectable)
				{
					previousSelectableColumnIndex = (uint)index;
					return column;
				}

				if (--index < 0)
				{
					previousSelectableColumnIndex = 0;
					return null;
				}
			}

			previousSelectableColumnIndex = 0;
			return null;
		}

		/// <summary>
		/// The model's null key signals that no node is visible, and default(TKey) is returned when
		/// there is no model; callers test the result with IsNullKey.
		/// </summary>
		public TKey GetFirstVisibleItemKey()
		{
			var model = Model;
			if (model != null)
			{
				TKey nodeKey;
				if (TableModelHelper<TKey>.GetFirstNodeKey(model, IsNodeExpanded, out nodeKey))
				{
					return nodeKey;
				}

				return model.NullKey;
			}

			return default(TKey);
		}

		public TKey GetLastVisibleItemKey()
		{
			var model = Model;
			if (model != null)
			{
				TKey nodeKey;
				if (TableModelHelper<TKey>.GetLastNodeKey(model, IsNodeExpanded, out nodeKey))
				{
					return nodeKey;
				}

				return model.NullKey;
			}

			return default(TKey);
		}

		/// <summary>
		/// Repaints a row widened to start at x=0, so its indentation and expander are refreshed
		/// too, then shifted by the scroll position into control coordinates. Example: a row at
		/// x=32, width 368 becomes x=0, width 400.
		/// </summary>
		protected void InvalidateNode(TKey nodeKey)
		{
			MutableRectangle rectangle = RectangleHelper.ToMutable(GetNodeRectangle(nodeKey));
			if (rectangle != null)
			{
				if (rectangle.X > 0)
				{
					rectangle.Width += (uint)rectangle.X;
					rectangle.X = 0;
				}

				Invalidate(new System.Drawing.Rectangle(rectangle.X + AutoScrollPosition.X, rectangle.Y + AutoScrollPosition.Y, (int)rectangle.Width, (int)rectangle.Height));
			}
		}

		protected void InvalidateNodes(IEnumerable<TKey> nodeKeys)
		{
			List<TKey> invalidatedNodeKeys = nodeKeys.ToList();
			if (invalidatedNodeKeys.Count > MaxNodesBeforeInvalidateAll)
			{
				Invalidate();
				return;
			}

			foreach (TKey nodeKey in invalidatedNodeKeys)
			{
				InvalidateNode(nodeKey);
			}
		}

		/// <summary>
		/// Repaints a row grown by the given margins on every side. The drop marker code passes the
		/// grid widths as margins.
		/// </summary>
		protected void InvalidateNode(TKey nodeKey, uint additionalX, uint additionalY)
		{
			Rectangle rectangle = GetNodeRectangle(nodeKey);
			if (rectangle != null)
			{
				Invalidate(new System.Drawing.Rectangle(
					rectangle.X + AutoScrollPosition.X - (int)additionalX,
					rectangle.Y + AutoScrollPosition.Y - (int)additionalY,
					(int)rectangle.Width + (int)additionalX * 2,
					(int)rectangle.Height + (int)additionalY * 2));
			}
		}

		/// <summary>
		/// Creates a render context on the control's window for drawing or measuring outside
		/// OnPaint. If creating the graphics throws ObjectDisposedException, a shared dummy context
		/// is returned instead.
		/// </summary>
		public IRenderContext CreateRenderContext()
		{
			try
			{
				System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(this.Handle);
				System.Drawing.Rectangle clientRectangle = this.ClientRectangle;
				return new RenderContext(graphics, new Rectangle(clientRectangle.X, clientRectangle.Y, (uint)clientRectangle.Width, (uint)clientRectangle.Height), true);
			}
			catch (ObjectDisposedException)
			{
				return DummyRenderContext.Instance;
			}
		}

		/// <summary>
		/// Each call wraps the control's Font in a new font object; the paint paths dispose theirs
		/// with using.
		/// </summary>
		public AbstractFont GetFont()
		{
			return new ZALRIVO.Common.Ui.WindowsForms.Font(Font, false, false);
		}

		protected virtual void OnDragBegin(object sender, ZALRIVO.Common.Input.DragDropEventArgs e)
		{
		}

		/// <summary>
		/// Records the drop target and repaints only on change. The old row is repainted when the
		/// key changes, and the new target is repainted whenever the key, the position or the
		/// validity changed; a null-key target, meaning empty space, repaints the whole control.
		/// </summary>
		public void SetDropDestinationMarker(TKey dropDestinationNodeKey, RelativeTreePosition dropDestinationPosition)
		{
			bool changed = false;
			if (dropDestinationValid)
			{
				if (!Model.KeyGenerator.Equals(dropDestinationNodeKey, this.dropDestinationNodeKey))
				{
					if (Tables.TableModelHelper.IsNullKey(Model.KeyGenerator, this.dropDestinationNodeKey))
					{
						Invalidate();
					}
					else
					{
						InvalidateNode(this.dropDestinationNodeKey, DrawStyle.VerticalGridWidth, DrawStyle.HorizontalGridWidth);
					}

					changed = true;
				}

				if (this.dropDestinationPosition != dropDestinationPosition)
				{
					changed = true;
				}
			}
			else
			{
				changed = true;
			}

			dropDestinationValid = true;
			this.dropDestinationNodeKey = dropDestinationNodeKey;
			this.dropDestinationPosition = dropDestinationPosition;

			if (changed)
			{
				if (Tables.TableModelHelper.IsNullKey(Model.KeyGenerator, this.dropDestinationNodeKey))
				{
					Invalidate();
				}
				else
				{
					InvalidateNode(this.dropDestinationNodeKey, DrawStyle.VerticalGridWidth, DrawStyle.HorizontalGridWidth);
				}
			}
		}

		/// <summary>
		/// Clears the marker and repaints the area it was drawn on; this does nothing when no
		/// marker is set.
		/// </summary>
		public void ResetDropDestinationMarker()
		{
			if (dropDestinationValid)
			{
				dropDestinationValid = false;

				if (Tables.TableModelHelper.IsNullKey(Model.KeyGenerator, dropDestinationNodeKey))
				{
					Invalidate();
				}
				else
				{
					InvalidateNode(dropDestinationNodeKey, DrawStyle.VerticalGridWidth, DrawStyle.HorizontalGridWidth);
				}
			}
		}

		/// <summary>
		/// Reports the current marker. When none is set it returns false with default values.
		/// </summary>
		public bool GetDropDestination(out TKey nodeKey, out RelativeTreePosition relativePosition)
		{
			if (dropDestinationValid)
			{
				nodeKey = dropDestinationNodeKey;
				relativePosition = dropDestinationPosition;
				return true;
			}

			nodeKey = default(TKey);
			relativePosition = default(RelativeTreePosition);
			return false;
		}

		/// <summary>
		/// A broadcast finish-editing request commits an open editor in this view.
		/// </summary>
		private void UiBroadcastOnFinishEditingRequest(object sender, EventArgs e)
		{
			FinishEditing(false);
		}

		/// <summary>
		/// Runs on the UI thread through InvokeIfRequired. It moves the view so the rectangle's far
		/// edge, or its near edge, meets the matching edge of the view, and reports the deltas. The
		/// near-edge check runs second, so it wins when the rectangle is larger than the view.
		/// Example: a 300-high view at Y 0 and a row at Y 300, height 24 give newScrollY = 323 -
		/// 300 = 23.
		/// </summary>
		public void ScrollTo(Rectangle rectangle, out double scrolledByX, out double scrolledByY, bool scrollHorizontal = true, bool scrollVertical = true)
		{
			double tempScrolledByX = 0;
			double tempScrolledByY = 0;

			WindowsFormsHelper.InvokeIfRequired(this, () =>
			{
				System.Drawing.Rectangle displayRectangle = DisplayRectangle;
				int scrollX = -displayRectangle.X;
				int scrollY = -displayRectangle.Y;
				int visibleWidth = ClientRectangle.Width;
				int visibleHeight = ClientRectangle.Height;

				int visibleMinX = scrollX;
				int visibleMaxX = scrollX + visibleWidth - 1;
				int visibleMinY = scrollY;
				int visibleMaxY = scrollY + visibleHeight - 1;

				int rectangleMinX = rectangle.X;
				long rectangleMaxX = rectangle.X + rectangle.Width - 1L;
				int rectangleMinY = rectangle.Y;
				long rectangleMaxY = rectangle.Y + rectangle.Height - 1L;

				int newScrollX = scrollX;
				int newScrollY = scrollY;
				tempScrolledByX = tempScrolledByY = 0;
				bool scrolled = false;

				if (scrollHorizontal)
				{
					if (visibleMaxX < rectangleMaxX)
					{
						newScrollX = (int)(rectangleMaxX - visibleWidth);
						tempScrolledByX = newScrollX - scrollX;
						scrolled = true;
					}

					if (visibleMinX > rectangleMinX)
					{
						newScrollX = rectangleMinX;
						tempScrolledByX = rectangleMinX - scrollX;
						scrolled = true;
					}
				}

				if (scrollVertical)
				{
					if (visibleMaxY < rectangleMaxY)
					{
						newScrollY = (int)(rectangleMaxY - visibleHeight);
						tempScrolledByY = newScrollY - scrollY;
						scrolled = true;
					}

					if (visibleMinY > rectangleMinY)
					{
						newScrollY = rectangleMinY;
						tempScrolledByY = rectangleMinY - scrollY;
						scrolled = true;
					}
				}

				if (scrolled)
				{
					// SetDisplayRectLocation takes negated offsets, matching AutoScrollPosition's
					// sign convention.
					SetDisplayRectLocation(-newScrollX, -newScrollY);
					PerformLayout();
				}
			});

			scrolledByX = tempScrolledByX;
			scrolledByY = tempScrolledByY;
		}

		/// <summary>
		/// Selected rows are drawn with the Focused state only while the control has focus, so they
		/// are repainted when focus changes.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);

			if (Selection.Count > 0)
			{
				InvalidateNodes(Selection);
			}
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);

			if (Selection.Count > 0)
			{
				InvalidateNodes(Selection);
			}
		}

		/// <summary>
		/// Captures the selection, the primary key, the expanded keys with their inversion flag,
		/// the scroll position and the content size in one state object.
		/// </summary>
		public TableTreeViewState<TKey> GetViewState()
		{
			TKey primarySelectedNodeKey;
			Selection.GetPrimarySelection(out primarySelectedNodeKey);

			return new TableTreeViewState<TKey>(Selection, primarySelectedNodeKey, NodeMetadata.EnumerateExpandedNodeKeys(), NodeMetadata.ExpandedStateInverted)
			{
				ScrollPositionX = AutoScrollPosition.X,
				ScrollPositionY = AutoScrollPosition.Y,
				ContentWidth = (uint)AutoScrollMinSize.Width,
				ContentHeight = (uint)AutoScrollMinSize.Height
			};
		}

		/// <summary>
		/// Restores the selection at once. When a handle exists, the content size and scroll
		/// position are posted with BeginInvoke to run later on the UI thread. AutoScrollPosition
		/// is set from the negated saved values because it reads back negative but is assigned as
		/// positive. Always returns true.
		/// </summary>
		public bool SetViewState(TableTreeViewState<TKey> viewState)
		{
			if (viewState != null)
			{
				Selection.Set(viewState.SelectedNodeKeys, viewState.PrimarySelectedNodeKey);

				if (this.Handle != IntPtr.Zero)
				{
					this.BeginInvoke((Action)(() =>
					{
						AutoScrollMinSize = new System.Drawing.Size((int)viewState.ContentWidth, (int)viewState.ContentHeight);
						AutoScrollPosition = new System.Drawing.Point(-viewState.ScrollPositionX, -viewState.ScrollPositionY);
					}));
				}
				else
				{
					AutoScrollMinSize = new System.Drawing.Size((int)viewState.ContentWidth, (int)viewState.ContentHeight);
					AutoScrollPosition = new System.Drawing.Point(-viewState.ScrollPositionX, -viewState.ScrollPositionY);
				}
			}

			return true;
		}

		/// <summary>
		/// Traversal visitor that records each visited node the predicate calls a group node. Group
		/// nodes are answered with Visit and other nodes with VisitAndEnter, and every Enter is
		/// allowed.
		/// </summary>
		private class CollectGroupNodeKeysVisitor : ITableTreeVisitor<TKey>
		{
			private readonly List<TKey> nodeKeys = new List<TKey>();
			private readonly Func<TKey, bool> isGroupNodeFunc;

			public IEnumerable<TKey> EnumerateNodeKeys()
			{
				foreach (var nodeKey in nodeKeys)
				{
					yield return nodeKey;
				}
			}

			public CollectGroupNodeKeysVisitor(Func<TKey, bool> isGroupNodeFunc)
			{
				this.isGroupNodeFunc = isGroupNodeFunc;
			}

			public TraversalControlCommand Visit(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object visitedObject)
			{
				if (isGroupNodeFunc(nodeKey))
				{
					nodeKeys.Add(nodeKey);
					return TraversalControlCommand.Visit;
				}

				return TraversalControlCommand.VisitAndEnter;

			}

			public bool Enter(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object enteredObject)
			{
				return true;
			}

			public void Leave(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object leftObject)
			{
			}
		}

		/// <summary>
		/// Parts of a row that GetContentInfo tells apart. Indentation and Expander lie left of the
		/// content, Cell covers a column, and Node is the empty area past the last column.
		/// </summary>
		private enum TableTreeViewContentElement
		{
			Indentation,
			Expander,
			Node,
			Cell
		}

		#region Columns

		/// <summary>
		/// Replacing the collection replays removal for every old set and addition for every new
		/// set, so the per-set and per-column subscriptions and the width caches follow without
		/// special cases.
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

						foreach (TableTreeViewColumnSet<TKey> columnSet in columnSets)
						{
							ColumnSetsOnSetRemoved(columnSet.RowTypeId, columnSet);
						}
					}

					columnSets = value;

					if (columnSets != null)
					{
						columnSets.SetAdded += ColumnSetsOnSetAdded;
						columnSets.SetRemoved += ColumnSetsOnSetRemoved;

						foreach (TableTreeViewColumnSet<TKey> columnSet in columnSets)
						{
							ColumnSetsOnSetAdded(columnSet.RowTypeId);
						}
					}
				}
			}
		}

		/// <summary>
		/// Column lookup by node type. This overload picks anything other than type 0 only if
		/// GetNodeType(object[]) is overridden.
		/// </summary>
		public IEnumerable<TableTreeViewColumn<TKey>> EnumerateAllColumns(object[] nodeValues)
		{
			int nodeTypeId = GetNodeType(nodeValues);
			return ColumnSets.EnumerateColumns(nodeTypeId);
		}

        public virtual IEnumerable<TableTreeViewColumn<TKey>> EnumerateAllColumns(TKey nodeKey)
		{
			int nodeTypeId = GetNodeType(nodeKey);
			return ColumnSets.EnumerateColumns(nodeTypeId);
		}

		public IEnumerable<TableTreeViewColumn<TKey>> EnumerateVisibleColumns(object[] nodeValues)
		{
			int nodeTypeId = GetNodeType(nodeValues);
			return ColumnSets.EnumerateVisibleColumns(nodeTypeId);
		}

        public virtual IEnumerable<TableTreeViewColumn<TKey>> EnumerateVisibleColumns(TKey nodeKey)
		{
			int nodeTypeId = GetNodeType(nodeKey);
			return ColumnSets.EnumerateVisibleColumns(nodeTypeId);
		}

		/// <summary>
		/// Subscribes to the new set's column and width events and treats its existing columns as
		/// just added, so columns that were present before the set joined also get their
		/// StartEditingRequest hook.
		/// </summary>
		private void ColumnSetsOnSetAdded(int nodeTypeId)
		{
			TableTreeViewColumnSet<TKey> columnSet;
			if (ColumnSets.TryGetSet(nodeTypeId, out columnSet))
			{
				columnSet.ColumnAdded += ColumnSetOnColumnAdded;
				columnSet.ColumnRemoved += ColumnSetOnColumnRemoved;
				columnSet.ColumnWidthChanged += OnColumnWidthChanged;
				columnSet.ColumnWidthRequestChanged += OnColumnWidthRequestChanged;

				ColumnSetOnColumnAdded(columnSet, columnSet.EnumerateColumns());
			}

			OnColumnsModified(nodeTypeId);
		}

		/// <summary>
		/// Undoes everything ColumnSetsOnSetAdded did and drops the node type's width cache.
		/// </summary>
		private void ColumnSetsOnSetRemoved(int nodeTypeId, TableTreeViewColumnSet<TKey> columnSet)
		{
			columnSet.ColumnAdded -= ColumnSetOnColumnAdded;
			columnSet.ColumnRemoved -= ColumnSetOnColumnRemoved;
			columnSet.ColumnWidthChanged -= OnColumnWidthChanged;
			columnSet.ColumnWidthRequestChanged -= OnColumnWidthRequestChanged;
			ColumnSetOnColumnRemoved(columnSet, columnSet.EnumerateColumns());
			columnWidthCaches.RemoveNodeType(nodeTypeId);
		}

		private void ColumnSetOnColumnAdded(TableTreeViewColumnSet<TKey> columnSet, IEnumerable<TableTreeViewColumn<TKey>> columns)
		{
			foreach (var column in columns)
			{
				if (column != null)
				{
					column.StartEditingRequest += ColumnOnStartEditingRequest;
				}
			}

			columnWidthCaches.InvalidateColumnCount(columnSet.RowTypeId);
		}

		private void ColumnSetOnColumnRemoved(TableTreeViewColumnSet<TKey> columnSet, IEnumerable<TableTreeViewColumn<TKey>> columns)
		{
			foreach (var column in columns)
			{
				if (column != null)
				{
					column.StartEditingRequest -= ColumnOnStartEditingRequest;
				}
			}

			columnWidthCaches.InvalidateColumnCount(columnSet.RowTypeId);
		}

		/// <summary>
		/// A column asks to edit the node named by a path string. The path is resolved back to a
		/// key, and editing starts on that visible cell with the current selection as the edited
		/// set and no triggering event.
		/// </summary>
		private void ColumnOnStartEditingRequest(TableTreeViewColumn<TKey> column, string nodePathString)
		{
			TableTreePath path = new TableTreePath(nodePathString);
			TKey nodeKey;
			if (Model.GetNodeKey(path, out nodeKey))
			{
				int columnIndex = GetVisibleColumnIndex(nodeKey, column);
				if (columnIndex >= 0)
				{
					Rectangle rectangle = GetCellRectangle(nodeKey, columnIndex, true);
					if (rectangle != null)
					{
						StartEditing(nodeKey, Selection, column, rectangle, null);
					}
				}
			}
		}

		/// <summary>
		/// Returns -1 when the node's type has no column set.
		/// </summary>
		protected int GetVisibleColumnIndex(TKey nodeKey, TableTreeViewColumn<TKey> column)
		{
			int nodeTypeId = GetNodeType(nodeKey);
			var columnSet = ColumnSets.Get(nodeTypeId);
			if (columnSet != null)
			{
				return columnSet.GetVisibleIndex(column);
			}

			return -1;
		}

		/// <summary>
		/// Invalidate followed by Update forces a synchronous repaint with the reset widths.
		/// </summary>
		public virtual void ResetColumnWidths(int nodeTypeId)
		{
			TableTreeViewColumnSet<TKey> columnSet;
			if (ColumnSets.TryGetSet(nodeTypeId, out columnSet))
			{
				foreach (TableTreeViewColumn<TKey> column in columnSet.EnumerateColumns())
				{
					column.ResetWidthRequest();
				}
			}

			columnWidthCaches.InvalidateRequestedSizes();

			Invalidate();
			Update();
		}

		private void OnColumnsModified(int nodeTypeId)
		{
			columnWidthCaches.InvalidateRequestedWidths(nodeTypeId);
		}

		/// <summary>
		/// Repaints synchronously when widths change, except during a paint. Painting can compute
		/// widths, and UpdateAbsoluteSizes calls EmitColumnWidthsChanged, so renderingDepth is
		/// checked to avoid forcing a nested repaint from inside OnPaint.
		/// </summary>
		private void OnColumnWidthChanged(TableTreeViewColumnSet<TKey> columnSet,
		                                  IEnumerable<TableTreeViewColumn<TKey>> columns)
		{
			if (renderingDepth == 0)
			{
				Invalidate();
				Update();
			}
		}

		/// <summary>
		/// With a master node type every cache depends on the master's widths, so all are
		/// invalidated; otherwise only the changed type's cache is. The control then queues a
		/// resize and repaints synchronously.
		/// </summary>
		private void OnColumnWidthRequestChanged(TableTreeViewColumnSet<TKey> columnSet,
		                                         IEnumerable<TableTreeViewColumn<TKey>> columns)
		{
			if (MasterNodeTypeId.HasValue)
			{
				foreach (var columnWidthCache in columnWidthCaches.EnumerateCaches())
				{
					columnWidthCache.InvalidateRequestedWidths();
				}
			}
			else
			{
				TableTreeViewColumnSet<TKey> otherColumnSet;
				TableTreeViewColumnWidthCache columnWidthCache = GetColumnWidthCacheForNodeType(columnSet.RowTypeId, out otherColumnSet);
				if (columnWidthCache != null)
				{
					columnWidthCache.InvalidateRequestedWidths();
				}
			}

			QueueResize();
			Invalidate();
			Update();
		}

		/// <summary>
		/// The cache is created on demand with the three callbacks it uses to refresh column count,
		/// requested widths and absolute widths. Null when the node's type has no column set.
		/// </summary>
		public TableTreeViewColumnWidthCache GetColumnWidthCache(TKey nodeKey)
		{
			int nodeTypeId = GetNodeType(nodeKey);
			TableTreeViewColumnSet<TKey> columnSet;
			if (ColumnSets.TryGetSet(nodeTypeId, out columnSet))
			{
				return columnWidthCaches.GetOrCreate(nodeTypeId, UpdateColumnCountHandler, UpdateColumnWidthsRequestHandler, UpdateAbsoluteSizes);
			}

			return null;
		}

		public TableTreeViewColumnWidthCache GetColumnWidthCache(TKey nodeKey, out TableTreeViewColumnSet<TKey> columnSet)
		{
			int nodeTypeId = GetNodeType(nodeKey);
			if (ColumnSets.TryGetSet(nodeTypeId, out columnSet))
			{
				return columnWidthCaches.GetOrCreate(nodeTypeId, UpdateColumnCountHandler, UpdateColumnWidthsRequestHandler, UpdateAbsoluteSizes);
			}

			columnSet = null;
			return null;
		}

		public TableTreeViewColumnWidthCache GetColumnWidthCacheForNodeType(int nodeTypeId, out TableTreeViewColumnSet<TKey> columnSet)
		{
			if (ColumnSets.TryGetSet(nodeTypeId, out columnSet))
			{
				return columnWidthCaches.GetOrCreate(nodeTypeId, UpdateColumnCountHandler, UpdateColumnWidthsRequestHandler, UpdateAbsoluteSizes);
			}

			columnSet = null;
			return null;
		}

		/// <summary>
		/// Column count callback for a cache; 0 when its node type has no column set.
		/// </summary>
		private uint UpdateColumnCountHandler(TableTreeViewColumnWidthCache columnWidthCache)
		{
			var nodeTypeId = columnWidthCache.NodeTypeId;
			TableTreeViewColumnSet<TKey> columnSet;
			if (ColumnSets.TryGetSet(nodeTypeId, out columnSet))
			{
				return (uint)columnSet.ColumnCount;
			}

			return 0;
		}

		/// <summary>
		/// Refreshes requested widths by running the full content-size traversal, which refills
		/// every cache; the size it computes is discarded.
		/// </summary>
		private bool UpdateColumnWidthsRequestHandler(TableTreeViewColumnWidthCache columnWidthCache)
		{
			System.Drawing.Size size = new System.Drawing.Size();
			GetRequestedContentSize(ref size);
			return true;
		}

		/// <summary>
		/// Turns requested widths into absolute widths for one node type at one depth. Columns with
		/// a width request get it, clamped to min/max. The remaining width is shared by weight
		/// among columns without a request, and leftover width is spread over expanding columns,
		/// with the remainder going to the last one. The first visible column also gets
		/// AdditionalFirstColumnWidth so shallower rows line up with deeper ones.
		/// </summary>
		private bool UpdateAbsoluteSizes(uint depth, TableTreeViewColumnWidthCache columnWidthCache)
		{
			TableTreeViewColumnSet<TKey> columnSet;
			if (!ColumnSets.TryGetSet(columnWidthCache.NodeTypeId, out columnSet))
			{
				return false;
			}

			if (columnSet.ColumnCount == 0)
			{
				return true;
			}

			var clientRectangle = ClientRectangle;

			uint containerWidth;
			if (MasterNodeTypeId.HasValue)
			{
				// For a non-master type, the target width is the master's total column width at
				// its maximum depth plus its content position and extra first-column width, so
				// both types' rows end at the same x.
				if (MasterNodeTypeId.Value != columnWidthCache.NodeTypeId)
				{
					// Align the columns with the ones of the master node type
					TableTreeViewColumnSet<TKey> masterColumnSet;
					TableTreeViewColumnWidthCache masterColumnWidthCache = GetColumnWidthCacheForNodeType((int)MasterNodeTypeId.Value, out masterColumnSet);

					NodePartitioningInfo masterNodePartitioningInfo = new NodePartitioningInfo();
					GetNodePartitioning((uint)clientRectangle.Width, depth, masterColumnWidthCache.MaxDepth, masterNodePartitioningInfo);

					uint[] masterColumnWidths = masterColumnWidthCache.GetAbsoluteColumnWidths(masterColumnWidthCache.MaxDepth);
					containerWidth = 0;
					foreach (uint masterColumnWidth in masterColumnWidths)
					{
						containerWidth += masterColumnWidth;
					}

					containerWidth += masterNodePartitioningInfo.ContentPosition + masterNodePartitioningInfo.AdditionalFirstColumnWidth;
				}
				else
				{
					containerWidth = (uint)clientRectangle.Width;
				}
			}
			else
			{
				containerWidth = (uint)clientRectangle.Width;
			}

			NodePartitioningInfo nodePartitioningInfo = new NodePartitioningInfo();
			GetNodePartitioning(containerWidth, depth, columnWidthCache.MaxDepth, nodePartitioningInfo);
			if (columnWidthCache.RequestedColumnWidths != null)
			{
				int width = (int)(containerWidth - nodePartitioningInfo.DepthPaddingWidth);

				uint totalWeight = 0;
				uint[] absoluteColumnWidths = columnWidthCache.GetAbsoluteColumnWidths(depth);
				uint additionalFirstColumnWidth = nodePartitioningInfo.AdditionalFirstColumnWidth;
				uint columnIndex = 0;
				foreach (TableTreeViewColumn<TKey> columnInfo in columnSet.EnumerateColumns())
				{
					if (!columnInfo.Visible)
					{
						++columnIndex;
						continue;
					}

					var columnWidth = columnWidthCache.GetRequestedWidth(columnIndex);
					// Weighting example: 300 pixels left for two unrequested columns with weights
					// 2 and 1 gives partialWith 100 and widths 200 and 100 before min/max
					// clamping.
					if (columnInfo.WidthRequest == 0)
					{
						if (columnInfo.Weight > 0)
						{
							totalWeight += columnInfo.Weight;
						}
						else
						{
							// Equal weight for all
							++totalWeight;
						}

						width -= (int)additionalFirstColumnWidth;
					}
					else
					{
						if (columnWidth > 0)
						{
							columnWidth = (int)columnInfo.ApplyMinMaxWidth((uint)columnWidth);
						}

						var nextWidth = (uint)columnWidth + additionalFirstColumnWidth;
						absoluteColumnWidths[columnIndex] = nextWidth;
						width -= (int)nextWidth;
					}

					additionalFirstColumnWidth = 0;
					++columnIndex;
				}

				if (width > 0)
				{
					float partialWith = width/(float)totalWeight;
					additionalFirstColumnWidth = nodePartitioningInfo.AdditionalFirstColumnWidth;

					columnIndex = 0;
					foreach (TableTreeViewColumn<TKey> columnInfo in columnSet.EnumerateColumns())
					{
						if (!columnInfo.Visible)
						{
							++columnIndex;
							continue;
						}

						if (columnInfo.WidthRequest == 0)
						{
							uint weight = columnInfo.Weight;
							if (weight == 0)
							{
								weight = 1;
							}

							uint weightedPartialWidth = columnInfo.ApplyMinMaxWidth((uint)(weight*partialWith));

							var nextWidth = weightedPartialWidth + additionalFirstColumnWidth;
							absoluteColumnWidths[columnIndex] = nextWidth;
							width -= (int)nextWidth;
						}

						++columnIndex;
						additionalFirstColumnWidth = 0;
					}

					// Leftover example: 10 pixels over three expanding columns gives 3 each, and
					// the last also gets the final 1, so the row fills the width exactly.
					if (width > 0)
					{
						int expandedColumns = 0;
						foreach (TableTreeViewColumn<TKey> c in columnSet.EnumerateColumns())
						{
							if (!c.Visible)
							{
								continue;
							}

							if (c.Expand || c.WidthRequest == 0)
							{
								++expandedColumns;
							}
						}

						if (expandedColumns > 0)
						{
							int additionalWidth = width/expandedColumns;

							// Distribute the extra width over the expanded columns, the rest goes to the last one.
							columnIndex = 0;
							uint? lastExpandedColumn = null;
							foreach (TableTreeViewColumn<TKey> c in columnSet.EnumerateColumns())
							{
								if (!c.Visible)
								{
									++columnIndex;
									continue;
								}

								if (c.Expand || c.WidthRequest == 0)
								{
									int partialWidth = Math.Min(additionalWidth, width);
									uint newWidth = c.ApplyMinMaxWidth(absoluteColumnWidths[columnIndex] + (uint)partialWidth);
									absoluteColumnWidths[columnIndex] = newWidth;
									width -= partialWidth;
									lastExpandedColumn = columnIndex;
								}
								++columnIndex;
							}

							if (lastExpandedColumn.HasValue)
							{
								absoluteColumnWidths[lastExpandedColumn.Value] += (uint)width;
								width = 0;
							}
						}
					}
				}
				else
				{
					additionalFirstColumnWidth = nodePartitioningInfo.AdditionalFirstColumnWidth;

					columnIndex = 0;
					foreach (TableTreeViewColumn<TKey> columnInfo in columnSet.EnumerateColumns())
					{
						if (!columnInfo.Visible)
						{
							++columnIndex;
							continue;
						}

						if (columnInfo.WidthRequest == 0)
						{
							absoluteColumnWidths[columnIndex] = columnInfo.MinWidth + additionalFirstColumnWidth;
						}

						++columnIndex;
						additionalFirstColumnWidth = 0;
					}
				}

				columnSet.EmitColumnWidthsChanged();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Splits a row into indentation plus expander on the left and content on the right.
		/// Indentation is depth × DepthPadding unless the mode is None. In ExpandFirstColumn mode,
		/// rows shallower than the deepest get the difference as extra first-column width. The
		/// expander sits at the right end of the indentation. Example: depth 1, max 3, padding 16,
		/// expander 12, width 500 give content at 28, width 472, expander at 16, extra 32.
		/// </summary>
		public void GetNodePartitioning(uint totalWidth, uint nodeDepth, uint maxNodeDepth, NodePartitioningInfo nodePartitioningInfo)
		{
			uint expanderWidth = 0;
			uint depthPadding = 0;

			if (ShowGroupExpanders)
			{
				expanderWidth = DrawStyle.GroupExpanderWidth;
			}

			switch (DrawStyle.IndentationMode)
			{
			case TableTreeViewIndentationMode.None:
				nodePartitioningInfo.AdditionalFirstColumnWidth = 0;
				break;

			case TableTreeViewIndentationMode.AllColumns:
				depthPadding = nodeDepth*DrawStyle.DepthPadding;
				nodePartitioningInfo.AdditionalFirstColumnWidth = 0;
				break;

			case TableTreeViewIndentationMode.ExpandFirstColumn:
				depthPadding = nodeDepth*DrawStyle.DepthPadding;
				if (maxNodeDepth >= nodeDepth)
				{
					nodePartitioningInfo.AdditionalFirstColumnWidth = (maxNodeDepth - nodeDepth)*DrawStyle.DepthPadding;
				}
				else
				{
					nodePartitioningInfo.AdditionalFirstColumnWidth = 0;
				}
				break;
			}

			nodePartitioningInfo.DepthPaddingPosition = 0;
			nodePartitioningInfo.DepthPaddingWidth = depthPadding + expanderWidth;

			nodePartitioningInfo.ExpanderWidth = expanderWidth;
			nodePartitioningInfo.ExpanderPosition = nodePartitioningInfo.DepthPaddingPosition + nodePartitioningInfo.DepthPaddingWidth - nodePartitioningInfo.ExpanderWidth;

			nodePartitioningInfo.ContentPosition = nodePartitioningInfo.DepthPaddingWidth;
			nodePartitioningInfo.ContentWidth = totalWidth - nodePartitioningInfo.DepthPaddingWidth;
		}

		/// <summary>
		/// Recomputes requested sizes. It resets each cache's requested widths, maximum depth and
		/// heights, runs a size visitor over the model that records widths, depths and the total
		/// height, and invalidates absolute widths of any type whose maximum depth differs from the
		/// value recorded after the reset. On an empty model, requested widths come from the
		/// columns' own requests, and an exception falls back to the client size.
		/// </summary>
		private void GetRequestedContentSize(ref System.Drawing.Size req)
		{
			try
			{
				var visitedNodeTypes = new Dictionary<int, uint>();
				var cachedMaxDepths = new Dictionary<int, uint>();
 
				// Reset cached column size widths, invalidate node types' maxDepth
				foreach (TableTreeViewColumnWidthCache columnWidthCache2 in columnWidthCaches.EnumerateCaches())
				{
					columnWidthCache2.ResetRequestedColumnWidths();
					columnWidthCache2.MaxDepth = 0;
					columnWidthCache2.RequestedMaximumNodeHeight = 0;
					columnWidthCache2.RequestedTotalHeight = 0;
					cachedMaxDepths.Add(columnWidthCache2.NodeTypeId, columnWidthCache2.MaxDepth);
				}

				var accessor = new TableTreeViewGetSizeRequestsVisitor<TKey>(this, columnWidthCaches, UpdateColumnCountHandler,
				                                                             UpdateColumnWidthsRequestHandler,
				                                                             UpdateAbsoluteSizes);

				if (!TraverseModel(accessor))
				{
					// Empty tables are the ones that are zero sized.
					foreach (var columnWidthCache in columnWidthCaches.EnumerateCaches())
					{
						var columnSet = columnSets.Get(columnWidthCache.NodeTypeId);
						if (columnSet != null)
						{
							uint i = 0;
							foreach (var column in columnSet.EnumerateColumns())
							{
								if (column.Visible)
								{
									columnWidthCache.SetRequestedWidth(i, column.WidthRequest);
								}

								++i;
							}
						}
					}
				}

				uint contentWidth = accessor.MaxNodeWidth;
				uint contentHeight = accessor.TotalHeight;

				// Reset column absolute widths if node depth has changed
				foreach (var columnWidthCache in columnWidthCaches.EnumerateCaches())
				{
					uint maxDepth;
					if (cachedMaxDepths.TryGetValue(columnWidthCache.NodeTypeId, out maxDepth))
					{
						if (maxDepth != columnWidthCache.MaxDepth)
						{
							columnWidthCaches.InvalidateAbsoluteWidths(columnWidthCache.NodeTypeId);
						}
					}
				}

				foreach (var visitedNodeType in visitedNodeTypes)
				{
					TableTreeViewColumnSet<TKey> columnSet;
					if (ColumnSets.TryGetSet(visitedNodeType.Key, out columnSet))
					{
						var columnWidthCache = columnWidthCaches.GetOrCreate(visitedNodeType.Key, UpdateColumnCountHandler, UpdateColumnWidthsRequestHandler, UpdateAbsoluteSizes);
						columnWidthCache.RequestedTotalHeight = (int)visitedNodeType.Value;
					}
				}

				req.Width = (int)contentWidth;

				// AdditionalHeight is added only for non-empty content, so an empty model requests
				// zero height.
				if (contentHeight > 0)
				{
					contentHeight += DrawStyle.AdditionalHeight;
				}

				req.Height = (int)contentHeight;
			}
			catch (Exception)
			{
				req.Width = ClientSize.Width;
				req.Height = ClientSize.Height;
			}
		}

		#endregion

		#region node model methods

		/// <summary>
		/// Resolves a key's node type from its row values through GetNodeType(object[]). The null
		/// key, a missing node or no model all map to type 0.
		/// </summary>
		public virtual int GetNodeType(TKey nodeKey)
		{
			var model = this.Model;
			object[] values;
			if (model != null && !Tables.TableModelHelper<TKey>.IsNullKey(model, nodeKey) && model.TryGetValues(nodeKey, out values))
			{
				return GetNodeType(values);
			}

			return 0;
		}

		/// <summary>
		/// Default single node type 0; overriding this lets different rows use different column
		/// sets.
		/// </summary>
		public virtual int GetNodeType(object[] nodeValues)
		{
			return 0;
		}
		#region model traversal

		/// <summary>
		/// When false, the null-key root gets no row: traversals start at its children, and depths
		/// and display indices are counted without it.
		/// </summary>
		protected virtual bool IsRootNodeVisible
		{
			get { return false; }
		}

		/// <summary>
		/// Runs a visitor under the model's read lock, either from the root row or from the root's
		/// children depending on IsRootNodeVisible. Returns false when there is no model or the
		/// model is empty; GetRequestedContentSize uses this to detect an empty table.
		/// </summary>
		private bool TraverseModel(ITableModelVisitor<TKey> visitor)
		{
			ITableTree<TKey> model = Model;
			if (model != null)
			{
				try
				{
					model.LockRead();

					if (model.Count > 0)
					{
						if (IsRootNodeVisible)
						{
							Tables.TableModelHelper<TKey>.Traverse(model, visitor);
						}
						else
						{
							Tables.TableModelHelper<TKey>.TraverseSubNodes(model, model.NullKey, visitor);
						}

						return true;
					}
				}
				finally
				{
					model.UnlockRead();
				}
			}

			return false;
		}

		#endregion

		#endregion
	}
}
