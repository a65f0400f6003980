/*
 * Turns an integer error code into a WinException, carrying the message from GetErrorMessage when
 * that returns one.
 */
namespace WinApiAccess
{
    public static partial class ErrorHandling
    {
        public static WinException GetException(int error)
        {
            // A code of zero yields null rather than an exception.
            if (error == 0)
            {
                return null;
            }
            var message = GetErrorMessage(error);
            // A null message falls back to the constructor that takes only the code.
            if (message != null)
            {
                return new WinException(error, message);
            }
            return new WinException(error);
        }
    }
}
