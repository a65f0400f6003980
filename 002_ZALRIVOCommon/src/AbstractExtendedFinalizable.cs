/*
 * Adds a finalizer that calls Dispose(false) during garbage-collector finalization.
 */
namespace ZALRIVO.Common
{
	public abstract class AbstractExtendedFinalizable : AbstractExtendedDisposable
	{
		#region "Destructors"

		~AbstractExtendedFinalizable()
		{
			Dispose(false);
		}

		#endregion
	}
}
