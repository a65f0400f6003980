/*
 * Severity levels for a reported message: info, warning or error.
 */
using IO=System.IO;

namespace UpdateManagerView_Forms.View
{
    public enum ErrorType
    {
        Info, Warning, Error
    }
}
