/*
 * Windows Forms dialog that lets the user pick one directory from a list of candidate UriInfo
 * entries and returns it through DirectoryResult. The constructor fills the combo box from the
 * candidates, and Load translates the texts through the controller's model and sets up the layout
 * dependencies that Shown then applies. DoClosed detaches every handler, including the model's
 * application-exit event, then either marks a modal dialog as cancelled or disposes a modeless
 * one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using FormsLibraryAddons;
using SharedLibrary;
using SharedLibrary.IO;
using Control = System.Windows.Forms.Control;


namespace UpdateManagerView_Forms.View
{
  public class DialogPg5DirectoryRequest2 : Form
  {
    private UpdateManagerController                     controller;
    /// <summary>
    /// Combo items are added in the same order as this list, so a combo index is also an index
    /// here.
    /// </summary>
    private readonly List<UriInfo>                      _uriCandidats;
    private FormsLibraryAddons.SuspendResumeLayout      _suspendResumeLayout;
    private FormsLibraryAddons.DependenciesDraw         _dependenciesDraw;

    private System.ComponentModel.IContainer components;
    private ComboBox                         comboBoxDirectory;
    private Button                           buttonOk;
    private Label                            labelMessage;
    private Button                           buttonCancel;

    public UriInfo DirectoryResult
    {
      // With an empty candidate list SelectedIndex is -1, and indexing the list with -1 throws.
      get { return _uriCandidats[comboBoxDirectory.SelectedIndex]; }        
    }

    public DialogPg5DirectoryRequest2(UpdateManagerController controller, List<UriInfo> uriCandidats)
    {
      this.controller = controller;
      InitializeComponent();
      Load += DoLoad;
      Shown += DoShown;
      Closed   += DoClosed;
      // The model's exit event may be raised off the UI thread, so DoClosed marshals itself
      // through Invoke.
      this.controller.Model.OnApplicationExit += DoClosed;

      _uriCandidats = uriCandidats;
      comboBoxDirectory.Items.AddRange(_uriCandidats.Select(u => u.FullName).ToArray());
      // Preselects the last candidate: with three entries the index is 2.
      comboBoxDirectory.SelectedIndex = comboBoxDirectory.Items.Count - 1;

    }

    private void DoClosed(object sender, EventArgs eventArgs)
    {
      if (InvokeRequired)
      {
        Invoke(new Action(() => DoClosed(sender, eventArgs)));
        return;
      }

      // Removing the model subscription stops the model from holding this form and from calling
      // DoClosed again.
      Load             -= DoLoad;
      Shown            -= DoShown;
      Closed           -= DoClosed;
      controller.Model.OnApplicationExit -= DoClosed;
      if (Modal)
      {
        // A modal dialog is left to its caller to dispose once the result has been read.
        if (DialogResult == DialogResult.None)
        {
          DialogResult = DialogResult.Cancel;
        }
      }
      else
      {
        Dispose(true);
      }
    }

    private void DoLoad(object sender, EventArgs eventArgs)
    {
      _suspendResumeLayout = new FormsLibraryAddons.SuspendResumeLayout(this);

      // Load can run more than once, so any earlier dependency set is disposed before it is
      // replaced.
      if (_dependenciesDraw != null)
      {
        _dependenciesDraw.Dispose();
      }
      // Ties the form's width to the combo box's width, and Cancel's right edge to OK's left edge.
      // DoShown applies both.
      _dependenciesDraw = new DependenciesDraw(
        DependencyDraw.CreateDependencyDraw(this,             DependencyDraw.Property.Width, DependencyDraw.Action.Equal, DependencyDraw.Property.Width, comboBoxDirectory, false),
        DependencyDraw.CreateDependencyDraw(buttonCancel, DependencyDraw.Property.Rigth, DependencyDraw.Action.Equal, DependencyDraw.Property.Left, buttonOk, false)
      );


      GetSetText(this, "updateManager DialogPg5DirectoryRequest");
      GetSetText(labelMessage, "updateManager DialogPg5DirectoryRequest.labelLang");

      var xButtonCancel = controller.Model.TextTranslate.GetSetText("updateManager buttonCancel", "UpdateManager..buttonCancel", TextTranslations.DefaultLanguage, buttonCancel.Text, "devel", Thread.CurrentThread.CurrentCulture);
      buttonCancel.Text = controller.Model.TextTranslate.GetTranstextText(xButtonCancel);
      if (buttonCancel.Tag == null)
      {
        buttonCancel.Tag = new Dictionary<Int32, Object>();
      }
      (buttonCancel.Tag as Dictionary<Int32, Object>).Add(0, controller.Model.TextTranslate.GetTranstextRefEntity(xButtonCancel));

      var xButtonOk = controller.Model.TextTranslate.GetSetText("updateManager buttonOk", "UpdateManager..buttonOk", TextTranslations.DefaultLanguage, buttonOk.Text, "devel", Thread.CurrentThread.CurrentCulture);
      buttonOk.Text = controller.Model.TextTranslate.GetTranstextText(xButtonOk);
      if (buttonOk.Tag == null)
      {
        buttonOk.Tag = new Dictionary<Int32, Object>();
      }
      (buttonOk.Tag as Dictionary<Int32, Object>).Add(0, controller.Model.TextTranslate.GetTranstextRefEntity(xButtonOk));

      //-----comboboxWith
      foreach (var item in comboBoxDirectory.Items)
      {
        // A throwaway Label gives each item's preferred text width. The combo only grows: an item
        // needing 350 px widens the 290 px combo to 350.
        var label = new Label{Text = (string)item};
        if (comboBoxDirectory.Width < label.PreferredWidth)
        {
          comboBoxDirectory.Size = new Size(label.PreferredWidth, comboBoxDirectory.Size.Height);
        }
      }

      DrawTool.TabIndexReset(this, 0);
    }


    /// <summary>
    /// Registers the control's current text under the id and the control's location, shows the
    /// translated text, and stores the reference in Tag slot 0.
    /// </summary>
    void GetSetText(Control ctrl, string idstring)
    {
      var xtext = controller.Model.TextTranslate.GetSetText(idstring, ControlLocation.GetLocation(ctrl), TextTranslations.DefaultLanguage, ctrl.Text, "devel", Thread.CurrentThread.CurrentCulture);
      ctrl.Text = controller.Model.TextTranslate.GetTranstextText(xtext);
      if (ctrl.Tag == null)
      {
        ctrl.Tag = new Dictionary<Int32, Object>();
      }
      (ctrl.Tag as Dictionary<Int32, Object>).Add(0, controller.Model.TextTranslate.GetTranstextRefEntity(xtext));
    }


    private void DoShown(object sender, EventArgs eventArgs)
    {
      // Resisize Form
      _suspendResumeLayout.SuspendLayout(() => _dependenciesDraw.ResetGeometries());
      // Pumps pending messages so the resized layout is painted right away.
      Application.DoEvents();
    }

    private void DoDialogPg5DirectoryRequestKeyPress(object sender, KeyPressEventArgs e)
    {
      // Character 27 is Escape. With KeyPreview set, the form sees it before any child control,
      // and setting DialogResult closes a modal dialog.
      if (e.KeyChar == 27)
      {
        this.DialogResult = DialogResult.Cancel;
        e.Handled         = true;
      }
    }

    private void DoComboBoxDirectoryKeyPress(object sender, KeyPressEventArgs e)
    {
      // Swallows every typed character so the user can only pick from the list, not type a path.
      e.Handled = true;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Minimum and maximum heights are both 161, so the user can only resize the form's width.
    /// </summary>
    private void InitializeComponent()
    {
      var resources = new System.ComponentModel.ComponentResourceManager(typeof(DialogPg5DirectoryRequest2));
      comboBoxDirectory = new ComboBox();
      buttonOk          = new Button();
      labelMessage      = new Label();
      buttonCancel      = new Button();
      SuspendLayout();

      comboBoxDirectory.Anchor            = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      comboBoxDirectory.FormattingEnabled = true;
      comboBoxDirectory.Location          = new Point(12, 67);
      comboBoxDirectory.Name              = "comboBoxDirectory";
      comboBoxDirectory.Size              = new Size(290, 21);
      comboBoxDirectory.TabIndex          = 0;
      comboBoxDirectory.KeyPress         += DoComboBoxDirectoryKeyPress;

      buttonOk.Anchor                  = AnchorStyles.Top | AnchorStyles.Right;
      buttonOk.AutoSize                = true;
      buttonOk.AutoSizeMode            = AutoSizeMode.GrowAndShrink;
      buttonOk.DialogResult            = DialogResult.OK;
      buttonOk.Location                = new Point(146, 101);
      buttonOk.MinimumSize             = new Size(75, 0);
      buttonOk.Name                    = "buttonOk";
      buttonOk.Size                    = new Size(75, 23);
      buttonOk.TabIndex                = 0;
      buttonOk.Text                    = "OK";
      buttonOk.UseVisualStyleBackColor = true;

      labelMessage.Anchor   = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      labelMessage.Location = new Point(18, 18);
      labelMessage.Name     = "labelMessage";
      labelMessage.Size     = new Size(280, 39);
      labelMessage.TabIndex = 0;
      labelMessage.Text     = "Update Manager has found several installation directories. Please select the desired directory.";

      buttonCancel.Anchor                  = AnchorStyles.Top | AnchorStyles.Right;
      buttonCancel.AutoSize                = true;
      buttonCancel.AutoSizeMode            = AutoSizeMode.GrowAndShrink;
      buttonCancel.DialogResult            = DialogResult.Cancel;
      buttonCancel.Location                = new Point(227, 101);
      buttonCancel.MinimumSize             = new Size(75, 0);
      buttonCancel.Name                    = "buttonCancel";
      buttonCancel.Size                    = new Size(75, 23);
      buttonCancel.TabIndex                = 0;
      buttonCancel.Text                    = "Cancel";
      buttonCancel.UseVisualStyleBackColor = true;

      AcceptButton        = buttonOk;
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode       = AutoScaleMode.Font;
      ClientSize          = new Size(314, 136);
      ControlBox          = false;
      Controls.Add(buttonCancel);
      Controls.Add(labelMessage);
      Controls.Add(buttonOk);
      Controls.Add(comboBoxDirectory);
      FormBorderStyle     = FormBorderStyle.FixedSingle;
      Icon                = (Icon)resources.GetObject("$this.Icon");
      KeyPreview          = true;
      MaximumSize         = new Size(3840, 161);
      MinimumSize         = new Size(306, 161);
      Name                = "DialogPg5DirectoryRequest";
      StartPosition       = FormStartPosition.CenterParent;
      Text                = "PG5 Application Directory";
      KeyPress           += DoDialogPg5DirectoryRequestKeyPress;
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
