/*
 * Declares a web service class whose only constructor does nothing.
 */
namespace UpdateManager
{
    public class WebService
    {
        public WebService()
        {
        }
    }
}
