using System.ComponentModel;

namespace WinApiAccess
{
    public static partial class ErrorHandling
    {
        // ReSharper disable InconsistentNaming

        /// <summary>
        /// System error codes (winerror.h) tested by the callers
        /// </summary>
        public enum SystemErrorCodes
        {
            ERROR_SUCCESS = 0,
            ERROR_ACCESS_DENIED = 5,
            ERROR_NOT_SAME_DEVICE = 17,
            ERROR_FILE_EXISTS = 80,
            ERROR_ALREADY_EXISTS = 183,
        }

        // ReSharper restore InconsistentNaming

        /// <summary>
        /// The system's message text for the error code
        /// </summary>
        public static string GetErrorMessage(int error)
        {
            return new Win32Exception(error).Message;
        }
    }
}
