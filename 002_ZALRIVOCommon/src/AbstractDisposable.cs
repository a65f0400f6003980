/*
 * Implements the dispose pattern: public Dispose runs Dispose(true), then suppresses finalization.
 */
using System;

namespace ZALRIVO.Common
{
	public abstract class AbstractDisposable : IDisposable
	{
		protected abstract void Dispose(Boolean disposing);

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
