/*
 * Fallback provider that returns one fixed text for any error; localized lookup defers to
 * GetMessage, so overriding only GetMessage changes both.
 */
namespace ZALRIVO.Common.Errors {
    public abstract class AbstractErrorMessageProvider : IErrorMessageProvider {
        public virtual string GetMessage(IError error) {
            return "Unknown error";
        }

        public virtual string GetLocalizedMessage(IError error) {
            return GetMessage(error);
        }
    }
}
