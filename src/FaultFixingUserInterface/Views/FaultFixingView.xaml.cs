using System;
using System.Windows.Controls;
using Core.Lib.Interface;
using Core.Lib.Localization;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FaultFixingUserInterface.Views
{
    public partial class FaultFixingView : UserControl, IViewWithClosing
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

        object IView.DataContext
        {
            get => this.DataContext;
            set => this.DataContext = value;
        }

        public Func<bool> CanClose { get; set; }

        public Func<object> Dispose { get; set; }

        public bool IsActive { get; set; }
    }
}
