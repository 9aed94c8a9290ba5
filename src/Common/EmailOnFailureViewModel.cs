/*
 * Keeps the translated texts of a procedure-failure view: three fixed texts, plus a header, a
 * short and a long message whose translation paths the caller sets through
 * ConfigureTextProperties. SetTexts fills all six from the localization provider at construction,
 * on every ConfigureTextProperties call and on each LanguageChanging event, and Dispose removes
 * that subscription. The privacy-notice command looks its address up only when it runs, so it
 * follows the current language.
 */
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.OperatingSystem;
using Core.Lib.ViewModel;
using Microsoft.Practices.Prism.Commands;

namespace FirmwareManager.Common
{
    /// <summary>
    /// The texts and commands shown when a procedure failed: what failed, and a way to e-mail the
    /// support. The texts are translated again on each language change.
    /// </summary>
    public class EmailOnFailureViewModel : BaseViewModel, IEmailOnFailureViewModel
    {
        private const string ContactSupportXPath = "/FirmwareManager/Common/Views/ProcedureFailure/ContactSupport";
        private const string EmailSendingButtonXPath = "/FirmwareManager/Common/Views/ProcedureFailure/SendEmail";
        private const string PrivacyNoticeAddressXPath = "/FirmwareManager/Common/Views/ProcedureFailure/PrivacyNoticeAddress";
        private const string PrivacyNoticeHyperlinkXPath = "/FirmwareManager/Common/Views/ProcedureFailure/PrivacyNotice";
        private readonly IExplorerLauncher explorerLauncher;
        private readonly ILocalizationProvider localizationProvider;
        private string contactSupport;
        private string emailSendingButtonText;
        private DelegateCommand emailSendingCommand;
        private string header;
        private string headerXPath;
        private string privacyNoticeHyperlinkText;
        private string procedureFailedLong;
        private string procedureFailedLongXPath;
        private string procedureFailedShort;
        private string procedureFailedShortXPath;

        public EmailOnFailureViewModel(ILocalizationProvider localizationProvider, IExplorerLauncher explorerLauncher)
        {
            this.localizationProvider = localizationProvider;
            this.explorerLauncher = explorerLauncher;
            this.PrivacyNoticeInBrowserCommand = new DelegateCommand(() => this.explorerLauncher.Start(this.localizationProvider.GetTranslation(PrivacyNoticeAddressXPath)));
            // This subscription keeps the view model reachable from the provider until Dispose
            // removes it.
            this.localizationProvider.LanguageChanging += this.OnLanguageChanging;
            // Before ConfigureTextProperties the three configurable paths are null, so Header and
            // both failure texts start empty.
            this.SetTexts();
        }

        public string ContactDravevioSupport
        {
            get => this.contactSupport;
            set => this.Set(ref this.contactSupport, value, nameof(this.ContactDravevioSupport));
        }

        public string EmailSendingButtonText
        {
            get => this.emailSendingButtonText;
            set => this.Set(ref this.emailSendingButtonText, value, nameof(this.EmailSendingButtonText));
        }

        public DelegateCommand EmailSendingCommand
        {
            get => this.emailSendingCommand;
            set => this.Set(ref this.emailSendingCommand, value, nameof(this.EmailSendingCommand));
        }

        public string Header
        {
            get => this.header;
            set => this.Set(ref this.header, value, nameof(this.Header));
        }

        public string PrivacyNoticeHyperlinkText
        {
            get => this.privacyNoticeHyperlinkText;
            set => this.Set(ref this.privacyNoticeHyperlinkText, value, nameof(this.PrivacyNoticeHyperlinkText));
        }

        /// <summary>
        /// Created once in the constructor and never replaced, so unlike the other properties it
        /// has no change notification.
        /// </summary>
        public DelegateCommand PrivacyNoticeInBrowserCommand { get; }

        public string ProcedureFailedLong
        {
            get => this.procedureFailedLong;
            set => this.Set(ref this.procedureFailedLong, value, nameof(this.ProcedureFailedLong));
        }

        public string ProcedureFailedShort
        {
            get => this.procedureFailedShort;
            set => this.Set(ref this.procedureFailedShort, value, nameof(this.ProcedureFailedShort));
        }

        /// <summary>
        /// Any path may be null or empty, which leaves its text empty; the texts update at once, so
        /// this can be called again while the view is shown.
        /// </summary>
        public void ConfigureTextProperties(string headerXpath, string procedureFailedShortXpath, string procedureFailedLongXpath)
        {
            this.headerXPath = headerXpath;
            this.procedureFailedShortXPath = procedureFailedShortXpath;
            this.procedureFailedLongXPath = procedureFailedLongXpath;
            this.SetTexts();
        }

        /// <summary>
        /// Only unsubscribes from the provider; the disposing flag is not checked.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.localizationProvider.LanguageChanging -= this.OnLanguageChanging;
        }

        /// <summary>
        /// Runs on the provider's LanguageChanging event; besides the fixed texts it translates the
        /// configurable ones again with the paths set last.
        /// </summary>
        private void OnLanguageChanging(object sender, LanguageChangedEventArgs e)
        {
            this.SetTexts();
        }

        private void SetTexts()
        {
            this.ContactDravevioSupport = this.localizationProvider.GetTranslation(ContactSupportXPath);
            this.EmailSendingButtonText = this.localizationProvider.GetTranslation(EmailSendingButtonXPath);
            this.PrivacyNoticeHyperlinkText = this.localizationProvider.GetTranslation(PrivacyNoticeHyperlinkXPath);
            this.Header = this.Translate(this.headerXPath);
            this.ProcedureFailedShort = this.Translate(this.procedureFailedShortXPath);
            this.ProcedureFailedLong = this.Translate(this.procedureFailedLongXPath);
        }

        /// <summary>
        /// A null or empty path gives string.Empty without asking the provider, so
        /// ConfigureTextProperties("h", null, null) leaves both failure texts empty.
        /// </summary>
        private string Translate(string xPath) => string.IsNullOrEmpty(xPath) ? string.Empty : this.localizationProvider.GetTranslation(xPath);

        /// <summary>
        /// Assigns and raises PropertyChanged only when the value differs by Equals, so a repeated
        /// SetTexts notifies only for texts that changed.
        /// </summary>
        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            this.NotifyPropertyChanged(propertyName);
        }
    }
}
