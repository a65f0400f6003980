/*
 * Reports a single control, given at construction, as the focused one; it never follows real focus
 * changes. Its chain is the control plus its Parent ancestors, and Invalidate has no effect.
 * Dispose clears the control and the FocusChanged subscribers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZALRIVO.Common.Events;
using ZALRIVO.Common.Ui.Input;

namespace ZALRIVO.Common.Ui.WindowsForms.Input {
	public class FixedFocusMonitor : AbstractExtendedDisposable, IFocusMonitor<Control> {

		#region events

		public event EventHandler<ValueChangedEventArgs<Control>> FocusChanged;

		#endregion

		#region properties

		public object Owner { get; private set; }

		#endregion

		#region constructor (public)

		public FixedFocusMonitor(object owner, Control focusedControl) {
			Owner = owner;
			FocusedControl = focusedControl;
		}

		#endregion

		#region methods

		protected override void Dispose(bool disposing) {
			FocusChanged = null;

			FocusedControl = null;
		}

		#region methods from interface IFocusMonitor

		public void DisposeIfOwner(object owner) {
			if (owner == Owner) {
				Dispose();
			}
		}

		#endregion

		#endregion

		#region getter/setter

		#region methods from interface IFocusMonitor

		public Control FocusedControl { get; private set; }

		/// <summary>
		/// Yields nothing when FocusedControl is null, which is the case after Dispose.
		/// </summary>
		public IEnumerable<Control> EnumerateFocusChainTopToBottom() {
			for (Control focusedControl = FocusedControl; focusedControl != null; focusedControl = focusedControl.Parent) {
				yield return focusedControl;
			}
		}

		public void Invalidate() {
		}

		#endregion

		#endregion
	}
}
