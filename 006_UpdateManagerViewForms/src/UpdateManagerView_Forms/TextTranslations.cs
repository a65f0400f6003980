/*
 * Supplies localized labels for update states and update severities in the view. The constructor
 * subscribes to the controller's ViewLanguageChanged event. Each time the event is raised, seven
 * cached strings are reloaded through the model's TextTranslate object for the current thread
 * culture. The display getters only read those cached fields, so they return null until the event
 * has fired at least once. Dispose detaches the handler and clears Controller, after which the
 * XElement severity overload can no longer be used.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Xml.Linq;
using UpdateManager.DataModel;
using UpdateManagerCtrl;

namespace UpdateManagerView_Forms
{
    public class TextTranslations : IDisposable
    {
        /// <summary>
        /// Passed as the context argument to every GetSetText call in OnViewLanguageChanged.
        /// </summary>
        public const string Context = "devel";
        /// <summary>
        /// Language of the default texts passed to GetSetText; because it is a mutable static
        /// field, every instance shares it.
        /// </summary>
        public static CultureInfo DefaultLanguage = CultureInfo.GetCultureInfo("en");

        private String uptodateUpdateStatusText;
        private String updateAvailableUpdateStatusText;
        private String newProductUpdateStatusText;
        private String updatingUpdateStatusText;
        private String importantSeverityText;
        private String recommendedSeverityText;
        private String optionalSeverityText;

        /// <summary>
        /// Set by the constructor and cleared by Dispose; the language handler and the XElement
        /// overload both read through it.
        /// </summary>
        public UpdateManagerController Controller { get; private set; }

        public TextTranslations(UpdateManagerController controller)
        {
            Controller = controller;
            Controller.ViewLanguageChanged += OnViewLanguageChanged;
        }

        public void Dispose()
        {
            // The null check makes a second Dispose call do nothing.
            if (Controller != null)
            {
                Controller.ViewLanguageChanged -= OnViewLanguageChanged;
                Controller = null;
            }
        }

        public String GetDisplayString(UpdateStatus updateStatus)
        {
            switch (updateStatus)
            {
                // Obsolete shares the up-to-date text, so an unknown state shows the same label
                // as no update.
                case UpdateStatus.Obsolete:
                    return uptodateUpdateStatusText;
                case UpdateStatus.Actual:
                    return uptodateUpdateStatusText;
                case UpdateStatus.Update:
                    return updateAvailableUpdateStatusText;
                case UpdateStatus.NewProduct:
                    return newProductUpdateStatusText;
                // NewLevel returns the new-product text, not the updating text loaded in
                // OnViewLanguageChanged.
                case UpdateStatus.NewLevel:
                    return newProductUpdateStatusText;
            }

            // Any UpdateStatus value not matched above, such as an integer cast to the enum that
            // lies outside its members, ends here.
            throw new ArgumentException("Invalid update status");
        }

        public String GetSeverityDisplayString(XElement xFile)
        {
            // The model's server update control reads the severity from the file element, and the
            // string overload maps the result to a label.
            var severityString = Controller.Model.UpdateCtrlFromServer.GetFileSeverity(xFile);
            return GetSeverityDisplayString(severityString);
        }

        public String GetSeverityDisplayString(UpdateSeverity severity)
        {
            switch (severity)
            {
                case UpdateSeverity.None:
                    return string.Empty;
                case UpdateSeverity.Optional:
                    return optionalSeverityText;
                case UpdateSeverity.Recommended:
                    return recommendedSeverityText;
                case UpdateSeverity.Important:
                    return importantSeverityText;
            }

            // Values outside the listed members fall back to the Important text instead of
            // throwing, unlike GetDisplayString.
            return importantSeverityText;
        }

        public String GetSeverityDisplayString(String severityString)
        {
            // Only "1" and "2" are recognised; anything else, including null, "0" or "3", yields
            // the Important text, so an unreadable severity is shown as Important.
            switch (severityString)
            {
                case "1":
                    return optionalSeverityText;
                case "2":
                    return recommendedSeverityText;
                default:
                    return importantSeverityText;
            }
        }

        private void OnViewLanguageChanged()
        {
            // After the application has exited, the cached texts are left as they are.
            if (Controller.Model.IsApplicationExited)
            {
                return;
            }

            var ctrl = Controller.Model.TextTranslate;
            // The CurrentCulture of whichever thread raises the event is used here, not its
            // CurrentUICulture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;

            // Each label follows the same three steps. GetSetText is called with the short key,
            // the full control path, the default language, a default text and the context, and
            // returns a reference element. GetTranstextRefEntity then takes the uid from that
            // element, and GetText looks the uid up for the culture. The up-to-date entry passes
            // an empty default text.
            XElement xRef = ctrl.GetSetText("updateManager MainView.tableLayoutPanelMain.labelCurrent", "UpdateManager.MainView.panelWhiteBord.splitContainerMain.tableLayoutPanelMain.labelCurrent", DefaultLanguage, "", Context, culture);
            string uid = ctrl.GetTranstextRefEntity(xRef);
            uptodateUpdateStatusText = ctrl.GetText(uid, culture);
            xRef = ctrl.GetSetText("updateManager MainView.tableLayoutPanelMain.labelUpdate", "UpdateManager.MainView.panelWhiteBord.splitContainerMain.tableLayoutPanelMain.labelUpdate", DefaultLanguage, "Update", Context, culture);
            uid = ctrl.GetTranstextRefEntity(xRef);
            updateAvailableUpdateStatusText = ctrl.GetText(uid, culture);
            xRef = ctrl.GetSetText("updateManager MainView.tableLayoutPanelMain.labelNew", "UpdateManager.MainView.panelWhiteBord.splitContainerMain.tableLayoutPanelMain.labelNew", DefaultLanguage, "New", Context, culture);
            uid = ctrl.GetTranstextRefEntity(xRef);
            newProductUpdateStatusText = ctrl.GetText(uid, culture);
            xRef = ctrl.GetSetText("updateManager MainView.tableLayoutPanelMain.labelUpdating", "UpdateManager.MainView.panelWhiteBord.splitContainerMain.tableLayoutPanelMain.labelUpdating", DefaultLanguage, "Updating...", Context, culture);
            uid = ctrl.GetTranstextRefEntity(xRef);
            updatingUpdateStatusText = ctrl.GetText(uid, culture);
            xRef = ctrl.GetSetText("updateManager MainView.tableLayoutPanelMain.labelImportant", "UpdateManager.MainView.panelWhiteBord.splitContainerMain.tableLayoutPanelMain.labelImportant", DefaultLanguage, "Important", Context, culture);
            uid = ctrl.GetTranstextRefEntity(xRef);
            importantSeverityText = ctrl.GetText(uid, culture);
            xRef = ctrl.GetSetText("updateManager MainView.tableLayoutPanelMain.labelRecommended", "UpdateManager.MainView.panelWhiteBord.splitContainerMain.tableLayoutPanelMain.labelRecommended", DefaultLanguage, "Recommended", Context, culture);
            uid = ctrl.GetTranstextRefEntity(xRef);
            recommendedSeverityText = ctrl.GetText(uid, culture);
            xRef = ctrl.GetSetText("updateManager MainView.tableLayoutPanelMain.labelOptional", "UpdateManager.MainView.panelWhiteBord.splitContainerMain.tableLayoutPanelMain.labelOptional", DefaultLanguage, "Optional", Context, culture);
            uid = ctrl.GetTranstextRefEntity(xRef);
            optionalSeverityText = ctrl.GetText(uid, culture);
        }
    }
}
