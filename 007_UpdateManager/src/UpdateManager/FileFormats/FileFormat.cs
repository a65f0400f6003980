/*
 * Two parallel four-level severity scales, one for empty values and one for missing values.
 */
namespace UpdateManager.FileFormats
{
    public enum EmptyValueSeverity
    {
        None = 0,
        Warning = 1,
        Error = 2,
        Fatal = 3
    }
    public enum MissingValueSeverity
    {
        None = 0,
        Warning = 1,
        Error = 2,
        Fatal = 3
    }
}
