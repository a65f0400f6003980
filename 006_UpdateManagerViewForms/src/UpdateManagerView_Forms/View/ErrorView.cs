/*
 * Hosts an ErrorTreeView under a toolbar with an "Errors" label and a Clear button. The error
 * tree, product tree and controller are kept in fields and forwarded to whichever tree view is
 * attached. This lets them be set before or after the view exists. Activating a row raises
 * ErrorActivated with that row's ErrorEntry. Clear empties the error tree.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZALRIVO.Common.Tables;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView;

namespace UpdateManagerView_Forms.View
{
  public class ErrorView : UserControl
  {
    private IMutableTableTree<uint> errorTree;
    private ITableTree<uint> productTree;
    private UpdateManagerController controller;

    public IMutableTableTree<uint> ErrorTree
    {
      get
      {
        return errorTree;
      }
      set
      {
        // If no view is attached yet, the stored tree is applied when ErrorTreeView is assigned.
        if (value != errorTree)
        {
          errorTree = value;

          if (errorTreeView != null)
            errorTreeView.Model = errorTree;
        }
      }
    }

    public ITableTree<uint> ProductTree
    {
      get
      {
        return productTree;
      }
      set
      {
        if (value != productTree)
        {
          productTree = value;

          if (errorTreeView != null)
            errorTreeView.Products = productTree;
        }
      }
    }

    public UpdateManagerController Controller
    {
      get { return controller; }
      set
      {
        if (value != controller)
        {
          controller = value;

          if (errorTreeView != null)
            errorTreeView.Controller = controller;
        }
      }
    }

    private ErrorTreeView errorTreeView;

    public ErrorTreeView ErrorTreeView
    {
      get
      {
        return errorTreeView;
      }
      set
      {
        if (value != errorTreeView)
        {
          // The old view is unsubscribed and stripped of its products, controller and model.
          // Clearing Controller also removes its language-change subscription.
          if (errorTreeView != null)
          {
            errorTreeView.NodeActivated -= ErrorTreeViewOnNodeActivated;
            errorTreeView.Products = null;
            errorTreeView.Controller = null;
            errorTreeView.Model = null;
          }

          errorTreeView = value;

          if (errorTreeView != null)
          {
            errorTreeView.Products = productTree;
            errorTreeView.Controller = controller;
            errorTreeView.Model = errorTree;
            errorTreeView.NodeActivated += ErrorTreeViewOnNodeActivated;
          }
        }
      }
    }

    public event Action<ErrorEntry> ErrorActivated;

    private void ErrorTreeViewOnNodeActivated(object sender, uint nodeKey)
    {
      // The handler is copied to a local, so an unsubscribe between the check and the call cannot
      // leave it null. No lookup happens without subscribers, and values that are not an
      // ErrorEntry are ignored.
      var handler = ErrorActivated;

      if (handler != null)
      {
        var error = errorTree.GetValue(nodeKey, 0) as ErrorEntry;

        if (error != null)
          handler(error);
      }
    }

    public ErrorView()
    {
      InitializeComponent();

      // Assigned through the property so the stored trees and controller are wired into the new
      // view.
      ErrorTreeView = new ErrorTreeView
        {
          Dock = DockStyle.Fill,
          Location = new Point(0, 0),
          Name = "errorTreeView",
          Size = new Size(501, 253),
          TabIndex = 0
        };

      var columnHeader = new TableTreeViewHeader<uint>(ErrorTreeView)
        {
          Dock = DockStyle.Top,
          Height = 23
        };

      // The Fill view is added before the Top header. WinForms docks the last-added control first,
      // so the header takes the top strip and the view fills the rest.
      contentPanel.Controls.Add(ErrorTreeView);
      contentPanel.Controls.Add(columnHeader);
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorView));
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
      this.clearButton = new System.Windows.Forms.ToolStripButton();
      this.contentPanel = new System.Windows.Forms.Panel();
      this.separatorPanel = new System.Windows.Forms.Panel();
      this.toolStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // toolStrip1
      // 
      this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.clearButton});
      this.toolStrip1.Location = new System.Drawing.Point(0, 0);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size(499, 25);
      this.toolStrip1.TabIndex = 0;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // toolStripLabel1
      // 
      this.toolStripLabel1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
      this.toolStripLabel1.Name = "toolStripLabel1";
      this.toolStripLabel1.Size = new System.Drawing.Size(40, 22);
      this.toolStripLabel1.Text = "Errors";
      // 
      // clearButton
      // 
      this.clearButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.clearButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.clearButton.Image = ((System.Drawing.Image)(resources.GetObject("clearButton.Image")));
      this.clearButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.clearButton.Name = "clearButton";
      this.clearButton.Size = new System.Drawing.Size(38, 22);
      this.clearButton.Text = "Clear";
      this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
      // 
      // contentPanel
      // 
      this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.contentPanel.Location = new System.Drawing.Point(0, 25);
      this.contentPanel.Name = "contentPanel";
      this.contentPanel.Size = new System.Drawing.Size(499, 226);
      this.contentPanel.TabIndex = 1;
      // 
      // separatorPanel
      // 
      this.separatorPanel.BackColor = System.Drawing.SystemColors.WindowText;
      this.separatorPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.separatorPanel.Location = new System.Drawing.Point(0, 25);
      this.separatorPanel.Name = "separatorPanel";
      this.separatorPanel.Size = new System.Drawing.Size(499, 1);
      this.separatorPanel.TabIndex = 2;
      // 
      // ErrorView
      // 
      this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.Controls.Add(this.separatorPanel);
      this.Controls.Add(this.contentPanel);
      this.Controls.Add(this.toolStrip1);
      this.Name = "ErrorView";
      this.Size = new System.Drawing.Size(499, 251);
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    private ToolStrip toolStrip1;
    private ToolStripLabel toolStripLabel1;
    private ToolStripButton clearButton;
    private Panel contentPanel;
    private Panel separatorPanel;

    private void clearButton_Click(object sender, EventArgs e)
    {
      // Clears the model shared with the tree view, so the listed entries go away.
      errorTree.Clear();
    }
  }
}
