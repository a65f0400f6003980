/*
 * Stores a persistent status message and a momentary temporary one, and exposes whichever applies
 * through UpdateStatusInfo, temporary first. SetStatusMessage raises StatusInfoChanged only on a
 * real change. SetTemporaryStatusMessage sets its message, raises the event so listeners read it
 * synchronously, then clears it without a second event.
 */
using System;

namespace ZALRIVO.Common.Ui.WindowsForms.Status
{
    public class StatusMessageProviderImplementation : IStatusMessageProviderImplementation
    {
        public event EventHandler StatusInfoChanged = delegate { };

        private StatusType statusMessageType;
        private String statusMessage;

        private StatusType temporaryStatusMessageType;
        private String temporaryStatusMessage;

        protected bool UpdateTemporaryStatusMessageInternal(out StatusInfo info)
        {
            // A null message means none, but an empty string still counts as a message.
            if(temporaryStatusMessage != null)
            {
                info = new StatusInfo { Type = temporaryStatusMessageType, Message = temporaryStatusMessage };
                return true;
            }

            info = null;
            return false;
        }

        protected bool UpdateStatusMessageInternal(out StatusInfo info)
        {
            if(statusMessage != null)
            {
                info = new StatusInfo { Type = statusMessageType, Message = statusMessage };
                return true;
            }

            info = null;
            return false;
        }

        /// <summary>
        /// Subclasses override this to add sources. The helpers set info to null when they fail, so
        /// callers get null whenever false is returned.
        /// </summary>
        public virtual bool UpdateStatusInfo(out StatusInfo info)
        {
            if(UpdateTemporaryStatusMessageInternal(out info))
            {
                return true;
            }

            if(UpdateStatusMessageInternal(out info))
            {
                return true;
            }

            info = null;
            return false;
        }

        public void SetStatusMessage(StatusType type, string newStatusMessage)
        {
            // The type is compared too, so the same text with a different type still raises the
            // event. The text comparison is ordinal and case-sensitive, unlike StatusInfo.Equals.
            if(statusMessageType != type
                || !String.Equals(statusMessage, newStatusMessage, StringComparison.Ordinal))
            {
                statusMessageType = type;
                statusMessage = newStatusMessage;

                EmitStatusInfoChanged();
            }
        }

        public void SetTemporaryStatusMessage(StatusType type, string message)
        {
            temporaryStatusMessageType = type;
            temporaryStatusMessage = message;

            // The temporary message exists only during this call, so only listeners that read it
            // inside the event see it. No event follows the clearing, so a status bar keeps
            // showing it until the next change.
            StatusInfoChanged(this, EventArgs.Empty);

            temporaryStatusMessageType = StatusType.None;
            temporaryStatusMessage = null;
        }

        public void EmitStatusInfoChanged()
        {
            // Raises the event unconditionally, so listeners re-read when sources change outside
            // SetStatusMessage, such as the custom delegate's result.
            StatusInfoChanged(this, EventArgs.Empty);
        }
    }
}
