/*
 * Contract for a named unit of work run through an IWorkerManager, with a state, a settable
 * context, started and finished events, and cancellation. Every Then overload returns an ITask, so
 * continuations can be chained.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Threading {
	public interface ITask {
		string Name {
			get;
		}
		TaskState State {
			get;
		}
		IContext Context {
			get;
			set;
		}
		event EventHandler<WorkerTaskEventArgs> Started;
		event EventHandler<WorkerTaskFinishedEventArgs> Finished;
		void Execute(IWorkerManager workerManager);
		void Cancel();
		void EmitCanceled(IWorkerManager workerManager);
		ITask Then(params Action<IWorkerManager>[] continuationActions);
		ITask Then(params Action[] continuationActions);
		ITask Then(params ITask[] continuationTasks);
		ITask Then(IEnumerable<ITask> continuationTasks);
	}
}
