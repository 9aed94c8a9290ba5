/*
 * Code-behind for the serial-device firmware loader view. After loading its XAML, it finds the
 * "loc" resource and, when present, initializes that localization provider with the event
 * aggregator and this view; IView's DataContext maps onto the control's own.
 */
using Core.Lib.Interface;
using Core.Lib.Localization;
using Core.UserControls;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FirmwareLoader
{
  public partial class SerialDeviceFirmwareLoaderView : ViewControl, IViewWithClosing, IView
  {
    private readonly IEventAggregator eventAggregator;
    private readonly LocalizationProvider localizationProvider;

    public SerialDeviceFirmwareLoaderView(IEventAggregator eventAggregator)
    {
      this.InitializeComponent();
      this.eventAggregator = eventAggregator;
      // A missing resource yields null and skips initialization.
      this.localizationProvider = (LocalizationProvider) this.TryFindResource("loc");
      if (this.localizationProvider == null)
        return;
      this.localizationProvider.Initialize(eventAggregator, this);
    }

    object IView.DataContext
    {
      get => this.DataContext;
      set => this.DataContext = value;
    }
  }
}
