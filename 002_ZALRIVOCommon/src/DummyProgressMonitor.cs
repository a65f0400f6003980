/*
 * No-op progress monitor singleton: both Begin overloads return 0 and every other call is ignored,
 * so it can stand in wherever progress is not tracked.
 */
namespace ZALRIVO.Common {
	using System;

	public class DummyProgressMonitor : IProgressMonitor {
		public static readonly DummyProgressMonitor Instance = new DummyProgressMonitor();
		
		private DummyProgressMonitor() {
		}

		public uint Begin(Guid logDomainId, string descriptionFormat, params object[] parameters) {
			return 0;
		}

		public uint Begin(uint parentProgressId, string descriptionFormat, params object[] parameters) {
			return 0;
		}

		public void End(uint progressId, bool success) {
		}

		public void SetTotalWork(uint progressId, uint totalWork) {
		}

		public void AddWork(uint progressId, uint addedWork) {
		}

		public void Report(uint progressId, uint finishedWork) {
		}

		public void Update(uint progressId, uint done, uint total) {
		}

		/// <summary>
		/// Descriptions are never stored, so this is null for every id.
		/// </summary>
		public string GetDescription(uint progressId) {
			return null;
		}
	}
}
