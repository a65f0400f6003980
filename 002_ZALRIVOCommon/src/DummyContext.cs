/*
 * No-op singletons: a dialog that shows nothing, and a context whose logger and progress monitor
 * discard everything.
 */
namespace ZALRIVO.Common {
	using ZALRIVO.Common.Logging;

	public class DummyDialog : IDialog {
		public static readonly DummyDialog Instance = new DummyDialog();
		
		private DummyDialog() {
		}

		/// <summary>
		/// Drops the error silently; the format is never applied to the parameters.
		/// </summary>
		public void ShowError(string title, string messageFormat, params object[] parameters) {
		}
	}

	public class DummyContext : IContext {
		public static readonly DummyContext Instance = new DummyContext();
		
		public ILogger Log { get; private set; }
		public IProgressMonitor Progress { get; private set; }
		
		private DummyContext() {
			Log = DummyLogger.Instance;
			Progress = DummyProgressMonitor.Instance;
		}
	}
}
