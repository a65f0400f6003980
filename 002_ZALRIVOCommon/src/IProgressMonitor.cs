/*
 * Declares the id-based progress contract with nested sub-progress, plus helper overloads and
 * event arguments that carry a text and a numeric progress value.
 */
namespace ZALRIVO.Common {
	using System;

	public interface IProgressMonitor {
		uint Begin(Guid logDomainId, string descriptionFormat, params object[] parameters);
		uint Begin(uint parentProgressId, string descriptionFormat, params object[] parameters);
		void End(uint progressId, bool success);

		void SetTotalWork(uint progressId, uint totalWork);

		void AddWork(uint progressId, uint addedWork);
		void Report(uint progressId, uint finishedWork);
		void Update(uint progressId, uint done, uint total);

		string GetDescription(uint progressId);
	}

	public static class ProgressMonitorHelper {
		/// <summary>
		/// Shorthand for a top-level operation with no log domain, passing Guid.Empty.
		/// </summary>
		public static uint Begin(this IProgressMonitor progressMonitor, string descriptionFormat, params object[] parameters) {
			return progressMonitor.Begin(Guid.Empty, descriptionFormat, parameters);
		}
		/// <summary>
		/// The interface declares the same signature, and instance members win over extensions, so
		/// member-call syntax binds to the interface method; this forwarder is reached only by a
		/// static call.
		/// </summary>
		public static uint Begin(this IProgressMonitor progressMonitor, Guid logDomainId, string descriptionFormat, params object[] parameters) {
			return progressMonitor.Begin(logDomainId, descriptionFormat, parameters);
		}
	}

	public class ProgressEventArgs : EventArgs {
		public string Text { get; private set; }
		public double Progress { get; private set; }

		public ProgressEventArgs(string text, double progress) {
			Text=text;
			Progress=progress;
		}
	}
}
