/*
 * Callback for a task that threw an exception; the TaskErrorResponse it returns picks cancel,
 * continue or retry.
 */
using System;

namespace ZALRIVO.Common.Threading {
	public delegate TaskErrorResponse TaskErrorDelegate(ITask task, Exception ex);
}
