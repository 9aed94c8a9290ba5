/*
 * Code-behind for the recovery panel control. Unlike its sibling controls, it only starts its own
 * "loc" localization resource with the event aggregator and forwards the aggregator to no child
 * controls.
 */
using System.Windows.Controls;
using Core.Lib.Interface;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.DriveRecoveryUserInterface.Views
{
    /// <summary>
    /// Interaction logic for DriveRecoveryPanelControl.xaml
    /// </summary>
    public partial class DriveRecoveryPanelControl : UserControl, ILocalizationProviderContainer
    {
        #region Constructors

        public DriveRecoveryPanelControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        public ILocalizationProvider Localization
        {
            // Resolved on each access; null when the resource is missing or of another type.
            get { return this.TryFindResource("loc") as ILocalizationProvider; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing when no localization resource is found.
        /// </summary>
        public void InitializeLocalizationProvider(IEventAggregator eventAggregator)
        {
            if (this.Localization != null)
            {
                this.Localization.Initialize(eventAggregator, this);
            }
        }

        #endregion
    }
}
