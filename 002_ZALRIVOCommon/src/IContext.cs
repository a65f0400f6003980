/*
 * Pairs the logger and progress monitor that code reports through.
 */
namespace ZALRIVO.Common {
	using ZALRIVO.Common.Logging;

	public interface IContext {
		ILogger Log { get; }
		IProgressMonitor Progress { get; }
	}
}
