/*
 * Shows update products grouped under categories in a checkable table tree and keeps their check
 * state consistent. The value in column 0 of each node decides its type: category rows get one
 * bold name column, and product rows get name, status, version, severity and size columns. Each
 * column has a handler that reads the model as the row is drawn. Product check boxes, the header
 * check box and row activation all write Product.Checked, and UpdateGlobalCheckedState recomputes
 * the header box from the products. A separate renderer tints the rows for which the supplied
 * error function returns true.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Tables;
using ZALRIVO.Common.Ui;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.Rendering;

namespace UpdateManagerView_Forms
{
	public class ProductTableTreeViewRenderer : TableTreeViewRenderer<uint>
	{
		/// <summary>
		/// Asked once per node key while drawing; true makes the row red-tinted.
		/// </summary>
		private readonly Func<uint, bool> hasErrorFunc;

		public ProductTableTreeViewRenderer( TableTreeView<uint> tableTreeView, Func<uint, bool> hasErrorFunc ) : base(tableTreeView)
		{
			this.hasErrorFunc = hasErrorFunc;
		}

		public override void DrawNodeBackground( ZALRIVO.Common.Ui.IRenderContext context, TableTreeViewNodeInfo<uint> nodeInfo, ZALRIVO.Common.Ui.IRectangle rowRectangle, ZALRIVO.Common.Ui.IRectangle nodeRectangle, CellRendererState rendererState, out ZALRIVO.Common.Ui.Color3b backgroundColor )
		{
			// The base call draws the normal background first and may leave backgroundColor null,
			// so the tint below supplies its own base color in that case.
			base.DrawNodeBackground(context, nodeInfo, rowRectangle, nodeRectangle, rendererState, out backgroundColor);

			if ( hasErrorFunc(nodeInfo.Key) )
			{
				if ( backgroundColor == null )
				{
					backgroundColor = GetBackgroundColor(rendererState, CellRendererMode.Render);
				}

				// Blends the row color with red at weight 0.35 and fills the whole row rectangle
				// with the result.
				var errorColorTinted = backgroundColor.Blend(ZALRIVO.Common.Ui.Color3b.Red, 0.35);

				context.SetColor(errorColorTinted);
				context.FillRectangle(rowRectangle);
			}
		}
	}

	public class ProductTableTreeView : TableTreeView<uint>
	{
		/// <summary>
		/// These ids key the column sets built in the constructor and are the values GetNodeType
		/// returns, so the two must stay in step.
		/// </summary>
		public const int CategoryNodeTypeId = 0;
		public const int ProductNodeTypeId = 1;

		private UpdateManagerController controller;
		/// <summary>
		/// Null when no controller is set; the status and severity handlers then fall back to the
		/// enum names.
		/// </summary>
		public TextTranslations TextTranslations { get { return this.Controller == null ? null : this.Controller.TextTranslations; } }

		private System.Drawing.Font boldFont;
		private TableTreeViewColumn<uint> productNameColumn;

		private UpdateManagerController Controller
		{
			get
			{
				return this.controller;
			}
			set
			{
				// Skipping an unchanged assignment keeps the language handler from being attached
				// twice; the old controller is detached so that it stops repainting this view.
				if ( value != this.controller )
				{
					if ( this.controller != null )
					{
						this.controller.ViewLanguageChanged -= ControllerOnViewLanguageChanged;
					}

					this.controller = value;
					if ( this.controller != null )
					{
						this.controller.ViewLanguageChanged += ControllerOnViewLanguageChanged;
					}
				}
			}
		}

		private void ControllerOnViewLanguageChanged()
		{
			// Cell texts are looked up on every draw, so a repaint is enough to show the new
			// language.
			this.Invalidate();
		}

		private void ModelOnNodesModified( ITableModel<uint> model, IEnumerable<uint> nodeKeys )
		{
			UpdateGlobalCheckedState();
		}

		/// <summary>
		/// The header check box is recomputed before the base class handles the added nodes.
		/// </summary>
		protected override void ModelOnNodesAdded( object sender, TableModelNodeEventArgs<uint> e )
		{
			UpdateGlobalCheckedState();
			base.ModelOnNodesAdded(sender, e);
		}

		private void ModelOnNodesRemoved( ITableModel<uint> model, IEnumerable<uint> nodeKeys, IEnumerable<object[]> nodeValues )
		{
			UpdateGlobalCheckedState();
		}

		/// <summary>
		/// Created on first use from the current Font and then cached; OnFontChanged disposes it so
		/// that the next access rebuilds it from the new font.
		/// </summary>
		private System.Drawing.Font BoldFont
		{
			get
			{
				if ( boldFont != null )
				{
					return boldFont;
				}

				boldFont = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold);

				return boldFont;
			}
		}

		protected override void OnFontChanged( EventArgs e )
		{
			if ( boldFont != null )
			{
				boldFont.Dispose();
				boldFont = null;
			}
			base.OnFontChanged(e);
		}

		/// <summary>
		/// hasErrorFunc goes to the row renderer; the controller supplies translations and the
		/// repaint on language change.
		/// </summary>
		public ProductTableTreeView( UpdateManagerController controller, Func<uint, bool> hasErrorFunc )
		{
			this.Controller = controller;

			Renderer = new ProductTableTreeViewRenderer(this, hasErrorFunc);

			EmptyMessage = "No data available";

			ResetUserActionForUnselectedItems = false;

			// Category rows use only this set, which holds a single left-aligned name column.
			TableTreeViewColumnSet<uint> categoryColumns = ColumnSets.CreateSet(CategoryNodeTypeId);

			CellRendererText categoryNameCellRenderer = new CellRendererText
			{
				Xalign = 0,
				Yalign = 0.5f
			};

			categoryColumns.AddColumn("Name", categoryNameCellRenderer, UpdateCategoryNameCellHandler);

			TableTreeViewColumnSet<uint> productColumns = ColumnSets.CreateSet(ProductNodeTypeId);

			var productNameCellRenderer = new CellRendererCheckableText<uint>
			{
				Xpad = 2,
				Ypad = 2,
				Xalign = 0f,
				Yalign = 0.5f,
				EllipsizeMode = EllipsizeMode.End
			};
			// One renderer instance serves every product row, so the update handlers must set all
			// of its state for each row.
			productNameCellRenderer.Toggled += ProductNameCellRendererOnToggled;
			productNameColumn = productColumns.AddColumn("Name", 0, productNameCellRenderer, UpdateProductNameCellHandler);
			productNameColumn.Flags = productNameColumn.Flags | TreeListViewColumnFlags.Resizable;
			productNameColumn.Weight = 2;
			// The header name cell carries the select-all check box; its Toggled event drives
			// OnToggled.
			productNameColumn.HeaderCellRenderer = new CellRendererCheckableText<uint>
			{
				Xpad = 2,
				Ypad = 2,
				Xalign = 0f,
				Yalign = 0.5f,
				Text = "Name",
				Color = System.Drawing.Color.Black,
				CheckBoxVisible = true,
				EllipsizeMode = EllipsizeMode.End
			};
			( ( CellRendererCheckableText<uint> )productNameColumn.HeaderCellRenderer ).Toggled += OnToggled;

			// Status cells show either a progress value or the translated status;
			// UpdateProductStatusCellHandler chooses which.
			var productStatusRenderer = new UpdateManagerView_Forms.UI.CellRenderers.CellRendererStatusAndProgress
			{
				Xpad = 2,
				Ypad = 2,
				Xalign = 0f,
				Yalign = 0.5f,
				EllipsizeMode = EllipsizeMode.End
			};

			var productStatusColumn = productColumns.AddColumn("Status", 0, productStatusRenderer, UpdateProductStatusCellHandler);
			productStatusColumn.Flags = productStatusColumn.Flags | TreeListViewColumnFlags.Resizable;
			productStatusColumn.HeaderCellRenderer = new CellRendererText
			{
				Xpad = 2,
				Ypad = 2,
				Xalign = 0f,
				Yalign = 0.5f,
				Text = "Status",
				Color = System.Drawing.Color.Black,
				EllipsizeMode = EllipsizeMode.End
			};

			// Version, severity and size are right-aligned (Xalign 1), unlike name and status.
			var productVersionRenderer = new CellRendererText
			{
				Xpad = 2,
				Ypad = 2,
				Xalign = 1f,
				Yalign = 0.5f,
				EllipsizeMode = EllipsizeMode.End
			};

			var productVersionColumn = productColumns.AddColumn("Version", 0, productVersionRenderer, UpdateProductVersionCellHandler);
			productVersionColumn.Flags = productVersionColumn.Flags | TreeListViewColumnFlags.Resizable;
			productVersionColumn.HeaderCellRenderer = new CellRendererText
			{
				Xpad = 2,
				Ypad = 2,
				Xalign = 1f,
				Yalign = 0.5f,
				Text = "Version",
				Color = System.Drawing.Color.Black,
				EllipsizeMode = EllipsizeMode.End
			};

			var productSeverityRenderer = new CellRendererText
			{
				Xpad = 2,
				Ypad = 2,
				Xalign = 1f,
				Yalign = 0.5f,
				EllipsizeMode = EllipsizeMode.End
			};

			var productSeverityColumn = productColumns.AddColumn("Severity", 0, productSeverityRenderer, UpdateProductSeverityCellHandler);
			productSeverityColumn.Flags = productSeverityColumn.Flags | TreeListViewColumnFlags.Resizable;
			productSeverityColumn.HeaderCellRenderer = new CellRendererText
			{
				Xpad = 2,
				Ypad = 2,
				Xalign = 1f,
				Yalign = 0.5f,
				Text = "Severity",
				Color = System.Drawing.Color.Black,
				EllipsizeMode = EllipsizeMode.End
			};

			var productSizeRenderer = new CellRendererText
			{
				Xpad = 2,
				Ypad = 2,
				Xalign = 1f,
				Yalign = 0.5f,
				EllipsizeMode = EllipsizeMode.End
			};

			var productSizeColumn = productColumns.AddColumn("Size", 0, productSizeRenderer, UpdateProductSizeCellHandler);
			productSizeColumn.Flags = productSizeColumn.Flags | TreeListViewColumnFlags.Resizable;
			productSizeColumn.HeaderCellRenderer = new CellRendererText
			{
				Xpad = 2,
				Ypad = 2,
				Xalign = 1f,
				Yalign = 0.5f,
				Text = "Size",
				Color = System.Drawing.Color.Black,
				EllipsizeMode = EllipsizeMode.End
			};

			DrawStyle.IndentationMode = TableTreeViewIndentationMode.IndentRecursive;
			DrawStyle.FixedNodeHeight = 20;

			Selection.Mode = SelectionMode.Multi;

			ColumnSelection.Mode = TableTreeViewCellSelectionMode.None;

			// Newly selected nodes are scrolled into view through SelectionOnModified.
			Selection.Modified += SelectionOnModified;
			ActivationMode = TableTreeViewActivationMode.Update;
		}

		/// <summary>
		/// Sets every product in the tree to the header box's new state. Only products that changed
		/// and have an update available are collected for repaint and for the modified event.
		/// Example: the header is checked while A (update, unchecked), B (update, checked) and C
		/// (Actual, unchecked) exist; A and C become checked, and only A is reported.
		/// </summary>
		private void OnToggled( object sender, CellRendererEventArgs e )
		{
			var changedNodeList = new HashSet<uint>();

			bool isChecked = ( ( CellRendererCheckableText<uint> )sender ).Checked;

			// Walks every key from the root down, so products under every category are reached.
			foreach ( var nodeKey in TableTreeHelper.EnumerateKeysRecursiveRootToLeaves(Model, Model.NullKey) )
			{
				var product = Model.GetValue(nodeKey, 0) as Product;
				if ( product != null )
				{
					if ( product.Checked != isChecked )
					{
						product.Checked = isChecked;
						if ( product.IsUpdateAvailable )
						{
							changedNodeList.Add(nodeKey);
						}
					}
				}
			}

			foreach ( var nodeKey in changedNodeList )
			{
				this.InvalidateNode(nodeKey);
			}

			// Emitted once for the whole batch rather than once per node.
			Model.EmitNodesModified(changedNodeList);
		}

		/// <summary>
		/// Scrolls to the bounding box of all newly selected node rectangles; updated and removed
		/// keys are ignored. Example: the rectangles (0,20,100,20) and (0,60,100,20) give minX 0,
		/// minY 20, maxX 100 and maxY 80, so the request is (0,20,100,60).
		/// </summary>
		private void SelectionOnModified( IEnumerable<uint> addedNodeKeys, IEnumerable<uint> updatedNodeKeys, IEnumerable<uint> removedNodeKeys )
		{
			int minX = int.MaxValue;
			int minY = int.MaxValue;
			int maxX = int.MinValue;
			int maxY = int.MinValue;

			if ( addedNodeKeys != null )
			{
				foreach ( var addedNodeKey in addedNodeKeys )
				{
					var nodeRectangle = GetNodeRectangle(addedNodeKey);
					if ( nodeRectangle != null )
					{
						minX = Math.Min(minX, nodeRectangle.X);
						minY = Math.Min(minY, nodeRectangle.Y);

						maxX = ( int )Math.Max(maxX, nodeRectangle.X + nodeRectangle.Width);
						maxY = ( int )Math.Max(maxY, nodeRectangle.Y + nodeRectangle.Height);
					}
				}
				// If no added node had a rectangle, the bounds stay at MaxValue/MinValue and no
				// request is sent.
				if ( minX <= maxX && minY <= maxY )
				{
					EmitScrollToRectangleRequest(new System.Drawing.Rectangle(minX, minY, maxX - minX, maxY - minY));
				}
			}
		}

		/// <summary>
		/// Counts only products with an available update, because only those show a check box; with
		/// no model both counts stay 0.
		/// </summary>
		private void GetCheckedState( out uint checkedCount, out uint uncheckedCount )
		{
			checkedCount = uncheckedCount = 0;

			var model = Model;
			if ( model != null )
			{
				foreach ( var nodeKey in TableTreeHelper.EnumerateKeysRecursiveRootToLeaves(model, model.NullKey) )
				{
					var product = model.GetValue(nodeKey, 0) as Product;
					if ( product != null && product.IsUpdateAvailable )
					{
						if ( product.Checked )
						{
							checkedCount++;
						}
						else
						{
							uncheckedCount++;
						}
					}
				}
			}
		}

		/// <summary>
		/// The header box is checked only when at least one available product exists and none of
		/// them is unchecked. Examples: 3 checked and 0 unchecked gives true; 3 and 1 gives false;
		/// 0 and 0 gives false.
		/// </summary>
		private void UpdateGlobalCheckedState()
		{
			uint checkedCount;
			uint uncheckedCount;
			GetCheckedState(out checkedCount, out uncheckedCount);

			if ( checkedCount + uncheckedCount > 0 )
			{
				if ( uncheckedCount > 0 )
				{
					( ( CellRendererCheckableText<uint> )productNameColumn.HeaderCellRenderer ).Checked = false;
				}
				else
				{
					( ( CellRendererCheckableText<uint> )productNameColumn.HeaderCellRenderer ).Checked = true;
				}
			}
			else
			{
				( ( CellRendererCheckableText<uint> )productNameColumn.HeaderCellRenderer ).Checked = false;
			}
		}

		/// <summary>
		/// Handles one product check box. It resolves the clicked node from its path, stores the
		/// new state, refreshes the header box and reports the node as modified. Nothing happens if
		/// the path does not map to a node or the node holds no product.
		/// </summary>
		private void ProductNameCellRendererOnToggled( object sender,
			CellRendererEventArgs e )
		{
			uint nodeKey;
			if ( Model.GetNodeKey(new TableTreePath(e.NodePath), out nodeKey) )
			{
				var product = Model.GetValue(nodeKey, 0) as Product;
				if ( product != null )
				{
					product.Checked = ( ( CellRendererCheckableText<uint> )sender ).Checked;

					UpdateGlobalCheckedState();

					Model.EmitNodesModified(new[] { nodeKey });
				}
			}
		}

		private void UpdateCategoryNameCellHandler( TableTreeViewColumn<uint> column, ICellRenderer cellRenderer, TableTreeViewNodeInfo<uint> nodeInfo, ITableModel<uint> model, uint nodeKey )
		{
			var cellRendererText = ( CellRendererText )cellRenderer;
			var category = model.GetValue(nodeKey, 0) as Category;
			if ( category != null )
			{
				// The name is looked up by translation id in the current thread culture at draw
				// time, which is why a language change needs only a repaint.
				cellRendererText.Text = controller.Model.GetText(category.NameTranslationEntityId, System.Threading.Thread.CurrentThread.CurrentCulture);
				cellRendererText.Font = BoldFont;
			}
			else
			{
				cellRendererText.Text = string.Empty;
			}
		}

		private void UpdateProductNameCellHandler( TableTreeViewColumn<uint> column, ICellRenderer cellRenderer, TableTreeViewNodeInfo<uint> nodeInfo, ITableModel<uint> model, uint nodeKey )
		{
			var cellRendererText = ( CellRendererCheckableText<uint> )cellRenderer;
			var product = model.GetValue(nodeKey, 0) as Product;
			if ( product != null )
			{
				cellRendererText.Text = Controller.Model.GetText(product.NameTranslationEntityId, System.Threading.Thread.CurrentThread.CurrentCulture);
				// Rows whose status is Actual get no check box, which matches the counts in
				// GetCheckedState.
				cellRendererText.CheckBoxVisible = product.IsUpdateAvailable;
				cellRendererText.Checked = product.Checked;
			}
			else
			{
				cellRendererText.Text = string.Empty;
				cellRendererText.CheckBoxVisible = false;
				cellRendererText.Checked = false;
			}
		}

		private void UpdateProductStatusCellHandler( TableTreeViewColumn<uint> column, ICellRenderer cellRenderer, TableTreeViewNodeInfo<uint> nodeInfo, ITableModel<uint> model, uint nodeKey )
		{
			var cellRendererStatusProgress = ( UpdateManagerView_Forms.UI.CellRenderers.CellRendererStatusAndProgress )cellRenderer;
			// Column 1 may hold a ProgressInfo; when it does, it takes priority over the product
			// status and the method returns early.
			var values = model.GetValues(nodeKey);

			if ( values.Length > 1 )
			{
				var progressInfo = values[1] as ProgressInfo;
				if ( progressInfo != null )
				{
					cellRendererStatusProgress.Color = null;
					cellRendererStatusProgress.ProgressName = progressInfo.Name;
					cellRendererStatusProgress.Progress = progressInfo.Progress;
					return;
				}
			}

			{
				var product = values[0] as Product;
				if ( product != null )
				{
					// Clearing the progress fields matters because the shared renderer may still
					// hold values from a row that was drawn with progress.
					cellRendererStatusProgress.ProgressName = null;
					cellRendererStatusProgress.Progress = 0;

					// Uses the translated status text when a controller is set, otherwise the enum
					// name.
					if ( this.TextTranslations != null )
					{
						cellRendererStatusProgress.Text = this.TextTranslations.GetDisplayString(product.Status);
					}
					else
					{
						cellRendererStatusProgress.Text = product.Status.ToString();
					}
				}
				else
				{
					cellRendererStatusProgress.Text = string.Empty;
				}
			}
		}

		private void UpdateProductVersionCellHandler( TableTreeViewColumn<uint> column, ICellRenderer cellRenderer, TableTreeViewNodeInfo<uint> nodeInfo, ITableModel<uint> model, uint nodeKey )
		{
			var cellRendererText = ( CellRendererText )cellRenderer;
			var product = model.GetValue(nodeKey, 0) as Product;
			if ( product != null )
			{
				cellRendererText.Text = product.Version;
			}
			else
			{
				cellRendererText.Text = string.Empty;
			}
		}

		private void UpdateProductSeverityCellHandler( TableTreeViewColumn<uint> column, ICellRenderer cellRenderer, TableTreeViewNodeInfo<uint> nodeInfo, ITableModel<uint> model, uint nodeKey )
		{
			var cellRendererText = ( CellRendererText )cellRenderer;
			var product = model.GetValue(nodeKey, 0) as Product;
			if ( product != null )
			{
				if ( this.TextTranslations != null )
				{
					cellRendererText.Text = this.TextTranslations.GetSeverityDisplayString(product.Severity);
				}
				else
				{
					cellRendererText.Text = product.Severity.ToString();
				}
			}
			else
			{
				cellRendererText.Text = string.Empty;
			}
		}

		private void UpdateProductSizeCellHandler( TableTreeViewColumn<uint> column, ICellRenderer cellRenderer, TableTreeViewNodeInfo<uint> nodeInfo, ITableModel<uint> model, uint nodeKey )
		{
			var cellRendererText = ( CellRendererText )cellRenderer;
			var product = model.GetValue(nodeKey, 0) as Product;
			if ( product != null )
			{
				long fileSize;
				// FileSize is text. If it parses as a long with NumberStyles.Any in the current
				// culture, it is shown through ByteSize.ToDisplayString; otherwise the raw text is
				// shown unchanged. For example, "1048576" is formatted, while "unknown" appears as
				// is.
				if ( long.TryParse(product.FileSize, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out fileSize) )
				{
					cellRendererText.Text = ByteSize.ToDisplayString(fileSize);
				}
				else
				{
					cellRendererText.Text = product.FileSize;
				}
			}
			else
			{
				cellRendererText.Text = string.Empty;
			}
		}

		/// <summary>
		/// Maps the value in column 0 to a column set id: Category gives 0, Product gives 1, and
		/// anything else gets the base default.
		/// </summary>
		public override int GetNodeType( uint nodeKey )
		{
			object value = Model.GetValue(nodeKey, 0);
			if ( value is Category )
			{
				return CategoryNodeTypeId;
			}
			if ( value is Product )
			{
				return ProductNodeTypeId;
			}
			return base.GetNodeType(nodeKey);
		}

		/// <summary>
		/// Only product nodes can be selected; a missing model, an unknown key or a category row
		/// returns false.
		/// </summary>
		protected override bool CanSelectNode( uint nodeKey )
		{
			object value;
			return Model != null && Model.TryGetValue(nodeKey, 0, out value) && ( value is Product );
		}

		/// <summary>
		/// The same product-only rule applies to selection made by the user.
		/// </summary>
		protected override bool CanUserSelectNode( uint nodeKey )
		{
			object value;
			return Model != null && Model.TryGetValue(nodeKey, 0, out value) && ( value is Product );
		}

		/// <summary>
		/// Activation flips the check state of a product with an available update and repaints its
		/// row; the base handler runs in every case.
		/// </summary>
		public override void OnActivate( uint nodeKey )
		{
			var model = Model;
			if ( model != null )
			{
				var product = model.GetValue(nodeKey, 0) as Product;
				if ( product != null && product.IsUpdateAvailable )
				{
					product.Checked = !product.Checked;
					InvalidateNode(nodeKey);
				}
			}
			base.OnActivate(nodeKey);
		}
	}
}
