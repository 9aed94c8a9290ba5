/*
 * Exposes the resource keyed "loc" as the control's localization provider, looked up on each
 * access; InitializeLocalizationProvider does nothing when that resource is missing or not a
 * provider.
 */
using Core.Lib.Helpers;
using Core.Lib.Interface;
using Microsoft.Practices.Prism.PubSubEvents;
using System.Windows.Controls;

namespace FirmwareManager.Common
{
    public partial class ProcedureFailureControl : UserControl, ILocalizationProviderContainer
    {
        public ProcedureFailureControl()
        {
            this.InitializeComponent();
        }

        public ILocalizationProvider Localization => this.TryFindResource("loc") as ILocalizationProvider;

        public void InitializeLocalizationProvider(IEventAggregator eventAggregator)
        {
            this.Localization?.Initialize(eventAggregator, this);
        }
    }
}
