/*
 * Singleton logger that discards every entry it receives.
 */
namespace ZALRIVO.Common {
	using ZALRIVO.Common.Logging;

	public class DummyLogger : ILogger {
		public static readonly DummyLogger Instance = new DummyLogger();
		
		private DummyLogger() {
		}

		public void AddEntry(LogEntry logEntry) {
		}
	}
}
