/*
 * Shows a list of error entries as a three-column table tree: a severity icon, a product name and
 * the message. Every cell callback reads an ErrorEntry from column 0 of the row model. The product
 * column uses the entry's NodeKey to look up a row in a separate product tree. It then translates
 * that product's name through the controller's model in the current thread culture. Assigning
 * Products, or a language change raised by the controller, invalidates the view so the cells are
 * drawn again.
 */
using System.Drawing;
using ZALRIVO.Common.Tables;
using ZALRIVO.Common.Ui;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers;
using ZALRIVO.Common.Ui.WindowsForms.Resources;

namespace UpdateManagerView_Forms.View
{
  /// <summary>
  /// Values are set only by the constructor. NodeKey is a key into the product tree, not into the
  /// tree that holds the entries.
  /// </summary>
  public class ErrorEntry
  {
    public ErrorType Type { get; private set; }
    public uint NodeKey { get; private set; }
    public string Message { get; private set; }

    public ErrorEntry(ErrorType type, uint nodeKey, string message)
    {
      Type = type;
      NodeKey = nodeKey;
      Message = message;
    }
  }

  public class ErrorTreeView : TableTreeView<uint>
  {
    public static Image InfoIcon;
    public static Image WarningIcon;
    public static Image ErrorIcon;

    /// <summary>
    /// The icons are loaded once for the type and shared by every ErrorTreeView instance.
    /// </summary>
    static ErrorTreeView()
    {
      InfoIcon = ResourceHelper.LoadImageResource(typeof(ErrorTreeView), "log_info.png");
      WarningIcon = ResourceHelper.LoadImageResource(typeof(ErrorTreeView), "log_warning.png");
      ErrorIcon = ResourceHelper.LoadImageResource(typeof(ErrorTreeView), "log_error.png");
    }

    private UpdateManagerController controller;

    public UpdateManagerController Controller
    {
      get { return controller; }
      // Moves the language-change subscription from the old controller to the new one. The
      // equality check stops the same controller from being subscribed twice.
      set
      {
        if (controller != value)
        {
          if (controller != null)
            controller.ViewLanguageChanged -= ControllerOnViewLanguageChanged;

          controller = value;

          if (controller != null)
            controller.ViewLanguageChanged += ControllerOnViewLanguageChanged;
        }
      }
    }

    /// <summary>
    /// Repainting re-runs the product cell callback, which picks up names in the new language.
    /// </summary>
    private void ControllerOnViewLanguageChanged()
    {
      Invalidate();
    }

    private ITableTree<uint> products;

    public ITableTree<uint> Products
    {
      get
      {
        return products;
      }
      set
      {
        // Invalidate so the product column is redrawn against the new tree.
        products = value;
        Invalidate();
      }
    }

    public ErrorTreeView()
    {
      // The icon column is 25 wide. The product and error columns get width 0 and weights 2 and 7,
      // which sizes them relative to each other.
      TableTreeViewColumnSet<uint> columnSet = ColumnSets.CreateSet(0);
      columnSet.AddColumn(string.Empty, 25, new CellRendererImage { Mode = CellRendererMode.Inert }, UpdateTypeIconCell);
      TableTreeViewColumn<uint> productColumn = columnSet.AddColumn("Product", 0, new CellRendererText { EllipsizeMode = EllipsizeMode.End, Mode = CellRendererMode.Inert }, UpdateProductCell);
      productColumn.Weight = 2;
      // The product column carries the expander, so expand and collapse controls are drawn there.
      productColumn.Flags |= TreeListViewColumnFlags.Expander;
      columnSet.AddColumn("Error", 0, new CellRendererText { EllipsizeMode = EllipsizeMode.End, Mode = CellRendererMode.Inert }, UpdateMessageCell).Weight = 7;

      DrawStyle.GridColor = Color3b.DarkGray;
      DrawStyle.GridStyle = LineStyle.None;
      DrawStyle.HorizontalGridWidth = 1;
      DrawStyle.VerticalGridWidth = 1;
      ActivationMode = TableTreeViewActivationMode.Client;
      Selection.Mode = SelectionMode.Blend;
      Selection.ExtendedMode = ExtendedSelectionMode.Row;
      ColumnSelection.Mode = TableTreeViewCellSelectionMode.None;
    }

    private void UpdateTypeIconCell(TableTreeViewColumn<uint> column, ICellRenderer cellRenderer, TableTreeViewNodeInfo<uint> nodeInfo,
      ITableModel<uint> model, uint nodeKey)
    {
      var r = (CellRendererImage)cellRenderer;
      // The model is expected to hold an ErrorEntry at column 0 for each row; the cast throws
      // otherwise.
      var error = (ErrorEntry)model.GetValue(nodeKey, 0);

      switch (error.Type)
      {
      case ErrorType.Info:
        r.Image = InfoIcon;
        break;
      case ErrorType.Warning:
        r.Image = WarningIcon;
        break;
      case ErrorType.Error:
        r.Image = ErrorIcon;
        break;
      // Any ErrorType without a matching case gets no icon.
      default:
        r.Image = null;
        break;
      }
    }

    private void UpdateMessageCell(TableTreeViewColumn<uint> column, ICellRenderer cellRenderer, TableTreeViewNodeInfo<uint> nodeInfo,
      ITableModel<uint> model, uint nodeKey)
    {
      var textRenderer = (CellRendererText)cellRenderer;
      var error = (ErrorEntry)model.GetValue(nodeKey, 0);

      textRenderer.Text = error.Message;
    }

    private void UpdateProductCell(TableTreeViewColumn<uint> column, ICellRenderer cellRenderer, TableTreeViewNodeInfo<uint> nodeInfo,
      ITableModel<uint> model, uint nodeKey)
    {
      var textRenderer = (CellRendererText)cellRenderer;
      var error = (ErrorEntry)model.GetValue(nodeKey, 0);
      ITableTree<uint> productTree = Products;
      // A missing product tree, or a value that is not a Product, yields null and an empty cell.
      var product = productTree?.GetValue(error.NodeKey, 0) as Product;

      if (product != null)
      {
        textRenderer.Text = Controller.Model.GetText(product.NameTranslationEntityId, System.Threading.Thread.CurrentThread.CurrentCulture);
      }
      else
      {
        textRenderer.Text = string.Empty;
      }
    }
  }
}
