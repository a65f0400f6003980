using ZALRIVO.Common.Logging;

namespace ZALRIVO.Common
{
  /// <summary>
  /// Bundles the logger and progress monitor handed to long-running operations.
  /// </summary>
  public interface IContext
  {
    ILogger Log { get; }
    IProgressMonitor Progress { get; }
  }
}
