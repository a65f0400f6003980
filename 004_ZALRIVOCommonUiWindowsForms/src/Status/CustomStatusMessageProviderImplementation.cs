
/*
 * Extends the status provider with a caller-supplied callback whose message ranks between the
 * temporary and the persistent message. UpdateStatusInfo tries each source in that order and
 * returns the first that produces info.
 */
namespace ZALRIVO.Common.Ui.WindowsForms.Status
{
    public class CustomStatusMessageProviderImplementation : StatusMessageProviderImplementation
    {
        /// <summary>
        /// The delegate returns true and fills info when it has a message; returning false makes
        /// the lookup fall through.
        /// </summary>
        public delegate bool UpdateStatusMessageDelegate(out StatusInfo info);

        private readonly UpdateStatusMessageDelegate updateStatusMessage;

        public CustomStatusMessageProviderImplementation(UpdateStatusMessageDelegate updateStatusMessage)
        {
            this.updateStatusMessage = updateStatusMessage;
        }

        public override bool UpdateStatusInfo(out StatusInfo info)
        {
            if(UpdateTemporaryStatusMessageInternal(out info))
            {
                return true;
            }

            if(updateStatusMessage != null && updateStatusMessage(out info))
            {
                return true;
            }

            // On false, info is null, as left by UpdateStatusMessageInternal.
            if(UpdateStatusMessageInternal(out info))
            {
                return true;
            }

            return false;
        }
    }
}
