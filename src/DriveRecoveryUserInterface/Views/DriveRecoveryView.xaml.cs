/*
 * Hosts the drive recovery screen and implements the closing-view contract through delegate
 * properties that its view model fills in. The constructor starts the "loc" localization resource
 * and forwards the event aggregator to four named child controls, each of which may pass it
 * further down. IsActive raises ActivityChanged only when its value actually changes, and the
 * event is always raised on the UI thread.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.Localization;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.DriveRecoveryUserInterface.Views
{
    public partial class DriveRecoveryView : UserControl, IViewWithClosing
    {
        #region Fields

        private IEventAggregator eventAggregator;
        private bool isActive;
        private LocalizationProvider localizationProvider;
        #endregion

        #region Constructors

        public DriveRecoveryView(IEventAggregator eventAggregator)
        {
            this.InitializeComponent();
            this.eventAggregator = eventAggregator;
            // TryFindResource returns null when the resource is missing, and the null check below
            // covers that case; a resource of another type makes this cast throw.
            this.localizationProvider = (LocalizationProvider)this.TryFindResource("loc");
            if (this.localizationProvider != null)
            {
                this.localizationProvider.Initialize(eventAggregator, this);
            }

            // A child that is missing or does not implement the container interface is skipped.
            this.InitializeLocalizationProvider("driveRecoveryPanelControl");
            this.InitializeLocalizationProvider("driveRecoveryInfoControl");
            this.InitializeLocalizationProvider("driveRecoveryProgressBarControl");
            this.InitializeLocalizationProvider("driveRecoveryFailed");
        }

        #endregion

        #region Events

        public event EventHandler<ContentActiveEventArgs> ActivityChanged;

        #endregion

        #region Properties

        /// <summary>
        /// The explicit interface member forwards to the control's own DataContext, so the view
        /// model's assignment through IView drives WPF binding.
        /// </summary>
        object IView.DataContext
        {
            get => this.DataContext;
            set => this.DataContext = value;
        }

        /// <summary>
        /// Set by the view model; with nothing assigned it stays null.
        /// </summary>
        public Func<bool> CanClose { get; set; }
        public Func<object> Dispose { get; set; }
        public bool HasFocus { get; set; }

        public bool IsActive
        {
            get
            {
                return this.isActive;
            }

            set
            {
                // An unchanged value returns early, so subscribers see only real transitions.
                if (this.isActive == value)
                {
                    return;
                }

                this.isActive = value;
                this.OnActivityChanged(this.isActive);
            }
        }

        public string ModuleName { get; set; }
        public Func<object> ReconnectDataSource { get; set; }

        #endregion

        #region Methods

        public UserControl ToUserControl()
        {
            return this;
        }

        private void InitializeLocalizationProvider(string controlName)
        {
            var providerContainer = this.FindName(controlName) as ILocalizationProviderContainer;
            providerContainer?.InitializeLocalizationProvider(this.eventAggregator);
        }

        private void OnActivityChanged(bool value)
        {
            // Dispatcher.Invoke blocks until the call has run again on the UI thread, which then
            // raises the event.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.OnActivityChanged(value);
                }, DispatcherPriority.Normal);
                return;
            }

            this.ActivityChanged?.Invoke(this, new ContentActiveEventArgs() { IsActive = value });
        }

        #endregion
    }
}
