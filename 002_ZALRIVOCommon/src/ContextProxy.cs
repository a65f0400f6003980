/*
 * Overrides the logger and progress monitor of a parent context. Each property returns the local
 * override when one is set and otherwise asks the parent on every access, so later changes in the
 * parent show through.
 */
namespace ZALRIVO.Common {
	using System;

	using ZALRIVO.Common.Logging;

	public class ContextProxy : IContext {
		private readonly IContext parentContext;

		private AutoDisposeReference2<ILogger> log;
		private AutoDisposeReference2<IProgressMonitor> progress;

		public ContextProxy(IContext parentContext) {
			if (parentContext==null) {
				throw new ArgumentNullException("parentContext");
			}

			this.parentContext = parentContext;
		}

		public void SetLog(ILogger newLog) {
			// Defaults to not taking ownership, so the given logger is not disposed when replaced.
			SetLog(newLog, autoDispose: false);
		}

		/// <summary>
		/// Passing null removes the override and falls back to the parent; the previous override is
		/// disposed only if it was set with autoDispose.
		/// </summary>
		public void SetLog(ILogger newLog, bool autoDispose) {
			log = log.Replace(newLog, autoDispose);
		}

		public void SetProgress(IProgressMonitor newProgress) {
			SetProgress(newProgress, autoDispose: false);
		}

		public void SetProgress(IProgressMonitor newProgress, bool autoDispose) {
			progress = progress.Replace(newProgress, autoDispose);
		}

		public ILogger Log {
			get {
				return log.GetInstanceWithFallback(() => parentContext.Log);
			}
		}
		public IProgressMonitor Progress {
			get {
				return progress.GetInstanceWithFallback(() => parentContext.Progress);
			}
		}
	}
}
