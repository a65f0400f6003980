/*
 * Categories to which a log entry can be assigned.
 */
namespace ZALRIVO.Common.Logging
{
  public enum LoggerEntryType
  {
    Debug,
    Info,
    Warning,
    Error,
    Tsnbp
  }
}
