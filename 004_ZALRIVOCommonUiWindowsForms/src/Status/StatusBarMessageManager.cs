/*
 * Decides which status message a status bar shows, based on keyboard focus. On each focus change,
 * Update walks from the focused control up through its parents, collecting every control that
 * implements IStatusInfoProvider (innermost first) and subscribing to its change events.
 * UpdateStatusInfo then asks those providers, followed by any base providers, and the first that
 * reports info wins. If none does, DefaultMessage is shown. ActiveStatusChanged fires only when
 * the result differs by StatusInfo.Equals. The winning provider gets an extra subscription so its
 * own changes can be re-read directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZALRIVO.Common.Events;
using ZALRIVO.Common.Ui.Input;
using ZALRIVO.Common.Ui.WindowsForms.Input;

namespace ZALRIVO.Common.Ui.WindowsForms.Status
{
    public class StatusBarMessageManager : AbstractExtendedDisposable
    {
        public delegate void ActiveStatusChangedHandler(StatusInfo statusInfo);

        /// <summary>
        /// The empty default delegate allows invocation without a null check. Handlers can receive
        /// null when no provider reports and no default is set.
        /// </summary>
        public event ActiveStatusChangedHandler ActiveStatusChanged = delegate { };
        private StatusInfo activeStatusInfo;

        protected IFocusMonitor<Control> FocusMonitor { get; private set; }

        public void SetFocusMonitor(IFocusMonitor<Control> newFocusMonitor)
        {
            if(newFocusMonitor != FocusMonitor)
            {
                if(FocusMonitor != null)
                {
                    FocusMonitor.WillBeDisposed -= FocusMonitorOnWillBeDisposed;
                    FocusMonitor.FocusChanged -= FocusMonitorOnFocusChanged;
                    // The old monitor is unhooked and passed to DisposeIfOwner with this manager
                    // as the candidate owner.
                    FocusMonitor.DisposeIfOwner(this);
                }

                FocusMonitor = newFocusMonitor;

                if(FocusMonitor != null)
                {
                    FocusMonitor.WillBeDisposed += FocusMonitorOnWillBeDisposed;
                    FocusMonitor.FocusChanged += FocusMonitorOnFocusChanged;
                }

                // Update runs even for a null monitor; the focus-chain providers are then cleared
                // and the result falls back to the base providers or the default.
                Update();
            }
        }

        private void FocusMonitorOnWillBeDisposed(object sender, EventArgs e)
        {
            // This only drops the reference; the subscriptions stay and the providers are not
            // recomputed until the next Update.
            FocusMonitor = null;
        }

        private readonly List<IStatusInfoProvider> statusInfoProviders = new List<IStatusInfoProvider>();
        private String defaultMessage;

        public String DefaultMessage
        {
            get { return defaultMessage; }
            set
            {
                // The comparison is ordinal; an unchanged value skips the recompute, and null
                // removes the fallback message.
                if(!StringComparer.Ordinal.Equals(value, defaultMessage))
                {
                    defaultMessage = value;
                    UpdateStatusInfo();
                }
            }
        }

        public StatusBarMessageManager(Form form)
        {
            SetFocusMonitor(new FocusMonitor(this, form, false));
        }

        public StatusBarMessageManager(IFocusMonitor<Control> focusMonitor)
        {
            SetFocusMonitor(focusMonitor);
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                // This also unsubscribes every focus-chain provider through Update, so a final
                // ActiveStatusChanged may fire during disposal.
                SetFocusMonitor(null);
            }
        }

        private void FocusMonitorOnFocusChanged(object sender, ValueChangedEventArgs<Control> e)
        {
            Update();
        }

        private IStatusInfoProvider activeStatusInfoProvider;

        public IStatusInfoProvider ActiveStatusInfoProvider
        {
            get { return activeStatusInfoProvider; }
            private set
            {
                // The direct subscription moves to the new winner, so only its changes take the
                // fast path below.
                if(value != activeStatusInfoProvider)
                {
                    if(activeStatusInfoProvider != null)
                    {
                        activeStatusInfoProvider.StatusMessage.StatusInfoChanged -= ActiveStatusInfoProviderOnStatusInfoChanged;
                    }

                    activeStatusInfoProvider = value;

                    if(activeStatusInfoProvider != null)
                    {
                        activeStatusInfoProvider.StatusMessage.StatusInfoChanged += ActiveStatusInfoProviderOnStatusInfoChanged;
                    }
                }
            }
        }

        private void ActiveStatusInfoProviderOnStatusInfoChanged(object sender, EventArgs e)
        {
            StatusInfo info;
            // Fast path: while the active provider still reports info, only it is re-read, for
            // example after a text change. If it now reports nothing, a full Update lets a lower
            // provider or the default take over.
            if(activeStatusInfoProvider != null
                && activeStatusInfoProvider.StatusMessage.UpdateStatusInfo(out info))
            {
                // The stored info is replaced only on a real difference, and Equals ignores
                // message case.
                if(!StatusInfo.Equals(activeStatusInfo, info))
                {
                    activeStatusInfo = info;
                    ActiveStatusChanged(activeStatusInfo);
                }
            }
            else
            {
                Update();
            }
        }

        private List<IStatusInfoProvider> baseStatusInfoProviders;

        public void SetBaseStatusInfoProviders(IEnumerable<IStatusInfoProvider> newBaseStatusInfoProviders)
        {
            // modified is set when any old or new provider existed, so clearing a non-empty list
            // still recomputes. Passing null or an empty list when none were set does nothing.
            bool modified = false;

            if(baseStatusInfoProviders != null)
            {
                foreach(var statusMessageProvider in baseStatusInfoProviders)
                {
                    statusMessageProvider.StatusMessage.StatusInfoChanged -= StatusProviderOnStatusInfoChanged;
                    modified = true;
                }

                baseStatusInfoProviders = null;
            }

            if(newBaseStatusInfoProviders != null)
            {
                // ToList snapshots the sequence, so later changes to the caller's collection have
                // no effect; an empty result is stored as null.
                baseStatusInfoProviders = newBaseStatusInfoProviders.ToList();

                if(baseStatusInfoProviders.Count > 0)
                {
                    foreach(var statusMessageProvider in baseStatusInfoProviders)
                    {
                        statusMessageProvider.StatusMessage.StatusInfoChanged += StatusProviderOnStatusInfoChanged;
                        modified = true;
                    }
                }
                else
                {
                    baseStatusInfoProviders = null;
                }
            }

            if(modified)
            {
                UpdateStatusInfo();
            }
        }

        /// <summary>
        /// Focus-chain providers come first, innermost control first, then the base providers; this
        /// order is the priority used by UpdateStatusInfo.
        /// </summary>
        protected IEnumerable<IStatusInfoProvider> EnumerateStatusInfoProviders(bool includeBaseStatusInfoProviders)
        {
            foreach(var statusInfoProvider in statusInfoProviders)
            {
                yield return statusInfoProvider;
            }

            if(includeBaseStatusInfoProviders && baseStatusInfoProviders != null)
            {
                foreach(var statusInfoProvider in baseStatusInfoProviders)
                {
                    yield return statusInfoProvider;
                }
            }
        }

        public void Update()
        {
            // The previous chain is unsubscribed before clearing, so controls that lost focus no
            // longer trigger recomputes.
            foreach(var statusInfoProvider in statusInfoProviders)
            {
                if(statusInfoProvider.StatusMessage != null)
                {
                    statusInfoProvider.StatusMessage.StatusInfoChanged -= StatusProviderOnStatusInfoChanged;
                }
            }

            statusInfoProviders.Clear();

            if(FocusMonitor != null)
            {
                // For example, with focus in a text box inside a panel on the form, all three are
                // checked, the text box first.
                for(var widget = FocusMonitor.FocusedControl; widget != null; widget = widget.Parent)
                {
                    var statusInfoProvider = widget as IStatusInfoProvider;
                    if(statusInfoProvider != null)
                    {
                        statusInfoProviders.Add(statusInfoProvider);
                    }
                }
            }

            foreach(var statusInfoProvider in statusInfoProviders)
            {
                if(statusInfoProvider.StatusMessage != null)
                {
                    statusInfoProvider.StatusMessage.StatusInfoChanged += StatusProviderOnStatusInfoChanged;
                }
            }

            UpdateStatusInfo();
        }

        private void UpdateStatusInfo()
        {
            StatusInfo newStatusInfo = null;
            IStatusInfoProvider newActiveStatusInfoProvider = null;

            foreach(var statusInfoProvider in EnumerateStatusInfoProviders(true))
            {
                StatusInfo info;
                // Providers with a null StatusMessage are skipped, and the first one reporting
                // info ends the search.
                if(statusInfoProvider.StatusMessage != null && statusInfoProvider.StatusMessage.UpdateStatusInfo(out info))
                {
                    newStatusInfo = info;
                    newActiveStatusInfoProvider = statusInfoProvider;
                    break;
                }
            }

            if(newStatusInfo == null
                && DefaultMessage != null)
            {
                // The default is used only when no provider reports, and it is always shown with
                // type Info.
                newStatusInfo = new StatusInfo { Type = StatusType.Info, Message = DefaultMessage };
            }

            if(!StatusInfo.Equals(activeStatusInfo, newStatusInfo))
            {
                activeStatusInfo = newStatusInfo;
                ActiveStatusChanged(activeStatusInfo);
            }

            // The active provider is updated after the event and may become null.
            ActiveStatusInfoProvider = newActiveStatusInfoProvider;
        }

        private void StatusProviderOnStatusInfoChanged(object sender, EventArgs e)
        {
            // Any subscribed provider's change re-evaluates the priorities but does not rebuild
            // the focus chain.
            UpdateStatusInfo();
        }
    }
}
