/*
 * Contract for a view model that reports a failed procedure and offers an email-sending command
 * and a privacy notice link. ConfigureTextProperties sets the header and the short and long
 * failure texts from XPath keys.
 */
using Microsoft.Practices.Prism.Commands;
using System.ComponentModel;

namespace FirmwareManager.Common
{
    public interface IEmailOnFailureViewModel : INotifyPropertyChanged
    {
        string ContactDravevioSupport { get; set; }

        string EmailSendingButtonText { get; set; }

        DelegateCommand EmailSendingCommand { get; set; }

        string Header { get; set; }

        string PrivacyNoticeHyperlinkText { get; set; }

        DelegateCommand PrivacyNoticeInBrowserCommand { get; }

        string ProcedureFailedLong { get; set; }

        string ProcedureFailedShort { get; set; }

        void ConfigureTextProperties(string headerXpath, string procedureFailedShortXpath, string procedureFailedLongXpath);
    }
}
