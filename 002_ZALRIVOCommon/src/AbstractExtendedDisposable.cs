/*
 * Raises WillBeDisposed while the object is still intact, then runs the subclass's Dispose(true)
 * and suppresses finalization.
 */
namespace ZALRIVO.Common {
	using System;

	public abstract class AbstractExtendedDisposable : IExtendedDisposable {
		public event EventHandler WillBeDisposed;

		protected AbstractExtendedDisposable() {
		}

		public void Dispose() {
			EventHandler willBeDisposed = WillBeDisposed;

			if (willBeDisposed!=null) {
				willBeDisposed(this, EventArgs.Empty);
			}

			Dispose(true);

			GC.SuppressFinalize(this);
		}

		protected abstract void Dispose(bool disposing);
	}
}
