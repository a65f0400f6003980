/*
 * Process-wide static event asking subscribed code to stop its threads; handlers receive a null
 * sender.
 */
namespace ZALRIVO.Common {
	using System;

	public static class ApplicationBroadcast {
		public static event EventHandler ThreadShutdownRequest;

		public static void RequestThreadShutdown() {
			EventHandler threadShutdownRequest = ThreadShutdownRequest;

			if (threadShutdownRequest != null) {
				threadShutdownRequest(null, EventArgs.Empty);
			}
		}
	}
}
