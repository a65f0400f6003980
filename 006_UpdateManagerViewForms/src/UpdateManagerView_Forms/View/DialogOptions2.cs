/*
 * Builds and runs a modal options dialog that edits update-check settings held in
 * controller.Model.AppProperties: how often to check, which update categories to show, two show
 * filters, and the UI language. DoLoad does the setup: it adds layout rules between controls,
 * creates one checkbox per top-level server category, fills the controls from the properties,
 * translates each text, and only then subscribes the change handlers. Property events and control
 * events keep the two sides in step. A language change re-reads every translated text through
 * RetrieveText. DoClosed, reached on close or on application exit, detaches every handler and
 * disposes the form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using FormsLibraryAddons;
using SharedLibrary.IO;
using SharedLibrary.Tool;

namespace UpdateManagerView_Forms.View {
  public class DialogOptions2 : Form {
    #region Private fields
    // language list
    private List<CultureInfo> _cultureInfos;
    /// <summary>
    /// Position in _cultureInfos of the language shown in comboBoxLang;
    /// DoComboBoxLangSelectedIndexChanged compares against it to skip selections that do not change
    /// the language.
    /// </summary>
    private int _cultureInfoIndex;

    FormsLibraryAddons.SuspendResumeLayout _suspendResumeLayout;
    FormsLibraryAddons.DependenciesDraw _dependenciesDraw;

    /// <summary>
    /// Controls whose Tag dictionary holds, under key 0, the translation reference that
    /// RetrieveText reads back; a control leaves the list when it is disposed.
    /// </summary>
    private List<Control> _lCtrlWithText;

    // calculated
    private readonly TimeSpan _tsManual = new TimeSpan(-1);
    /// <summary>
    /// Zero means a check every time; _tsManual above is minus one tick, not minus one day, so it
    /// cannot equal any of the other three spans.
    /// </summary>
    private readonly TimeSpan _tsAlways = TimeSpan.Zero;
    private readonly TimeSpan _tsWeekly = new TimeSpan(7, 0, 0, 0);
    private readonly TimeSpan _tsMonthly = new TimeSpan(30, 0, 0, 0);

    // data
    private readonly Dictionary<int, string> _updateCheckList;

    /// <summary>
    /// Gives access to Model (properties, translations, server categories) and View (selected
    /// language, help file) for every handler.
    /// </summary>
    private UpdateManagerController controller;
    #endregion

    #region Designer fields
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label labelLang;
    private System.Windows.Forms.ComboBox comboBoxLang;
    private System.Windows.Forms.Button buttonClose;
    private System.Windows.Forms.Panel panelLabel;
    private System.Windows.Forms.GroupBox groupBoxCheck;
    private System.Windows.Forms.ComboBox comboBoxPeriodically;
    private System.Windows.Forms.GroupBox groupBoxCategory;
    private System.Windows.Forms.GroupBox groupBoxShow;
    private System.Windows.Forms.Panel panelCategory;
    private System.Windows.Forms.CheckBox checkBoxShowAccordingLicense;
    private System.Windows.Forms.CheckBox checkBoxShowUpdateOnly;
    private System.Windows.Forms.CheckBox checkBoxCategory0;
    private System.Windows.Forms.CheckBox checkBoxCategory1;
    private System.Windows.Forms.CheckBox checkBoxCategory2;
    private System.Windows.Forms.Button buttonHelp;
    #endregion

    #region Construction and Destruction
    /// <summary>
    /// DoClosed is also subscribed to the model's application-exit event, so the dialog tears
    /// itself down on that path too. In _updateCheckList only the values are read, as suffixes of
    /// translation ids; the keys are not read anywhere.
    /// </summary>
    public DialogOptions2(UpdateManagerController controller) {
      this.controller = controller;
      InitializeComponent();

      // Hello!
      Load += DoLoad;
      Shown += DoShown;
      Closed += DoClosed;
      this.controller.Model.OnApplicationExit += DoClosed;
      _lCtrlWithText = new List<Control>();
      _updateCheckList = new Dictionary<int, string> {
        {0, "Always"},
        {7, "Weekly"},
        {30, "Monthly"},
        {-1, "Manual"},
      };
    }

    /// <summary>
    /// Re-enters through Invoke when raised off the UI thread, since the application-exit event may
    /// come from another thread. Otherwise it undoes every subscription made in the constructor and
    /// DoLoad, then releases the two layout helpers and disposes the form.
    /// </summary>
    private void DoClosed(object sender, EventArgs eventArgs) {
      if (InvokeRequired) {
        Invoke(new Action(() => DoClosed(sender, eventArgs)));
      } else {
        // Bye!
        Load -= DoLoad;
        Shown -= DoShown;
        Closed -= DoClosed;
        controller.Model.OnApplicationExit -= DoClosed;

        foreach (CheckBox cb in panelCategory.Controls) {
          cb.CheckedChanged -= DoCheckBoxUpdateCategoryCheckedChanged;
        }
        controller.Model.AppProperties.ShowCategoryChanged -= DoLocalConfigCtrlShowCategoryChanged;

        checkBoxShowUpdateOnly.CheckedChanged -= DoCheckBoxShowUpdateOnlyCheckedChanged;
        controller.Model.AppProperties.ShowUpdatesOnlyChanged -= LocalConfigCtrlShowUpdatesOnlyChanged;

        checkBoxShowAccordingLicense.CheckedChanged -= DoCheckBoxShowAccordingLicenseCheckedChanged;
        controller.Model.AppProperties.ShowLicensedOnlyChanged -= LocalConfigCtrlShowLicensedOnlyChanged;

        controller.Model.AppProperties.CheckIntervalInDaysChanged -= DoAppPropertiesCheckIntervalInDaysChanged;
        comboBoxPeriodically.SelectedIndexChanged -= DoComboBoxPeriodicallySelectedIndexChanged;
        comboBoxPeriodically.KeyPress -= DoComboBoxKeyPress;

        controller.View.SelectedLangChanged -= DoSelectedLangChanged;

        comboBoxLang.SelectedIndexChanged -= DoComboBoxLangSelectedIndexChanged;
        comboBoxLang.KeyPress -= DoComboBoxKeyPress;

        KeyPress -= DoDialogOptionsKeyPress;

        // The form's own Tag is the dictionary that GetSetText(this, ...) created in DoLoad.
        foreach (var ctrl in _lCtrlWithText) {
          ctrl.Disposed -= DoControlTextDisposed;
        }
        ((Dictionary<int, object>)Tag).Clear();
        Tag = null;
        _lCtrlWithText.Clear();
        _lCtrlWithText = null;

        _dependenciesDraw.Dispose();
        _suspendResumeLayout.Dispose();

        Dispose(true);
      }
    }

    /// <summary>
    /// Order matters: layout helpers first, then categories, then the settings controls, then the
    /// texts, then the languages. Each handler is attached only after its control holds its initial
    /// value, so filling a control does not write straight back to AppProperties.
    /// </summary>
    private void DoLoad(object sender, EventArgs eventArgs) {
      _suspendResumeLayout = new SuspendResumeLayout(new Control[] {panelLabel, groupBoxCheck, groupBoxCategory, panelCategory, groupBoxShow, this});
      // DoLoad may run more than once. Any earlier rule set is released before a new one replaces
      // it.
      if (_dependenciesDraw != null) {
        _dependenciesDraw.Dispose();
      }
      _dependenciesDraw = new DependenciesDraw(new DependencyDraw[] {
        DependencyDraw.CreateDependencyDraw(
          groupBoxCategory,
          DependencyDraw.Property.Heigth,
          DependencyDraw.Action.Equal,
          DependencyDraw.Property.Heigth,
          panelCategory,
          true),
        DependencyDraw.CreateDependencyDraw(
          groupBoxShow,
          DependencyDraw.Property.Top,
          DependencyDraw.Action.Equal,
          DependencyDraw.Property.Bottom,
          groupBoxCategory,
          false),
        DependencyDraw.CreateDependencyDraw(
          panelLabel,
          DependencyDraw.Property.Top,
          DependencyDraw.Action.Equal,
          DependencyDraw.Property.Bottom,
          groupBoxShow,
          false),
        DependencyDraw.CreateDependencyDraw(
          comboBoxLang,
          DependencyDraw.Property.Top,
          DependencyDraw.Action.Equal,
          DependencyDraw.Property.Bottom,
          groupBoxShow,
          false),
        DependencyDraw.CreateDependencyDraw(
          comboBoxLang,
          DependencyDraw.Property.Left,
          DependencyDraw.Action.Equal,
          DependencyDraw.Property.Rigth,
          panelLabel,
          true),
        DependencyDraw.CreateDependencyDraw(
          comboBoxLang,
          DependencyDraw.Property.Width,
          DependencyDraw.Action.FirstSubOther,
          DependencyDraw.Property.Width,
          this,
          false,  // elements from window
          DependencyDraw.Property.Rigth,
          panelLabel,
          false),
        DependencyDraw.CreateDependencyDraw(
          buttonHelp,
          DependencyDraw.Property.Top,
          DependencyDraw.Action.Equal,
          DependencyDraw.Property.Bottom,
          comboBoxLang,
          false),
        DependencyDraw.CreateDependencyDraw(
          buttonHelp,
          DependencyDraw.Property.Left,
          DependencyDraw.Action.Equal,
          DependencyDraw.Property.Left,
          labelLang,
          false),
        DependencyDraw.CreateDependencyDraw(
          buttonClose,
          DependencyDraw.Property.Top,
          DependencyDraw.Action.Equal,
          DependencyDraw.Property.Bottom,
          comboBoxLang,
          false),
      });

      // Create checkBox's for each category
      int iCatIndex = 0;
      // Only categories with no parent (GetCategoryRefCat returns null) get a checkbox, ordered by
      // their numeric position; a position that is not an integer makes int.Parse throw here.
      foreach (var xeCategory in
        controller.Model.UpdateCtrlFromServer.SelectCategory()
          .Where(x =>
            controller.Model.UpdateCtrlFromServer.
            GetCategoryRefCat(x) == null)
            .OrderBy(s => int.Parse(
              controller.Model.UpdateCtrlFromServer.GetCategoryPosition(s)))) {
        // Boxes are named by running index, so the designer's checkBoxCategory0 to 2 are reused
        // for the first three categories and only further ones are created.
        var sTextCat = "checkBoxCategory" + iCatIndex;

        // existiert schon ?
        int idx = panelCategory.Controls.IndexOfKey(sTextCat);
        CheckBox chkCat;
        if (idx >= 0) {
          chkCat = (CheckBox)panelCategory.Controls[idx];
        } else {
        chkCat = new CheckBox {
          AutoSize = true,
          Checked = true,
          CheckState = CheckState.Checked,
          Margin = new Padding(0),
          Name = sTextCat,
          TabIndex = 0,
          UseVisualStyleBackColor = true
        };
        // Even indexes go in the left column, odd ones in the right. The row pitch is the designer
        // gap 35 - 12 = 23, so index 4 lands at Y = 12 + 23*4/2 = 58 on the left and index 5 at Y
        // = 12 + 23*4/2 = 58 at X = 140 on the right.
        if ((iCatIndex % 2) == 0) {
          // Left Coloumn
          chkCat.Location =
            new System.Drawing.Point(
              checkBoxCategory0.Location.X,
              checkBoxCategory0.Location.Y +
              (checkBoxCategory2.Location.Y - checkBoxCategory0.Location.Y) *
              iCatIndex / 2);
        } else {
          // Right Coloumn
          chkCat.Location =
            new System.Drawing.Point(
              checkBoxCategory1.Location.X,
              checkBoxCategory1.Location.Y +
              (checkBoxCategory2.Location.Y - checkBoxCategory0.Location.Y) *
              (iCatIndex - 1) / 2);
        }
        panelCategory.Controls.Add(chkCat);
        }

        // The category's reference string is parsed into key/value pairs. With a "root" entry the
        // saved setting "ShowCat" plus that value decides the check state; without one the box
        // keeps its current state.
        var dCatRef =
          KeyValueStringConverter.ConvertStringToKeyValue(
            controller.Model.UpdateCtrlFromServer.GetCategoryRefExt(
              xeCategory));
        if (dCatRef.ContainsKey("root")) {
          var keyRoot = "ShowCat" + dCatRef["root"];
          chkCat.Checked = controller.Model.AppProperties.
            GetShowCategory(keyRoot);
        }

        // make a membership
        chkCat.Tag = xeCategory;

        // Translate Text
        chkCat.Text =
          controller.Model.UpdateCtrlFromServer.GetText(
            controller.Model.UpdateCtrlFromServer.GetCategoryRefEntity((XElement)chkCat.Tag),
            Thread.CurrentThread.CurrentCulture);
        // Subscribed only after Checked was set from the saved setting, so loading does not write
        // the same setting back.
        chkCat.CheckedChanged += DoCheckBoxUpdateCategoryCheckedChanged;

        iCatIndex++;
      }


      controller.Model.AppProperties.ShowCategoryChanged += DoLocalConfigCtrlShowCategoryChanged;
      // destroy unused checkbox (are saved in settings)
      while (true) {
        // Runs on from the first unused index and removes leftover boxes with consecutive names,
        // for instance designer box 2 when the server sends only two top-level categories.
        var sTextCat = "checkBoxCategory" + iCatIndex;
        var idx = panelCategory.Controls.IndexOfKey(sTextCat);
        if (idx < 0) {
          break;
        }
        panelCategory.Controls.RemoveAt(idx);
        iCatIndex++;
      }

      // Each show filter is synced both ways. The property event updates the box, and the box
      // event writes the property. WinForms raises CheckedChanged only on a real change, so the
      // two do not loop.
      checkBoxShowUpdateOnly.Checked = controller.Model.AppProperties.ShowUpdatesOnly;
      controller.Model.AppProperties.ShowUpdatesOnlyChanged += LocalConfigCtrlShowUpdatesOnlyChanged;
      checkBoxShowUpdateOnly.CheckedChanged += DoCheckBoxShowUpdateOnlyCheckedChanged;

      checkBoxShowAccordingLicense.Checked = controller.Model.AppProperties.ShowLicensedOnly;
      controller.Model.AppProperties.ShowLicensedOnlyChanged += LocalConfigCtrlShowLicensedOnlyChanged;
      checkBoxShowAccordingLicense.CheckedChanged += DoCheckBoxShowAccordingLicenseCheckedChanged;

      // menuFirst layout
      GetSetText(this, "updateManager DialogOptions");
      // Each GetSetText call translates the control's designer text in place and records the
      // control for later language changes.
      GetSetText(groupBoxCheck, "updateManager DialogOptions.groupBoxCheck");
      // periodicaly
      comboBoxPeriodically.Tag = new List<XElement>();
      // Each _updateCheckList value is paired by position with the designer item at the same
      // index. Its translation entity is kept in comboBoxPeriodically.Tag, so the selected index
      // later maps back to an interval by the id suffix.
      int i = 0;
      foreach (var updateCheckList in _updateCheckList.Values) {
        var transRef =
          controller.Model.TextTranslate.GetSetText(
            string.Format(
              "updateManager DialogOptions.cmbPeriodically.{0}",
              updateCheckList),
            ControlLocation.GetLocation(comboBoxPeriodically),
            TextTranslations.DefaultLanguage,
            (string)comboBoxPeriodically.Items[i],
            "devel",
            Thread.CurrentThread.CurrentCulture);
        // The designer item text goes in as the default text, and the translated text replaces it
        // in the list.
        comboBoxPeriodically.Items[i++] =
            controller.Model.TextTranslate.GetTranstextText(transRef);
        ((List<XElement>)comboBoxPeriodically.Tag).Add(
          controller.Model.TextTranslate.GetTransentityFromTranstextRefEntity(transRef));
      }
      // The combo is set from the stored interval before SelectedIndexChanged is subscribed, so
      // the initial selection does not store the interval again.
      SetCheckIntervalInDaysInCombo();
      controller.Model.AppProperties.CheckIntervalInDaysChanged += DoAppPropertiesCheckIntervalInDaysChanged;
      comboBoxPeriodically.SelectedIndexChanged += DoComboBoxPeriodicallySelectedIndexChanged;
      comboBoxPeriodically.KeyPress += DoComboBoxKeyPress;

      GetSetText(groupBoxCategory, "updateManager DialogOptions.groupBoxCategory");

      GetSetText(groupBoxShow, "updateManager DialogOptions.groupBoxShow");
      GetSetText(checkBoxShowUpdateOnly, "updateManager DialogOptions.checkBoxShowNewPackage");
      GetSetText(checkBoxShowAccordingLicense, "updateManager DialogOptions.checkBoxShowAccordingLicense");

      GetSetText(labelLang, "updateManager DialogOptions.labelLang");
      // Help Button
      var transRef2 =
        controller.Model.TextTranslate.GetSetText(
          "updateManager buttonHelp",
          "UpdateManager..buttonHelp",
          TextTranslations.DefaultLanguage,
          buttonHelp.Text,
          "devel",
          Thread.CurrentThread.CurrentCulture);
      // Help and Close use fixed ids and locations instead of ControlLocation, but otherwise take
      // the same steps as GetSetText.
      buttonHelp.Text = controller.Model.TextTranslate.GetTranstextText(transRef2);
      Control ctrl = buttonHelp;
      if (ctrl.Tag == null) {
        ctrl.Tag = new Dictionary<int, object>();
      }
      ((Dictionary<int, object>)ctrl.Tag).Add(0, controller.Model.TextTranslate.GetTranstextRefEntity(transRef2));
      _lCtrlWithText.Add(ctrl);
      ctrl.Disposed += DoControlTextDisposed;
      // Close Button
      var transRef3 =
        controller.Model.TextTranslate.GetSetText(
          "updateManager buttonClose",
          "UpdateManager..buttonClose",
          TextTranslations.DefaultLanguage,
          buttonClose.Text,
          "devel",
          Thread.CurrentThread.CurrentCulture);
      buttonClose.Text = controller.Model.TextTranslate.GetTranstextText(transRef3);
      ctrl = buttonClose;
      if (ctrl.Tag == null) {
        ctrl.Tag = new Dictionary<int, object>();
      }
      ((Dictionary<int, object>)ctrl.Tag).Add(0, controller.Model.TextTranslate.GetTranstextRefEntity(transRef3));
      _lCtrlWithText.Add(ctrl);
      ctrl.Disposed += DoControlTextDisposed;

      // languages
      _cultureInfos =
        controller.
          Model.TextTranslate.GetCultureInfosFromTransLangCodes(
            controller.Model.TextTranslate.SelectTranslang()).
          Where(culture => culture.LCID != CultureInfo.InvariantCulture.LCID).
            OrderBy(culture => culture.NativeName).ToList();
      // Lists every translation language except the invariant culture, sorted by native name, with
      // the first letter upper-cased in that culture, so "français (France)" shows as "Français
      // (France)".
      comboBoxLang.Items.AddRange(_cultureInfos.Select(culture =>
        culture.NativeName.Substring(0, 1).ToUpper(culture) + culture.NativeName.Substring(1)).ToArray());
      // The language matching the thread culture's LCID is preselected without telling the view,
      // since it is already current.
      for (var iIndex = 0; iIndex < _cultureInfos.Count; iIndex++) {
        // Cultures fits with thread culture -> select this
        if (_cultureInfos[iIndex].LCID == Thread.CurrentThread.CurrentCulture.LCID) {
          comboBoxLang.SelectedIndex = iIndex;
          _cultureInfoIndex = iIndex;
          break;
        }
      }
      // If the thread culture is not offered, the first entry is selected and pushed to the view.
      // If no language exists at all, loading fails with an exception.
      if (comboBoxLang.SelectedIndex == -1) {
        // Current culture not found, use the first from the list
        if (comboBoxLang.Items.Count > 0) {
          comboBoxLang.SelectedIndex = 0;
          _cultureInfoIndex = 0;
          controller.View.SelectedLang = _cultureInfos[_cultureInfoIndex];
        } else {
          throw new Exception();
        }
      }
      // Attached only after the initial selection, so setting SelectedLang above does not trigger
      // RetrieveText during load.
      controller.View.SelectedLangChanged += DoSelectedLangChanged;
      comboBoxLang.SelectedIndexChanged += DoComboBoxLangSelectedIndexChanged;
      comboBoxLang.KeyPress += DoComboBoxKeyPress;

      // KeyPreview is set in the designer, so the form sees key presses before its child controls
      // do.
      KeyPress += DoDialogOptionsKeyPress;

      // This will change the tab order to be based on the Location
      // first top then left
      DrawTool.TabIndexReset(this, 0);
      // Focus the Close Button
      buttonClose.Select();
      // TabIndexReset has just renumbered tab stops by position, top first and then left; focus
      // starts on Close, which is both accept and cancel button.
      buttonClose.Focus();
    }

    // single text -----------------------------------------------------
    private void GetSetText(Control ctrl, string idstring) {
      // Registers the control's current text under idstring and its on-screen location, shows the
      // text resolved for the current culture, and saves the reference in Tag key 0 for
      // RetrieveText. The dictionary Add throws if the control already has a key 0, so each
      // control may pass through here only once per load.
      var transRef =
        controller.Model.TextTranslate.GetSetText(
          idstring,
          ControlLocation.GetLocation(ctrl),
          TextTranslations.DefaultLanguage,
          ctrl.Text,
          "devel",
          Thread.CurrentThread.CurrentCulture);
      ctrl.Text =
        controller.Model.TextTranslate.GetTranstextText(transRef);
      if (ctrl.Tag == null) {
        ctrl.Tag = new Dictionary<int, object>();
      }
      ((Dictionary<int, object>)ctrl.Tag).Add(0, controller.Model.TextTranslate.GetTranstextRefEntity(transRef));
      _lCtrlWithText.Add(ctrl);
      ctrl.Disposed += DoControlTextDisposed;
    }

    /// <summary>
    /// Maps the stored interval to the combo index: Always 0, Weekly 1, Monthly 2, Manual 3. Any
    /// other span, for example 14 days, is reset to Always and shown as index 0.
    /// </summary>
    private void SetCheckIntervalInDaysInCombo() {
      var interval = controller.Model.AppProperties.CheckIntervalInDays;
      var index = 0;
      if (interval == _tsManual) {
        index = 3;
      } else if (interval == _tsWeekly) {
        index = 1;
      } else if (interval == _tsMonthly) {
        index = 2;
      } else if (interval == _tsAlways) {
        // default
      } else {
        controller.Model.AppProperties.CheckIntervalInDays = _tsAlways;
      }
      comboBoxPeriodically.SelectedIndex = index;
    }

    /// <summary>
    /// Runs when the shown categories change and re-syncs the check-interval combo from
    /// AppProperties.
    /// </summary>
    private void DoLocalConfigCtrlShowCategoryChanged(object sender, PropertyChangedEventArgs e) {
      SetCheckIntervalInDaysInCombo();
    }

    private void LocalConfigCtrlShowUpdatesOnlyChanged(object sender, PropertyChangedEventArgs e) {
      checkBoxShowUpdateOnly.Checked = controller.Model.AppProperties.ShowUpdatesOnly;
    }

    private void LocalConfigCtrlShowLicensedOnlyChanged(object sender, PropertyChangedEventArgs e) {
      checkBoxShowAccordingLicense.Checked = controller.Model.AppProperties.ShowLicensedOnly;
    }

    /// <summary>
    /// Keeps _lCtrlWithText limited to live controls, so RetrieveText never writes text into a
    /// disposed control.
    /// </summary>
    private void DoControlTextDisposed(object sender, EventArgs e) {
      ((Control)sender).Disposed -= DoControlTextDisposed;
      _lCtrlWithText.Remove((Control)sender);
    }

    // must be done in action in shown, because of correct geometry of the controls
    private void DoShown(object sender, EventArgs eventArgs) {
      // Reapplies the layout rules inside a layout suspension.
      _suspendResumeLayout.SuspendLayout(_dependenciesDraw.ResetGeometries);
    }

    // called because of language changed
    private void RetrieveText() {
      // retrieve translations from definitions
      foreach (var ctrl in _lCtrlWithText) {
        // if changed, recalculate with SuspendResumeLayout => autosize
        ctrl.Text = controller.Model.TextTranslate.GetText((string)((Dictionary<int, object>)ctrl.Tag)[0], Thread.CurrentThread.CurrentCulture);
      }
      // Rebuilds the interval items from the entities saved in Tag, so their order and the index
      // mapping stay the same.
      for (var i = 0; i < comboBoxPeriodically.Items.Count; i++) {
        comboBoxPeriodically.Items[i] =
          controller.Model.TextTranslate.GetText(
            controller.Model.TextTranslate.GetTransentityId(((List<XElement>)comboBoxPeriodically.Tag)[i]), Thread.CurrentThread.CurrentCulture);
      }
      // Category boxes take their text from the server category entity in their Tag, not from the
      // translation table.
      for (var i = 0; i < panelCategory.Controls.Count; i++) {
        panelCategory.Controls[i].Text = 
            controller.Model.UpdateCtrlFromServer.GetText(
              controller.Model.UpdateCtrlFromServer.GetCategoryRefEntity((XElement)panelCategory.Controls[i].Tag), Thread.CurrentThread.CurrentCulture);
      }
      // Lets layout run once so the autosizing controls take the size of their new text, then
      // reapplies the rules that depend on those sizes.
      _suspendResumeLayout.ResumeAndResuspendLayoutOnce();
      _dependenciesDraw.ResetGeometries();
    }

    #endregion

    #region Events
    /// <summary>
    /// Character 27 is Escape; it closes the dialog with Cancel and marks the key as handled.
    /// </summary>
    private void DoDialogOptionsKeyPress(object sender, KeyPressEventArgs e) {
      if (e.KeyChar == 27) {
        DialogResult = DialogResult.Cancel;
        e.Handled = true;
      }
    }

    /// <summary>
    /// Wired to both the Help button and the form's help request; it does nothing when no help file
    /// exists.
    /// </summary>
    private void DoButtonHelpClick(object sender, EventArgs e) {
      var fileHelp = controller.View.GetHelpFile();
      if (fileHelp != null && fileHelp.Exists) {
        SharedLibrary.IO.Help.ShowHelpTopic(fileHelp.Uri.AbsoluteUri, "Options");
      }
    }

    private void DoComboBoxKeyPress(object sender, KeyPressEventArgs args) {
      var combo = ((ComboBox)sender);
      // Go to the next source starting with the char pressed
      var next = (combo.SelectedIndex + 1) % combo.Items.Count;
      // Searches forward from the item after the current one, wrapping around, for an item whose
      // first letter matches the key, ignoring case. With four items and index 1 selected, it
      // tries 2, 3, 0 and stops back at 1 if none match.
      while (next != combo.SelectedIndex &&
        char.ToLower(((string)combo.Items[next])[0]) != char.ToLower(args.KeyChar)) {
        next = (next + 1) % combo.Items.Count;
      }
      combo.SelectedIndex = next;
      args.Handled = true;
    }

    private void DoAppPropertiesCheckIntervalInDaysChanged(object sender, PropertyChangedEventArgs e) {
      SetCheckIntervalInDaysInCombo();
    }

    /// <summary>
    /// Chooses the interval from the suffix of the selected item's translation id, which is built
    /// in DoLoad from the _updateCheckList value.
    /// </summary>
    private void DoComboBoxPeriodicallySelectedIndexChanged(object sender, EventArgs e) {
      var transentityidstring = 
        controller.Model.TextTranslate.GetTransentityIdstring(((List<XElement>)comboBoxPeriodically.Tag)
          [comboBoxPeriodically.SelectedIndex]);
      if (transentityidstring.EndsWith("Always")) {
        controller.Model.AppProperties.CheckIntervalInDays = _tsAlways;
      } else if (transentityidstring.EndsWith("Weekly")) {
        controller.Model.AppProperties.CheckIntervalInDays = _tsWeekly;
      } else if (transentityidstring.EndsWith("Monthly")) {
        controller.Model.AppProperties.CheckIntervalInDays = _tsMonthly;
      } else if (transentityidstring.EndsWith("Manual")) {
        controller.Model.AppProperties.CheckIntervalInDays = _tsManual;
      }
    }

    /// <summary>
    /// Writes the box state to the "ShowCat" plus root setting, the same key DoLoad read. A
    /// category with no "root" entry is not saved.
    /// </summary>
    private void DoCheckBoxUpdateCategoryCheckedChanged(object sender, EventArgs e) {
      var chkCat = sender as CheckBox;
      var xeCategory = (XElement)chkCat.Tag;
      var dCatRef = KeyValueStringConverter.ConvertStringToKeyValue(controller.Model.
          UpdateCtrlFromServer.GetCategoryRefExt(xeCategory));
      if (dCatRef.ContainsKey("root")) {
        var keyRoot = "ShowCat" + dCatRef["root"];
        controller.Model.AppProperties.SetShowCategories(keyRoot, chkCat.Checked);
      }
    }

    /// <summary>
    /// Copies the box state into AppProperties, whose change event then reaches
    /// LocalConfigCtrlShowUpdatesOnlyChanged, where setting the same value raises nothing.
    /// </summary>
    private void DoCheckBoxShowUpdateOnlyCheckedChanged(object sender, EventArgs e) {
      controller.Model.AppProperties.ShowUpdatesOnly = checkBoxShowUpdateOnly.Checked;
    }

    private void DoCheckBoxShowAccordingLicenseCheckedChanged(object sender, EventArgs e) {
      controller.Model.AppProperties.ShowLicensedOnly = checkBoxShowAccordingLicense.Checked;
    }

    /// <summary>
    /// Changes the view's language from the combo selection and stores the new index before setting
    /// it.
    /// </summary>
    private void DoComboBoxLangSelectedIndexChanged(object sender, EventArgs eventArgs) {
      // Skips a selection equal to the stored index, such as one set in code to match the current
      // language.
      if (_cultureInfoIndex == comboBoxLang.SelectedIndex) {
        return;
      }
      // Changes the language inside a layout suspension; DoSelectedLangChanged then does the
      // re-translation when the view reports the change.
      _suspendResumeLayout.SuspendLayout(() => {
        _cultureInfoIndex = comboBoxLang.SelectedIndex;
        controller.View.SelectedLang = _cultureInfos[_cultureInfoIndex];
      });
    }

    /// <summary>
    /// Re-reads every text for the new language with layout suspended, so the controls are laid out
    /// once.
    /// </summary>
    private void DoSelectedLangChanged(object sender, PropertyChangedEventArgs args) {
      _suspendResumeLayout.SuspendLayout(RetrieveText);
    }
    #endregion

    /// <summary>
    /// Disposes the designer component container before the base form.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. Every TabIndex is 0 because DoLoad renumbers tab order by position; Close
    /// gives DialogResult OK and is both accept and cancel button.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DialogOptions2));
      this.labelLang = new System.Windows.Forms.Label();
      this.comboBoxLang = new System.Windows.Forms.ComboBox();
      this.buttonClose = new System.Windows.Forms.Button();
      this.panelLabel = new System.Windows.Forms.Panel();
      this.groupBoxCheck = new System.Windows.Forms.GroupBox();
      this.comboBoxPeriodically = new System.Windows.Forms.ComboBox();
      this.groupBoxCategory = new System.Windows.Forms.GroupBox();
      this.panelCategory = new System.Windows.Forms.Panel();
      this.checkBoxCategory0 = new System.Windows.Forms.CheckBox();
      this.checkBoxCategory1 = new System.Windows.Forms.CheckBox();
      this.checkBoxCategory2 = new System.Windows.Forms.CheckBox();
      this.groupBoxShow = new System.Windows.Forms.GroupBox();
      this.checkBoxShowAccordingLicense = new System.Windows.Forms.CheckBox();
      this.checkBoxShowUpdateOnly = new System.Windows.Forms.CheckBox();
      this.buttonHelp = new System.Windows.Forms.Button();
      this.panelLabel.SuspendLayout();
      this.groupBoxCheck.SuspendLayout();
      this.groupBoxCategory.SuspendLayout();
      this.panelCategory.SuspendLayout();
      this.groupBoxShow.SuspendLayout();
      this.SuspendLayout();
      // 
      // labelLang
      // 
      this.labelLang.AutoSize = true;
      this.labelLang.Location = new System.Drawing.Point(3, 3);
      this.labelLang.Name = "labelLang";
      this.labelLang.Size = new System.Drawing.Size(55, 13);
      this.labelLang.TabIndex = 0;
      this.labelLang.Text = "Language";
      // 
      // comboBoxLang
      // 
      this.comboBoxLang.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.comboBoxLang.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxLang.FormattingEnabled = true;
      this.comboBoxLang.Location = new System.Drawing.Point(106, 243);
      this.comboBoxLang.Name = "comboBoxLang";
      this.comboBoxLang.Size = new System.Drawing.Size(174, 21);
      this.comboBoxLang.TabIndex = 0;
      // 
      // buttonClose
      // 
      this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.buttonClose.AutoSize = true;
      this.buttonClose.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonClose.Location = new System.Drawing.Point(205, 276);
      this.buttonClose.MinimumSize = new System.Drawing.Size(75, 0);
      this.buttonClose.Name = "buttonClose";
      this.buttonClose.Size = new System.Drawing.Size(75, 23);
      this.buttonClose.TabIndex = 0;
      this.buttonClose.Text = "Close";
      this.buttonClose.UseVisualStyleBackColor = true;
      // 
      // panelLabel
      // 
      this.panelLabel.AutoSize = true;
      this.panelLabel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.panelLabel.Controls.Add(this.labelLang);
      this.panelLabel.Location = new System.Drawing.Point(15, 243);
      this.panelLabel.MinimumSize = new System.Drawing.Size(88, 0);
      this.panelLabel.Name = "panelLabel";
      this.panelLabel.Padding = new System.Windows.Forms.Padding(0, 0, 6, 0);
      this.panelLabel.Size = new System.Drawing.Size(88, 16);
      this.panelLabel.TabIndex = 0;
      // 
      // groupBoxCheck
      // 
      this.groupBoxCheck.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBoxCheck.Controls.Add(this.comboBoxPeriodically);
      this.groupBoxCheck.Location = new System.Drawing.Point(12, 12);
      this.groupBoxCheck.Margin = new System.Windows.Forms.Padding(6);
      this.groupBoxCheck.Name = "groupBoxCheck";
      this.groupBoxCheck.Padding = new System.Windows.Forms.Padding(6);
      this.groupBoxCheck.Size = new System.Drawing.Size(268, 55);
      this.groupBoxCheck.TabIndex = 0;
      this.groupBoxCheck.TabStop = false;
      this.groupBoxCheck.Text = "Check for updates";
      // 
      // comboBoxPeriodically
      // 
      this.comboBoxPeriodically.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.comboBoxPeriodically.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxPeriodically.FormattingEnabled = true;
      this.comboBoxPeriodically.ImeMode = System.Windows.Forms.ImeMode.NoControl;
      this.comboBoxPeriodically.Items.AddRange(new object[] {
            "At each PG5 start",
            "Once a week",
            "Once a month",
            "At Update Manager start"});
      this.comboBoxPeriodically.Location = new System.Drawing.Point(12, 22);
      this.comboBoxPeriodically.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
      this.comboBoxPeriodically.Name = "comboBoxPeriodically";
      this.comboBoxPeriodically.Size = new System.Drawing.Size(244, 21);
      this.comboBoxPeriodically.TabIndex = 0;
      // 
      // groupBoxCategory
      // 
      this.groupBoxCategory.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBoxCategory.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.groupBoxCategory.Controls.Add(this.panelCategory);
      this.groupBoxCategory.Location = new System.Drawing.Point(12, 79);
      this.groupBoxCategory.Margin = new System.Windows.Forms.Padding(6);
      this.groupBoxCategory.Name = "groupBoxCategory";
      this.groupBoxCategory.Padding = new System.Windows.Forms.Padding(0);
      this.groupBoxCategory.Size = new System.Drawing.Size(268, 71);
      this.groupBoxCategory.TabIndex = 0;
      this.groupBoxCategory.TabStop = false;
      this.groupBoxCategory.Text = "Update category";
      // 
      // panelCategory
      // 
      this.panelCategory.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panelCategory.AutoSize = true;
      this.panelCategory.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.panelCategory.BackColor = System.Drawing.Color.Transparent;
      this.panelCategory.Controls.Add(this.checkBoxCategory0);
      this.panelCategory.Controls.Add(this.checkBoxCategory1);
      this.panelCategory.Controls.Add(this.checkBoxCategory2);
      this.panelCategory.Location = new System.Drawing.Point(0, 12);
      this.panelCategory.Margin = new System.Windows.Forms.Padding(0);
      this.panelCategory.Name = "panelCategory";
      this.panelCategory.Size = new System.Drawing.Size(205, 52);
      this.panelCategory.TabIndex = 0;
      // 
      // checkBoxCategory0
      // 
      this.checkBoxCategory0.AutoSize = true;
      this.checkBoxCategory0.Checked = true;
      this.checkBoxCategory0.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxCategory0.Location = new System.Drawing.Point(12, 12);
      this.checkBoxCategory0.Margin = new System.Windows.Forms.Padding(0);
      this.checkBoxCategory0.Name = "checkBoxCategory0";
      this.checkBoxCategory0.Size = new System.Drawing.Size(83, 17);
      this.checkBoxCategory0.TabIndex = 0;
      this.checkBoxCategory0.Text = "Applications";
      this.checkBoxCategory0.UseVisualStyleBackColor = true;
      // 
      // checkBoxCategory1
      // 
      this.checkBoxCategory1.AutoSize = true;
      this.checkBoxCategory1.Checked = true;
      this.checkBoxCategory1.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxCategory1.Location = new System.Drawing.Point(140, 12);
      this.checkBoxCategory1.Margin = new System.Windows.Forms.Padding(0);
      this.checkBoxCategory1.Name = "checkBoxCategory1";
      this.checkBoxCategory1.Size = new System.Drawing.Size(65, 17);
      this.checkBoxCategory1.TabIndex = 0;
      this.checkBoxCategory1.Text = "Libraries";
      this.checkBoxCategory1.UseVisualStyleBackColor = true;
      // 
      // checkBoxCategory2
      // 
      this.checkBoxCategory2.AutoSize = true;
      this.checkBoxCategory2.Checked = true;
      this.checkBoxCategory2.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxCategory2.Location = new System.Drawing.Point(12, 35);
      this.checkBoxCategory2.Margin = new System.Windows.Forms.Padding(0);
      this.checkBoxCategory2.Name = "checkBoxCategory2";
      this.checkBoxCategory2.Size = new System.Drawing.Size(68, 17);
      this.checkBoxCategory2.TabIndex = 0;
      this.checkBoxCategory2.Text = "Firmware";
      this.checkBoxCategory2.UseVisualStyleBackColor = true;
      // 
      // groupBoxShow
      // 
      this.groupBoxShow.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBoxShow.Controls.Add(this.checkBoxShowAccordingLicense);
      this.groupBoxShow.Controls.Add(this.checkBoxShowUpdateOnly);
      this.groupBoxShow.Location = new System.Drawing.Point(12, 162);
      this.groupBoxShow.Margin = new System.Windows.Forms.Padding(6);
      this.groupBoxShow.Name = "groupBoxShow";
      this.groupBoxShow.Padding = new System.Windows.Forms.Padding(6);
      this.groupBoxShow.Size = new System.Drawing.Size(268, 72);
      this.groupBoxShow.TabIndex = 0;
      this.groupBoxShow.TabStop = false;
      this.groupBoxShow.Text = "Show package";
      // 
      // checkBoxShowAccordingLicense
      // 
      this.checkBoxShowAccordingLicense.AutoSize = true;
      this.checkBoxShowAccordingLicense.Location = new System.Drawing.Point(12, 48);
      this.checkBoxShowAccordingLicense.Margin = new System.Windows.Forms.Padding(0);
      this.checkBoxShowAccordingLicense.Name = "checkBoxShowAccordingLicense";
      this.checkBoxShowAccordingLicense.Size = new System.Drawing.Size(152, 17);
      this.checkBoxShowAccordingLicense.TabIndex = 0;
      this.checkBoxShowAccordingLicense.Text = "According the PG5 license";
      this.checkBoxShowAccordingLicense.UseVisualStyleBackColor = true;
      // 
      // checkBoxShowUpdateOnly
      // 
      this.checkBoxShowUpdateOnly.AutoSize = true;
      this.checkBoxShowUpdateOnly.Checked = true;
      this.checkBoxShowUpdateOnly.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxShowUpdateOnly.Location = new System.Drawing.Point(12, 24);
      this.checkBoxShowUpdateOnly.Margin = new System.Windows.Forms.Padding(0);
      this.checkBoxShowUpdateOnly.Name = "checkBoxShowUpdateOnly";
      this.checkBoxShowUpdateOnly.Size = new System.Drawing.Size(152, 17);
      this.checkBoxShowUpdateOnly.TabIndex = 0;
      this.checkBoxShowUpdateOnly.Text = "Show Only Updates/News";
      this.checkBoxShowUpdateOnly.UseVisualStyleBackColor = true;
      // 
      // buttonHelp
      // 
      this.buttonHelp.AutoSize = true;
      this.buttonHelp.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.buttonHelp.Location = new System.Drawing.Point(15, 276);
      this.buttonHelp.MinimumSize = new System.Drawing.Size(75, 0);
      this.buttonHelp.Name = "buttonHelp";
      this.buttonHelp.Size = new System.Drawing.Size(75, 23);
      this.buttonHelp.TabIndex = 0;
      this.buttonHelp.Text = "Help";
      this.buttonHelp.UseVisualStyleBackColor = true;
      this.buttonHelp.Click += new System.EventHandler(this.DoButtonHelpClick);
      // 
      // DialogOptions2
      // 
      this.AcceptButton = this.buttonClose;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSize = true;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.CancelButton = this.buttonClose;
      this.ClientSize = new System.Drawing.Size(292, 314);
      this.ControlBox = false;
      this.Controls.Add(this.buttonHelp);
      this.Controls.Add(this.groupBoxCategory);
      this.Controls.Add(this.groupBoxCheck);
      this.Controls.Add(this.buttonClose);
      this.Controls.Add(this.comboBoxLang);
      this.Controls.Add(this.groupBoxShow);
      this.Controls.Add(this.panelLabel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.HelpButton = true;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.KeyPreview = true;
      this.Name = "DialogOptions";
      this.Padding = new System.Windows.Forms.Padding(12);
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Options";
      this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.DoButtonHelpClick);
      this.panelLabel.ResumeLayout(false);
      this.panelLabel.PerformLayout();
      this.groupBoxCheck.ResumeLayout(false);
      this.groupBoxCategory.ResumeLayout(false);
      this.groupBoxCategory.PerformLayout();
      this.panelCategory.ResumeLayout(false);
      this.panelCategory.PerformLayout();
      this.groupBoxShow.ResumeLayout(false);
      this.groupBoxShow.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
  }
}
