/*
 * Shared context that forwards log entries to the static Logger and discards progress through the
 * no-op monitor.
 */
namespace ZALRIVO.Common {
	using ZALRIVO.Common.Logging;

	public class DefaultContext : IContext {
		public static readonly DefaultContext Instance = new DefaultContext();

		public ILogger Log { get; private set; }
		public IProgressMonitor Progress { get; private set; }

		public DefaultContext() {
			Log = new DefaultLogger();
			Progress = DummyProgressMonitor.Instance;
		}

		private class DefaultLogger : ILogger {
			public void AddEntry(LogEntry logEntry) {
				Logger.Log(logEntry);
			}
		}
	}
}
