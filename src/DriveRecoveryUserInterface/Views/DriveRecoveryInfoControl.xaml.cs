/*
 * Code-behind for the recovery information control. It starts its own localization resource with
 * the event aggregator, then passes the aggregator on to the child named notesBeforeRecoveryStart
 * when that child is a localization container.
 */
using System.Windows.Controls;
using Core.Lib.Interface;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.DriveRecoveryUserInterface.Views
{
    public partial class DriveRecoveryInfoControl : UserControl, ILocalizationProviderContainer
    {
        #region Fields

        private IEventAggregator aggregator;

        #endregion

        #region Constructors

        public DriveRecoveryInfoControl()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        public ILocalizationProvider Localization
        {
            // Looks up the "loc" resource on each access; it is null when no such resource is
            // found or the resource is not a localization provider.
            get { return this.TryFindResource("loc") as ILocalizationProvider; }
        }

        #endregion

        #region Methods

        public void InitializeLocalizationProvider(IEventAggregator eventAggregator)
        {
            if (this.Localization != null)
            {
                this.Localization.Initialize(eventAggregator, this);
            }

            // Stored before the child is initialized, because the private helper reads this field.
            this.aggregator = eventAggregator;
            this.InitializeLocalizationProvider("notesBeforeRecoveryStart");
        }

        private void InitializeLocalizationProvider(string controlName)
        {
            // A child that is missing or is not a container is skipped without error.
            var providerContainer = this.FindName(controlName) as ILocalizationProviderContainer;
            providerContainer?.InitializeLocalizationProvider(this.aggregator);
        }

        #endregion
    }
}
