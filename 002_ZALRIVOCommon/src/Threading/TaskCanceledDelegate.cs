/*
 * Callback for a canceled task; the TaskErrorResponse it returns sets what happens next.
 */
namespace ZALRIVO.Common.Threading {
	public delegate TaskErrorResponse TaskCanceledDelegate(ITask task);
}
