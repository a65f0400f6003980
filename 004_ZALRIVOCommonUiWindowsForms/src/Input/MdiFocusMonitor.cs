/*
 * Follows whichever MDI child of a host form is active, and tracks focus inside it by means of the
 * base FocusMonitor. Each MdiChildActivate on the host assigns the host's ActiveMdiChild to the
 * base Form property, which rebinds the base listeners and recomputes focus. When no control
 * inside a child has focus, the host form itself is reported as focused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using ZALRIVO.Common.Events;
using ZALRIVO.Common.Ui.Input;

namespace ZALRIVO.Common.Ui.WindowsForms.Input {
	public class MdiFocusMonitor : FocusMonitor {

		#region properties

		private Form mdiHostForm;
		protected Form MdiHostForm {
			get { return mdiHostForm; }
			set {
				if (value != mdiHostForm) {
					if (mdiHostForm != null) {
						mdiHostForm.MdiChildActivate -= MdiHostFormOnMdiChildActivate;
					}

					mdiHostForm = value;

					if (mdiHostForm != null) {
						mdiHostForm.MdiChildActivate += MdiHostFormOnMdiChildActivate;
					}
				}
			}
		}

		#endregion

		#region event handling

		private void MdiHostFormOnMdiChildActivate(object sender, EventArgs eventArgs) {
			Form activeMdiChild = mdiHostForm.ActiveMdiChild;
			// ActiveMdiChild is null once the last child closes; the base then detaches from all
			// forms.
			Form = activeMdiChild;
		}

		#endregion

		#region constructor (public)

		/// <summary>
		/// Passing a null form to the base means no focus is tracked until the host first raises
		/// MdiChildActivate.
		/// </summary>
		public MdiFocusMonitor(object owner, Form mdiHostForm)
				: base(owner, null, false) {
			MdiHostForm = mdiHostForm;
		}

		#endregion

		#region methods

		protected override void Dispose(bool disposing) {
			if (disposing) {
				MdiHostForm = null;
			}
			base.Dispose(disposing);
		}

		#region methods form base class FocusMonitor

		#region methods from interface IFocusMonitor

		public override Control FocusedControl {
			get { return base.FocusedControl ?? MdiHostForm; }
		}

		/// <summary>
		/// The host is appended after the base chain, so it is always the last element yielded.
		/// </summary>
		public override IEnumerable<Control> EnumerateFocusChainTopToBottom() {
			foreach (Control control in base.EnumerateFocusChainTopToBottom()) {
				yield return control;
			}

			yield return mdiHostForm;
		}

		#endregion

		protected override void OnFocusChanged(Control oldFocusedControl, Control newFocusedControl) {
			// A null new value is replaced with the host, matching the FocusedControl fallback;
			// the old value is passed through unchanged.
			base.OnFocusChanged(oldFocusedControl, newFocusedControl ?? mdiHostForm);
		}

		#endregion

		#endregion
	}
}
