namespace FirmwareManager.FirmwareLoader
{
	using Core.Lib;
	using Core.Lib.Events;
	using Core.Lib.Interface;
	using Core.Lib.SerialPorts;

	using FirmwareManager.Common.Models;

	using Microsoft.Practices.Prism.PubSubEvents;

	/// <summary>
	/// Defines the <see cref="SerialDeviceFirmwareLoaderViewModel" />.
	/// </summary>
	internal class SerialDeviceFirmwareLoaderViewModel : FirmwareLoaderViewModel
	{
		#region Fields

		/// <summary>
		/// Defines the deviceContainer.
		/// </summary>
		private ISerialDeviceContainer deviceContainer;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SerialDeviceFirmwareLoaderViewModel"/> class.
		/// </summary>
		/// <param name="logger">The logger<see cref="ICustomLogger"/>.</param>
		/// <param name="eventAggregator">The eventAggregator<see cref="IEventAggregator"/>.</param>
		/// <param name="deviceContainer">The deviceContainer<see cref="ISerialDeviceContainer"/>.</param>
		/// <param name="packageSelectorViewModel">The packageSelectorViewModel<see cref="IPackageSelectorViewModel"/>.</param>
		/// <param name="uploadingProcessViewModel">The uploadingProcessViewModel<see cref="ISerialDeviceUploadingProcessViewModel"/>.</param>
		/// <param name="summaryViewModel">The summaryViewModel<see cref="ISummaryViewModel"/>.</param>
		public SerialDeviceFirmwareLoaderViewModel(ICustomLogger logger,
			IEventAggregator eventAggregator,
			ISerialDeviceContainer deviceContainer,
			IPackageSelectorViewModel packageSelectorViewModel,
			ISerialDeviceUploadingProcessViewModel uploadingProcessViewModel,
			ISummaryViewModel summaryViewModel)
			: base(logger, eventAggregator, packageSelectorViewModel, summaryViewModel)
		{
			this.deviceContainer = deviceContainer;

			this.UploadingProcessViewModel = uploadingProcessViewModel;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets a value indicating whether CanClose.
		/// </summary>
		public override bool CanClose
		{
			get
			{
				// The window cannot close while the upload reports it is running.
				return !this.UploadingProcessViewModel.IsProcessRunning;
			}
		}

		/// <summary>
		/// Gets the UploadingProcessViewModel.
		/// </summary>
		public ISerialDeviceUploadingProcessViewModel UploadingProcessViewModel { get; }

		/// <summary>
		/// Gets a value indicating whether IsViewActive.
		/// </summary>
		public override bool IsViewActive
		{
			get
			{
				// The view is inactive when there is no container (after Dispose) or when the
				// drive is not connected.
				return this.deviceContainer?.IsConnected ?? false;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// The AttachToDevice.
		/// </summary>
		/// <param name="device">The device<see cref="SerialPortDevice"/>.</param>
		public void AttachToDevice(SerialPortDevice device)
		{
			// The view must already exist here. Its active flag is recomputed because attaching
			// may change the connection state.
			this.deviceContainer.AttachToDevice(device);

			this.View.IsActive = this.IsViewActive;
		}

		/// <summary>
		/// The Initialize.
		/// </summary>
		public override void Initialize()
		{
			// The children receive the shared identifier before base initialization. The uploading
			// view model tags its FirmwareUploadFinishedEvent with it, so a listener can match the
			// event to this loader.
			this.PackageSelectorViewModel.Initialize(this.SharedViewModelIdentifer, this.deviceContainer, true);
			this.UploadingProcessViewModel.Initialize(this.SharedViewModelIdentifer);

			base.Initialize();
		}

		/// <summary>
		/// The GetComPort.
		/// </summary>
		/// <returns>The <see cref="ComPort"/>.</returns>
		internal override ComPort GetComPort()
		{
			// Returns null after Dispose has cleared the container.
			return this.deviceContainer?.ConnectionPort;
		}

		/// <summary>
		/// The CreateView.
		/// </summary>
		/// <returns>The <see cref="IView"/>.</returns>
		protected override IView CreateView()
		{
			return new SerialDeviceFirmwareLoaderView(this.EventAggregator)
			{
				DataContext = this,
				IsActive = this.IsViewActive,
				CanClose = () => this.CanClose
			};
		}

		/// <summary>
		/// The Dispose.
		/// </summary>
		/// <param name="disposing">The disposing<see cref="bool"/>.</param>
		protected override void Dispose(bool disposing)
		{
			// The drive is detached before the container is disposed. Nulling the field makes a
			// repeated Dispose skip this block and turns IsViewActive false afterwards.
			this.UnsubscribeDriveEvents();

			if (this.deviceContainer != null)
			{
				this.deviceContainer.Detach();
				this.deviceContainer.Dispose();
				this.deviceContainer = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// The OnLoadingPackageAccepted.
		/// </summary>
		/// <param name="args">The args<see cref="IdentifiableEventArgs{FirmwareUploadInput}"/>.</param>
		protected override void OnLoadingPackageAccepted(IdentifiableEventArgs<FirmwareUploadInput> args)
		{
			base.OnLoadingPackageAccepted(args);
			if (args?.Identifier != this.SharedViewModelIdentifer)
			{
				return;
			}

			// The accepted package and this container supply the drive details and the time
			// estimate. If the drive is disconnected or the payload is empty, the upload view
			// model keeps its previous values.
			this.UploadingProcessViewModel.InitializeProcess(this.deviceContainer, args.Payload);
		}

		#endregion
	}
}
