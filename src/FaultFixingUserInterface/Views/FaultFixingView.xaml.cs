/*
 * After loading the XAML, initializes the "loc" localization resource if one is found. It then
 * passes the event aggregator to three named child controls. A name that is missing, or a control
 * that does not implement ILocalizationProviderContainer, is skipped through the as-casts.
 */
using Core.Lib.Interface;
using Core.Lib.Localization;
using Core.UserControls;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FaultFixingUserInterface.Views
{
    public partial class FaultFixingView : ViewControl
    {
        public FaultFixingView(IEventAggregator eventAggregator)
        {
            this.InitializeComponent();
            (this.TryFindResource("loc") as LocalizationProvider)?.Initialize(eventAggregator, this);

            // These names must match the x:Name values in the XAML.
            foreach (var controlName in new[] { "notesBeforeFaultFixingStart", "notesDuringOperation", "faultFixingFailed" })
            {
                (this.FindName(controlName) as ILocalizationProviderContainer)?.InitializeLocalizationProvider(eventAggregator);
            }
        }
    }
}
