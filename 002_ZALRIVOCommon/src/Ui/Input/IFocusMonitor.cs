/*
 * Disposable tracker of the focused control. It has a change event, an owner that DisposeIfOwner
 * compares against, and the focus chain listed top to bottom.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.Common.Events;

namespace ZALRIVO.Common.Ui.Input {
	public interface IFocusMonitor<TControl>
		: IExtendedDisposable {
		event EventHandler<ValueChangedEventArgs<TControl>> FocusChanged;
		object Owner { get; }
		void DisposeIfOwner(object owner);
		TControl FocusedControl { get; }
		IEnumerable<TControl> EnumerateFocusChainTopToBottom();
		void Invalidate();
	}
}
