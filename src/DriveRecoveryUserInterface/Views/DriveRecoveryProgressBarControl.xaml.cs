/*
 * Code-behind for the recovery progress bar control. It starts its "loc" localization resource
 * with the event aggregator, exposes that aggregator as a property, and forwards it to the child
 * named notesDuringOperation when that child is a localization container.
 */
using System.Windows.Controls;
using Core.Lib.Interface;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.DriveRecoveryUserInterface.Views
{
    public partial class DriveRecoveryProgressBarControl : UserControl, ILocalizationProviderContainer
    {
        #region Constructors

        public DriveRecoveryProgressBarControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Filled by InitializeLocalizationProvider and null before that call.
        /// </summary>
        public IEventAggregator EventAggregator { get; private set; }

        public ILocalizationProvider Localization
        {
            get { return this.TryFindResource("loc") as ILocalizationProvider; }
        }

        #endregion

        #region Methods

        public void InitializeLocalizationProvider(IEventAggregator eventAggregator)
        {
            this.Localization?.Initialize(eventAggregator, this);
            // Assigned before the child is initialized, because the helper forwards this property.
            this.EventAggregator = eventAggregator;
            this.InitializeLocalizationProvider("notesDuringOperation");
        }

        /// <summary>
        /// A child that is missing or is not a container is ignored.
        /// </summary>
        private void InitializeLocalizationProvider(string controlName)
        {
            (this.FindName(controlName) as ILocalizationProviderContainer)?.InitializeLocalizationProvider(this.EventAggregator);
        }

        #endregion
    }
}
