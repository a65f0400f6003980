using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Threading {

	/// <summary>
	/// A work manager takes a number of tasks and executes them in multiple threads.
	/// </summary>
	/// <remarks>
	/// One can add tasks to the work manager, even after the work manager has been
	/// started.
	/// </remarks>
	public interface IWorkerManager {
		/// <summary>
		/// Tasks may be added after the manager has started, so callers must not assume the queue
		/// is fixed once Wait begins.
		/// </summary>
		void AddTask(ITask task);
		void AddTasks(IEnumerable<ITask> tasks);
		void AddTask(Action action);
		void AddTask(Action<IWorkerManager> action);
		void AddTaskGroup(WorkerTaskGroup taskGroup);
		void Wait();
		void CancelAll();
		/// <summary>
		/// force and join are independent switches; both choices are left to the implementation of
		/// the caller's request.
		/// </summary>
		void Shutdown(bool force, bool join);
		void TryWork(int timeoutInMilliseconds);
	}
}
