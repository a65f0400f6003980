/*
 * Adds a finalizer calling Dispose(false); an explicit Dispose() call suppresses it through
 * SuppressFinalize.
 */
namespace ZALRIVO.Common
{
	public abstract class AbstractFinalizable : AbstractDisposable
	{
		#region "Destructors"

		~AbstractFinalizable()
		{
			Dispose(false);
		}

		#endregion
	}
}
