/*
 * Loads the loader window's XAML, keeps the event aggregator, and initializes the "loc"
 * localization resource when one is found. The explicit IView.DataContext forwards to the
 * control's own DataContext, so code holding only IView sets the binding context of the whole
 * view.
 */
using Core.Lib.Interface;
using Core.Lib.Localization;
using Core.UserControls;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FirmwareLoader
{
  public partial class FirmwareLoaderView : ViewControl, IViewWithClosing, IView
  {
    private readonly IEventAggregator eventAggregator;
    private readonly LocalizationProvider localizationProvider;

    public FirmwareLoaderView(IEventAggregator eventAggregator)
    {
      this.InitializeComponent();
      this.eventAggregator = eventAggregator;
      // A missing resource gives null and skips initialization. A resource of another type makes
      // this direct cast throw.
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
