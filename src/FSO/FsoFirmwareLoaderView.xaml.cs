using Core.Lib.Interface;
using Core.Lib.Localization;
using Core.UserControls;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FSO
{
    public partial class FsoFirmwareLoaderView : ViewControl, IViewWithClosing, IView
    {
        public FsoFirmwareLoaderView(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            // As in the other loader views, localization is set up only when the "loc" resource exists.
            var localizationProvider = (LocalizationProvider)TryFindResource("loc");
            localizationProvider?.Initialize(eventAggregator, this);
        }
    }
}
