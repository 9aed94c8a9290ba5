/*
 * Runs firmware loading for a drive by wiring the package selector and uploading-process view
 * models to a shared identifier and to the drive container. It starts an upload when a package
 * load is accepted for that identifier. AttachToDrive connects the container to a channel and node
 * and then hooks its connection and authentication events. Connection changes refresh the view's
 * active flag, and losing authentication publishes a close request for this view model. Closing is
 * refused while an upload runs, and Dispose unhooks events, then detaches and disposes the
 * container before the base cleanup.
 */
using System;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using Core.Lib.ViewModel;
using Core.Lib.ViewModel.Events;
using FirmwareManager.Common.Models;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FirmwareLoader
{
  internal class DriveFirmwareLoaderViewModel: FirmwareLoaderViewModel, IDriveViewModel
  {
    private IDriveContainer driveContainer;

    public DriveFirmwareLoaderViewModel(ICustomLogger logger, IEventAggregator eventAggregator, IDriveContainer driveContainer, IPackageSelectorViewModel packageSelectorViewModel, IDriveUploadingProcessViewModel uploadingProcessViewModel, ISummaryViewModel summaryViewModel) : base(logger, eventAggregator, packageSelectorViewModel, summaryViewModel)
    {
      this.UploadingProcessViewModel = uploadingProcessViewModel;
      this.driveContainer = driveContainer;
    }

    /// <summary>
    /// The view reads CanClose through a lambda, so each close attempt sees the upload state at
    /// that moment.
    /// </summary>
    public override bool CanClose => !this.UploadingProcessViewModel.IsProcessRunning;

    public IDriveUploadingProcessViewModel UploadingProcessViewModel { get; }

    public override bool IsViewActive => this.driveContainer?.IsConnected ?? false;

    public void AttachToDrive(int channel, int node)
    {
      this.driveContainer.AttachToDrive(channel, node);
      this.SubscribeToDriveEvents();
    }

    public override void Initialize()
    {
      // Both child view models receive the same identifier, which is what the identifier check on
      // accepted packages matches against; the package selector also gets the drive container.
      this.PackageSelectorViewModel.Initialize(this.SharedViewModelIdentifer, this.driveContainer, false);
      this.UploadingProcessViewModel.Initialize(this.SharedViewModelIdentifer);
      base.Initialize();
    }

    internal override ComPort GetComPort()
    {
      return this.driveContainer?.ConnectionPort;
    }

    protected override IView CreateView()
    {
      return new FirmwareLoaderView(this.EventAggregator)
      {
        DataContext = this,
        IsActive = this.IsViewActive,
        CanClose = () => this.CanClose
      };
    }

    protected override void Dispose(bool disposing)
    {
      // Unsubscribing has to run before the field is nulled, because UnsubscribeDriveEvents does
      // nothing once the container is null.
      this.UnsubscribeDriveEvents();
      if (this.driveContainer != null)
      {
        this.driveContainer.Detach();
        this.driveContainer.Dispose();
        this.driveContainer = null;
      }
      base.Dispose(disposing);
    }

    protected override void OnLoadingPackageAccepted(IdentifiableEventArgs<FirmwareUploadInput> args)
    {
      base.OnLoadingPackageAccepted(args);
      // The base handler runs for every accepted package, but only events carrying this instance's
      // identifier start an upload on this drive, so other loaders sharing the aggregator are
      // ignored.
      if (args?.Identifier != this.SharedViewModelIdentifer)
        return;
      this.UploadingProcessViewModel.InitializeProcess(this.driveContainer, args.Payload);
    }

    protected override void SubscribeToDriveEvents()
    {
      if (this.driveContainer == null)
        return;
      this.UnsubscribeDriveEvents();
      this.driveContainer.Subscribe(new EventHandler<ConnectionChangedEventArgs>(this.OnConnectionChanged));
      this.driveContainer.Subscribe(new EventHandler<UserAuthenticationStateChangedEventArgs>(this.DriveUserAuthenticationStateChangedHandler));
    }

    protected override void UnsubscribeDriveEvents()
    {
      if (this.driveContainer == null)
        return;
      this.driveContainer.Unsubscribe(new EventHandler<ConnectionChangedEventArgs>(this.OnConnectionChanged));
      this.driveContainer.Unsubscribe(new EventHandler<UserAuthenticationStateChangedEventArgs>(this.DriveUserAuthenticationStateChangedHandler));
    }

    private void DriveUserAuthenticationStateChangedHandler(
      object sender,
      UserAuthenticationStateChangedEventArgs e)
    {
      if (e == null)
        return;
      IDrive drive = e.Drive;
      // Only a loss of authentication matters: an authenticated state returns without action,
      // otherwise a close request naming this type and the drive is published.
      if (e.IsUserAuthenticated)
        return;
      this.EventAggregator.GetEvent<DriveViewModelCloseRequestedEvent>().Publish(new DriveViewModelCloseRequestedEventArgs(this.GetType(), drive));
    }

    private void OnConnectionChanged(object sender, ConnectionChangedEventArgs e)
    {
      // Refreshes the view's active state from the container's current connection state.
      this.View.IsActive = this.IsViewActive;
    }
  }
}
