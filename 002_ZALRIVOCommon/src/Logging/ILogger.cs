/*
 * Sink that accepts log entries one at a time.
 */
namespace ZALRIVO.Common.Logging
{
  public interface ILogger
  {
    void AddEntry(LogEntry logEntry);
  }
}
