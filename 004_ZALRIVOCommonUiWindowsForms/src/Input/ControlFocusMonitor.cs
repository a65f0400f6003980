/*
 * Keeps track of which control inside a root control currently has focus, and raises FocusChanged
 * whenever that answer changes. Assigning the root through the Control property subscribes
 * focus-related events on it. Those events, and the same events on the focused control and on
 * every control in the active chain, all funnel into Invalidate. Invalidate runs Update on the
 * control's thread. Update walks the nested active controls, moves event subscriptions to match
 * the new chain, and finally assigns FocusedControl. Assigning FocusedControl moves the listeners
 * once more and fires the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZALRIVO.Common.Events;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Logging;
using ZALRIVO.Common.Ui.Input;

namespace ZALRIVO.Common.Ui.WindowsForms.Input {
	public class ControlFocusMonitor : AbstractExtendedDisposable, IFocusMonitor<Control> {

		#region fields

		private readonly bool supportMdi;
		/// <summary>
		/// Backing field for FocusedControl; while it is non-null, focus listeners are subscribed
		/// on it.
		/// </summary>
		private Control focusedControl;
		private Control control;

		#endregion

		#region properties

		public bool DebugOutputEnabled { get; set; }

		public object Owner { get; private set; }

		#endregion

		#region events

		public event EventHandler<ValueChangedEventArgs<Control>> FocusChanged;

		#endregion

		#region fields

		/// <summary>
		/// Controls found by the last Update that carry listeners; each Update replaces the list
		/// instead of editing it.
		/// </summary>
		private List<Control> activeControlChain = new List<Control>();
		private object validLock = new object();
		/// <summary>
		/// Guarded by validLock. False means an Update is already pending, so further Invalidate
		/// calls are ignored until Update starts and sets it back.
		/// </summary>
		private bool valid = true;

		#endregion

		#region constructor (public)

		/// <summary>
		/// Assigning Control runs Invalidate at once, so the first Update happens before supportMdi
		/// is assigned and before any FocusChanged subscriber can attach.
		/// </summary>
		public ControlFocusMonitor(object owner, Control control, bool supportMdi) {
			Owner = owner;

			Control = control;
			
			this.supportMdi = supportMdi;
		}

		#endregion

		#region methods

		/// <summary>
		/// FocusChanged is cleared first so the null assignments below raise no event. Setting
		/// Control to null detaches the root; the Invalidate it triggers then returns early because
		/// control is null.
		/// </summary>
		protected override void Dispose(bool disposing) {
			FocusChanged = null;

			if (disposing) {
				FocusedControl = null;

				Control = null;

				FocusedControl = null;
			}
		}

		#region methods from interface IFocusMonitor

		public void DisposeIfOwner(object owner) {
			if (owner == Owner) {
				Dispose();
			}
		}

		public virtual Control FocusedControl {
			get { return focusedControl; }

			private set {
				// The event fires only on a real change; assigning the same control again does
				// nothing.
				if (value != focusedControl) {
					if (focusedControl != null) {
						UnregisterFocusEventListeners(focusedControl);
					}

					Control formerFocusedControl = focusedControl;

					focusedControl = value;

					if (focusedControl != null) {
						RegisterFocusEventListeners(focusedControl);
					}

					// fire event
					OnFocusChanged(formerFocusedControl, focusedControl);
				}
			}
		}

		/// <summary>
		/// Each call adds one more subscription per event, so a control must be unregistered as
		/// many times as it was registered. Update skips the root Control for this reason, because
		/// the Control setter owns the root's subscriptions.
		/// </summary>
		public void RegisterFocusEventListeners(Control eventSourceControl) {
			eventSourceControl.EnabledChanged += ControlOnFocusRelevantPropertyChanged;
			eventSourceControl.HandleCreated += ControlOnFocusRelevantPropertyChanged;
			eventSourceControl.HandleDestroyed += ControlOnFocusRelevantPropertyChanged;

			eventSourceControl.GotFocus += FocusedControlOnGotFocus;
			eventSourceControl.LostFocus += FocusedControlOnLostFocus;
			eventSourceControl.Enter += FocusedControlOnGotFocus;
			eventSourceControl.Leave += FocusedControlOnLostFocus;
			eventSourceControl.Disposed += FocusedControlOnDisposed;

			// special handling for certain controls
			var tabControl = eventSourceControl as TabControl;
			if (tabControl != null) {
				tabControl.TabIndexChanged += TabControlOnTabIndexChanged;
			}

			var form = eventSourceControl as Form;
			if (form != null) {
				form.Activated -= FormOnActivated;
				form.MdiChildActivate += FormOnMdiChildActivate;
			}
		}

		public void UnregisterFocusEventListeners(Control eventSourceControl) {
			eventSourceControl.EnabledChanged -= ControlOnFocusRelevantPropertyChanged;

			eventSourceControl.HandleCreated -= ControlOnFocusRelevantPropertyChanged;
			eventSourceControl.HandleDestroyed -= ControlOnFocusRelevantPropertyChanged;

			eventSourceControl.GotFocus -= FocusedControlOnGotFocus;
			eventSourceControl.LostFocus -= FocusedControlOnLostFocus;
			eventSourceControl.Enter -= FocusedControlOnGotFocus;
			eventSourceControl.Leave -= FocusedControlOnLostFocus;
			eventSourceControl.Disposed -= FocusedControlOnDisposed;

			// special handling for certain controls
			var tabControl = eventSourceControl as TabControl;
			if (tabControl != null) {
				tabControl.TabIndexChanged -= TabControlOnTabIndexChanged;
			}

			var form = eventSourceControl as Form;
			if (form != null) {
				form.MdiChildActivate -= FormOnMdiChildActivate;
			}
		}

		protected virtual void OnFocusChanged(Control oldFocusedControl, Control newFocusedControl) {
			// The delegate is copied to a local first so that an unsubscribe between the null
			// check and the call cannot leave it null.
			EventHandler<ValueChangedEventArgs<Control>> handler = FocusChanged;
			if (handler != null) handler(this, new ValueChangedEventArgs<Control>(oldFocusedControl, newFocusedControl));
		}

		/// <summary>
		/// Walks upward from the focused control. For a form with an MDI parent it follows
		/// MdiParent instead of Parent. Example: a TextBox in a Panel on an MDI child yields
		/// TextBox, Panel, child form, MDI parent, then the MDI parent's own parents.
		/// </summary>
		public virtual IEnumerable<Control> EnumerateFocusChainTopToBottom() {
			// yields the controls in the oposite order of FindActiveControl() method

			Control activeControl = FocusedControl;
			while (activeControl != null) {
				yield return activeControl;

				var form = activeControl as Form;
				if (form != null && form.MdiParent != null) {
					activeControl = form.MdiParent;
				} else {
					activeControl = activeControl.Parent;
				}
			}
		}

		/// <summary>
		/// Repeatedly asks UiHelper.GetActiveControl for the nested active control, appending each
		/// one, and returns the deepest. Example: Form → SplitContainer → TextBox adds
		/// [SplitContainer, TextBox] and returns TextBox. A control with no active child returns
		/// itself, and null returns null.
		/// </summary>
		private static Control FindActiveControl(Control control, List<Control> activeControlChain, bool supportMdi) {
			if(control != null) {
				Control activeControl = UiHelper.GetActiveControl(control);
				if(activeControl != null) {
					activeControlChain.Add(activeControl);
					return FindActiveControl(activeControl, activeControlChain, supportMdi);
				}

				return control;
			}

			return null;
		}

		#endregion

		private void Clear() {
			foreach (Control previousActiveControl in activeControlChain) {
				UnregisterFocusEventListeners(previousActiveControl);
			}

			activeControlChain.Clear();
		}

		private void Update() {
			// valid is reset before any work, so events raised during this Update (including from
			// FocusChanged handlers) can schedule another pass.
			lock (validLock) {
				valid = true;
			}

			var currentControlChain = new List<Control>();

			Control newFocusedControl = FindActiveControl(Control, currentControlChain, supportMdi);

			// When a focused control exists, its full ancestor path replaces the partial chain. If
			// none exists, the chain stays empty, so every earlier listener is removed.
			if (newFocusedControl != null) {
				currentControlChain = UiHelper.EnumerateControlPathTopToBottom(newFocusedControl, true).ToList();

			}

			if (DebugOutputEnabled) {
				Logger.Info("=============================================");
				foreach (Control activeControl in currentControlChain) {
					Logger.Info("ActiveControl: {0}", activeControl);
				}
				Logger.Info("---------------------------------------------");
				Logger.Info("Active: {0}", FocusedControl);
				Logger.Info("=============================================");
				Logger.Info("");
				Logger.Info("");
			}

			List<Control> oldList;
			HashSet<Control> newList;
			// Listeners are moved only for controls that appear in the delta sets; the root is
			// skipped because the Control setter manages it.
			if (EnumeratorHelper.GetEnumerableDeltas(activeControlChain, currentControlChain, out oldList, out newList)) {
				foreach (Control oldControl in newList) {
					if (Control != oldControl) {
						UnregisterFocusEventListeners(oldControl);
					}
				}

				foreach (Control newControl in oldList) {
					if (Control != newControl) {
						RegisterFocusEventListeners(newControl);
					}
				}
			}

			activeControlChain = currentControlChain;

			// Raises FocusChanged only if the deepest active control differs from before.
			FocusedControl = newFocusedControl;
		}

		#region event handling

		private void FormOnActivated(object sender, EventArgs eventArgs) {
			Invalidate();
		}

		private void FocusedControlOnGotFocus(object sender, EventArgs eventArgs) {
			Invalidate();
		}

		private void FormOnMdiChildActivate(object sender, EventArgs eventArgs) {
			Invalidate();
		}

		private void TabControlOnTabIndexChanged(object sender, EventArgs eventArgs) {
			Invalidate();
		}

		/// <summary>
		/// With a handle present, valid is cleared so that repeated calls queue at most one Update;
		/// off the UI thread that Update is posted with BeginInvoke. Without a handle, Update runs
		/// synchronously and valid is left true, so every such call recomputes immediately. While
		/// the control is disposing, nothing happens.
		/// </summary>
		public void Invalidate() {
			lock (validLock) {
				if (valid && control != null) {
					if (control.IsHandleCreated && !control.Disposing) {
						valid = false;

						if(control.InvokeRequired) {
							control.BeginInvoke((Action)Update);
						} else {
							Update();
						}
					} else {
						if (!control.Disposing) {
							// form is not loaded yet, but don't wait
							// to initialize our values
							Update();
						}
					}
				}
			}
		}

		private void FocusedControlOnDisposed(object sender, EventArgs eventArgs) {
			Invalidate();
		}

		private void FocusedControlOnLostFocus(object sender, EventArgs eventArgs) {
			Invalidate();
		}

		/// <summary>
		/// Swapping the root moves its listeners and then recomputes focus through Invalidate; null
		/// detaches the monitor entirely.
		/// </summary>
		protected Control Control {
			get {
				return control;
			}
			set {
				if(value != control) {
					if (control != null) {
						UnregisterFocusEventListeners(control);
					}

					control = value;

					if (control != null) {
						RegisterFocusEventListeners(control);
					}

					Invalidate();
				}
			}
		}

		private void ControlOnHandleCreated(object sender, EventArgs eventArgs) {
			Invalidate();
		}

		/// <summary>
		/// Shared handler for EnabledChanged, HandleCreated and HandleDestroyed, since each of them
		/// can change which control is active.
		/// </summary>
		private void ControlOnFocusRelevantPropertyChanged(object sender, EventArgs eventArgs) {
			Invalidate();
		}

		private void ControlOnDisposed(object sender, EventArgs eventArgs) {
			if (sender == Control) {
				// don't listen for our own Disposed event
				Control = null;	
			} else {
				Invalidate();
			}
		}

		#endregion

		#endregion
	}
}
