/*
 * Presents details of the attached device: whether it carries a customization, whether the view is
 * active, and a nested firmware metadata view model set up for drive metadata. Initialize stores
 * the device container and hooks its connection and device-changed events. Each of those events
 * reruns Configure, which raises change notifications and reconfigures the metadata view model
 * from the container's state. Language changes re-raise the customization notification so its
 * translated text is fetched again. Dispose unhooks these handlers and disposes both the container
 * and the metadata view model.
 */
using System;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.ViewModel;
using FirmwareManager.Common.Models;

namespace FirmwareManager.FirmwareLoader
{
  public class DeviceDetailsViewModel: BaseViewModel, IDeviceDetailsViewModel
  {
    /// <summary>
    /// Localization keys handed to the provider; the offline text is used for serial containers and
    /// the online text for any other container.
    /// </summary>
    private const string deviceCustomizationDetectedOfflineXPath = "FirmwareManager/FirmwareLoader/DeviceCustomizationDetectedOffline";
    private const string deviceCustomizationDetectedOnlineXPath = "FirmwareManager/FirmwareLoader/DeviceCustomizationDetectedOnline";
    private const string driveMetadataAdditionalInfoXPath = "FirmwareManager/FirmwareLoader/DriveMetadataAdditionalInfo";
    private const string driveMetadataTitleXPath = "FirmwareManager/FirmwareLoader/DriveMetadataTitle";
    private readonly ILocalizationProvider localizationProvider;
    private IDeviceContainer deviceContainer;
    private string deviceCustomizationDetected;

    public DeviceDetailsViewModel(
      IFirmwareMetadataViewModel deviceMetadataViewModel,
      ILocalizationProvider localizationProvider)
    {
      this.DeviceMetadataViewModel = deviceMetadataViewModel;
      this.localizationProvider = localizationProvider;
      if (localizationProvider == null)
        return;
      localizationProvider.LanguageChanging += new EventHandler<LanguageChangedEventArgs>(this.OnLanguageChanged);
    }

    public string DeviceCustomizationDetected
    {
      get
      {
        // The text is computed on every read rather than taken from the backing field, so raising
        // the change notification is enough to refresh it after a language or device change.
        if (!this.IsDeviceCustomized())
          return string.Empty;
        return this.localizationProvider.GetTranslation(this.deviceContainer is ISerialDeviceContainer ? deviceCustomizationDetectedOfflineXPath : deviceCustomizationDetectedOnlineXPath);
      }
      private set
      {
        if (!(value != this.deviceCustomizationDetected))
          return;
        this.deviceCustomizationDetected = value;
        this.NotifyPropertyChanged(nameof (DeviceCustomizationDetected));
      }
    }

    public IFirmwareMetadataViewModel DeviceMetadataViewModel { get; private set; }

    public bool IsViewActive => this.IsDeviceConnected();

    public void Configure()
    {
      // Both properties are derived from the container, so notifying lets bindings reread them
      // after a connection or device change.
      this.NotifyPropertyChanged(nameof (DeviceCustomizationDetected));
      this.NotifyPropertyChanged(nameof (IsViewActive));
      // When connected, the metadata is built from the device's kind and system software version;
      // when disconnected, only the additional-info and title keys are given.
      if (this.IsDeviceConnected())
        this.DeviceMetadataViewModel.Configure(FirmwareMetadataSource.OnlineDrive, new MetadataConfiguration(string.Empty, this.deviceContainer.Kind, this.deviceContainer.SystemSoftwareVersion, true, driveMetadataTitleXPath));
      else
        this.DeviceMetadataViewModel.Configure(FirmwareMetadataSource.OnlineDrive, new MetadataConfiguration(driveMetadataAdditionalInfoXPath, driveMetadataTitleXPath));
    }

    public void Initialize(IDeviceContainer deviceContainer)
    {
      this.deviceContainer = deviceContainer;
      if (this.deviceContainer == null)
        return;
      // Removing before adding means that calling Initialize again with the same container leaves
      // a single DeviceChanged handler; connection changes go through the same remove-then-add
      // sequence.
      this.deviceContainer.Unsubscribe(new EventHandler<ConnectionChangedEventArgs>(this.OnConnectionChanged));
      this.deviceContainer.Subscribe(new EventHandler<ConnectionChangedEventArgs>(this.OnConnectionChanged));
      this.deviceContainer.DeviceChanged -= new EventHandler(this.OnDeviceChanged);
      this.deviceContainer.DeviceChanged += new EventHandler(this.OnDeviceChanged);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this.deviceContainer != null)
        {
          this.deviceContainer.Unsubscribe(new EventHandler<ConnectionChangedEventArgs>(this.OnConnectionChanged));
          this.deviceContainer.DeviceChanged -= new EventHandler(this.OnDeviceChanged);
          // The view model disposes the container it was given, so the container cannot be reused
          // by its owner afterwards.
          this.deviceContainer.Dispose();
          this.deviceContainer = null;
        }
        if (this.DeviceMetadataViewModel != null)
        {
          this.DeviceMetadataViewModel.Dispose();
          this.DeviceMetadataViewModel = null;
        }
        if (this.localizationProvider != null)
          this.localizationProvider.LanguageChanging -= new EventHandler<LanguageChangedEventArgs>(this.OnLanguageChanged);
      }
      base.Dispose(disposing);
    }

    private bool IsDeviceConnected()
    {
      return this.deviceContainer?.IsConnected ?? false;
    }

    private bool IsDeviceCustomized()
    {
      // A device counts as customized when it is connected and has an internal application id or
      // an application id. If both ids are empty, a non-empty customization pack version alone
      // counts. Example: with both ids empty and a pack version set the result is true; with all
      // three empty it is false.
      if (!this.IsDeviceConnected())
        return false;
      if (string.IsNullOrEmpty(this.deviceContainer.InternalApplicationId) && string.IsNullOrEmpty(this.deviceContainer.ApplicationId))
        return !string.IsNullOrEmpty(this.deviceContainer.CustomizationPackVersion);
      return true;
    }

    private void OnConnectionChanged(object sender, ConnectionChangedEventArgs e)
    {
      this.Configure();
    }

    private void OnDeviceChanged(object sender, EventArgs e)
    {
      this.Configure();
    }

    private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
    {
      // Only the customization text is translated here; the getter fetches the new translation
      // when bindings reread the property.
      this.NotifyPropertyChanged(nameof (DeviceCustomizationDetected));
    }
  }
}
