/*
 * Keeps track of the focused control within one Form and raises FocusChanged when it changes. The
 * Form setter subscribes Activated, Deactivate, MdiChildActivate and Disposed, then runs Update
 * synchronously. Those events, and LostFocus, Leave or Disposed on tracked controls, call
 * Invalidate, which posts Update to the form with BeginInvoke. Update rebuilds the chain from the
 * deepest active control up to the form, moves the LostFocus and Leave listeners to match, sets
 * valid, and assigns FocusedControl, which fires the event.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZALRIVO.Common.Events;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Ui.Input;

namespace ZALRIVO.Common.Ui.WindowsForms.Input {
	public class FocusMonitor : AbstractExtendedDisposable, IFocusMonitor<Control> {

		#region fields

		private readonly bool supportMdi;
		private Control focusedControl;
		/// <summary>
		/// Starts false, so Invalidate does nothing until the first Update has run; a null form in
		/// the constructor leaves it false. Invalidate never resets it.
		/// </summary>
		private bool valid;
		private List<Control> activeControlChain = new List<Control>();
		private Form form;

		#endregion

		#region events

		public event EventHandler<ValueChangedEventArgs<Control>> FocusChanged;

		#endregion

		#region constructor (public)

		public FocusMonitor(object owner, Form form, bool supportMdi = false) {
			Owner = owner;

			Form = form;
			
			this.supportMdi = supportMdi;
		}

		#endregion

		#region methods

		protected override void Dispose(bool disposing) {
			if (disposing) {
				FocusedControl = null;

				Form = null;

				FocusedControl = null;
			}
		}

		#region methods from interface IFocusMonitor

		public object Owner { get; private set; }

		public void DisposeIfOwner(object owner) {
			if (owner == Owner) {
				Dispose();
			}
		}

		public virtual Control FocusedControl {
			get { return focusedControl; }

			// Moves the LostFocus and Disposed subscriptions from the previous focused control to
			// the new one before raising FocusChanged.
			private set {
				if (value != focusedControl) {
					if (focusedControl != null) {
						focusedControl.LostFocus -= FocusedControlOnLostFocus;
						focusedControl.Disposed -= FocusedControlOnDisposed;
					}

					Control formerFocusedControl = focusedControl;

					focusedControl = value;

					if (focusedControl != null) {
						focusedControl.LostFocus += FocusedControlOnLostFocus;
						focusedControl.Disposed += FocusedControlOnDisposed;
					}

					// fire event
					OnFocusChanged(formerFocusedControl, focusedControl);
				}
			}
		}

		protected virtual void OnFocusChanged(Control oldFocusedControl, Control newFocusedControl) {
			EventHandler<ValueChangedEventArgs<Control>> handler = FocusChanged;
			if (handler != null) handler(this, new ValueChangedEventArgs<Control>(oldFocusedControl, newFocusedControl));
		}

		public virtual IEnumerable<Control> EnumerateFocusChainTopToBottom() {
			// yields the controls in the oposite order of FindActiveControl() method

			for (Control focusedControl = FocusedControl; focusedControl != null; focusedControl = focusedControl.Parent) {
				yield return focusedControl;
			}
		}

		#endregion

		/// <summary>
		/// Walks Parent upward from the deepest active control, adding each control and stopping
		/// after the form itself. The result is ordered bottom to top; for example, a TextBox in a
		/// GroupBox gives [TextBox, GroupBox, form], and the TextBox is returned.
		/// </summary>
		private static Control FindActiveControl(Form form, List<Control> activeControlChain, bool supportMdi) {
			Control activeControlRecursive = UiHelper.GetActiveControlRecursive(form, supportMdi);
			for (Control control = activeControlRecursive; control != null; control = control.Parent) {
				activeControlChain.Add(control);
				if (control == form) {
					break;
				}
			}

			return activeControlRecursive;
		}

		private void Update() {
			var formerControlChain = new List<Control>();

			Control newFocusedControl = FindActiveControl(Form, formerControlChain, supportMdi);
			List<Control> oldList;
			HashSet<Control> newList;
			if (EnumeratorHelper.GetEnumerableDeltas(activeControlChain, formerControlChain, out oldList, out newList)) {
				foreach (Control control in newList) {
					control.LostFocus -= FocusedControlOnLostFocus;
					control.Leave -= ActiveControlOnLeave;
				}

				foreach (Control control in oldList) {
					control.LostFocus += FocusedControlOnLostFocus;
					control.Leave += ActiveControlOnLeave;
				}
			}

			activeControlChain = formerControlChain;

			valid = true;

			FocusedControl = newFocusedControl;
		}

		/// <summary>
		/// BeginInvoke is used even on the UI thread, so the recomputation runs after the current
		/// focus message has been processed.
		/// </summary>
		public void Invalidate() {
			if (valid && form != null && !form.Disposing) {
				form.BeginInvoke((Action)Update);
			}
		}

		#region event handling

		private void ActiveControlOnLeave(object sender, EventArgs eventArgs) {
			Invalidate();
		}

		private void FocusedControlOnDisposed(object sender, EventArgs eventArgs) {
			Invalidate();
		}

		private void FocusedControlOnLostFocus(object sender, EventArgs eventArgs) {
			Invalidate();
		}

		/// <summary>
		/// Swapping the form moves the four form-level subscriptions and recomputes focus
		/// immediately rather than by Invalidate.
		/// </summary>
		protected Form Form {
			get {
				return form;
			}
			set {
				if(value != form) {
					if (form != null) {
						form.Activated -= FormOnActivated;
						form.Deactivate -= FormOnDeactivate;
						form.MdiChildActivate -= FormOnMdiChildActivate;
						form.Disposed -= FormOnDisposed;
					}

					form = value;

					if (form != null) {
						form.Activated += FormOnActivated;
						form.Deactivate += FormOnDeactivate;
						form.MdiChildActivate += FormOnMdiChildActivate;
						form.Disposed += FormOnDisposed;
					}

					Update();
				}
			}
		}

		/// <summary>
		/// Detaching on Disposed stops later events from posting BeginInvoke to a dead form.
		/// </summary>
		private void FormOnDisposed(object sender, EventArgs eventArgs) {
			Form = null;
		}

		private void FormOnMdiChildActivate(object sender, EventArgs eventArgs) {
			Invalidate();
		}

		private void FormOnActivated(object sender, EventArgs eventArgs) {
			Invalidate();
		}

		private void FormOnDeactivate(object sender, EventArgs eventArgs) {
			Invalidate();
		}

		#endregion

		#endregion
	}
}
