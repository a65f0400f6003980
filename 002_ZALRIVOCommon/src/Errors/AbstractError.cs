/*
 * Errors take a message provider at construction and pass themselves to it for both plain and
 * localized text, so one provider can choose text per error.
 */
namespace ZALRIVO.Common.Errors {
    public abstract class AbstractError : IError {
        public IErrorMessageProvider MessageProvider { get; private set; }

        protected AbstractError(IErrorMessageProvider messageProvider) {
            MessageProvider = messageProvider;
        }

        public string GetMessage() {
            return MessageProvider.GetMessage(this);
        }

        public string GetLocalizedMessage() {
            return MessageProvider.GetLocalizedMessage(this);
        }
    }
}
