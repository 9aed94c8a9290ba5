// Stand-in for the host application's Core.Lib.Interface contracts (drives, views, windows, services).
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Core.Lib.BaseClass;
using Core.Lib.Events;
using Core.Lib.SerialPorts;
using Microsoft.Practices.Prism.PubSubEvents;

namespace Core.Lib.Interface
{
    public delegate bool ViewModelValidator(IViewModel viewModel, ref string translationKey);

    public enum ProgramType
    {
        None,
        Parameter,
        Updater,
        Adm
    }

    public interface IGlobalInfo
    {
        ProgramType Program { get; }
    }

    public interface ICustomLogger
    {
        void Debug(string message);

        void Info(string message);

        void Warn(string message);

        void Error(string message);
    }

    public interface ILocalizationProvider
    {
        event EventHandler<LanguageChangedEventArgs> LanguageChanging;

        string Language { get; }

        string GetTranslation(string key);

        void Initialize(IEventAggregator eventAggregator, object view);
    }

    public interface ILocalizationProviderContainer
    {
        ILocalizationProvider Localization { get; }

        void InitializeLocalizationProvider(IEventAggregator eventAggregator);
    }

    public interface IApplicationFoldersProvider
    {
        string ComposerDocuments { get; }

        string ComposerCommonApplicationData { get; }
    }

    public enum MemoryChipsetType
    {
        Unknown,
        FEROX_2_REV_0
    }

    public class DriveProperties
    {
        public string Kind { get; set; }

        public string ControlBoardType { get; set; }

        public string ControlBoardVersion { get; set; }

        public string SystemSoftwareVersion { get; set; }

        public string LoadingPackageVersion { get; set; }

        public string ProductFamily { get; set; }

        public string ChannelAddress { get; set; }

        public MemoryChipsetType MemoryChipsetType { get; set; }

        public DataSourceType SourceType { get; set; }
    }

    public class DeviceInfo
    {
        public DeviceInfo(string valueString)
        {
            this.ValueString = valueString;
        }

        public string ValueString { get; }
    }

    public interface IDrive
    {
        string Name { get; }

        int Channel { get; }

        int DriveNode { get; }

        void SetLocalControl(bool local);
    }

    public interface IDriveParameterSource
    {
        event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        IDictionary<string, string> Parameters { get; }
    }

    public interface IServer
    {
        bool DriveConnected(int channel, int node);

        IDrive GetDrive(int channel, int node);

        IDriveParameterSource GetParameterSource(int channel, int node);

        int ReadFile(int channel, int node, string driveName, int fileType, string fileName, out byte[] content);

        object ReadValue(string address);

        Core.Lib.Safety.SapMsg ReadMessageFromFSOModule(int channel, int node);

        bool ResetFSOModule(int channel, int node);
    }

    public interface ISuppressibleDrive
    {
        bool SupressReloadMessage { set; }
    }

    public interface IFaultLogger
    {
        IEnumerable<FaultLogMessage> GetMessages();
    }

    public interface IUiDrive : IDrive
    {
        event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        event EventHandler<UserAuthenticationStateChangedEventArgs> UserAuthenticationStateChanged;

        event EventHandler<DriveConnectionFailureEventArgs> DriveConnectionFailure;

        string DriveAddress { get; }

        bool IsConnected { get; }

        bool IsRunning { get; }

        bool IsLocal { get; }

        bool IsUserAuthenticated { get; }

        DriveProperties DriveProperties { get; }

        object Server { get; }

        DeviceInfo GetDeviceInfo(DevInfoCode code);

        IFaultLogger GetFaultLogger();

        ISuppressibleDrive GetSuppressibleDrive();

        bool Reboot();
    }

    public interface IDriveService
    {
        event EventHandler ActiveDriveChanged;

        event EventHandler<RefreshAllDrivesFinishedEventArgs> RefreshAllDrivesFinished;

        IUiDrive GetDrive(int channel, int node);

        List<IUiDrive> GetAllConnectedDrives();
    }

    public interface IActiveDriveService
    {
        IUiDrive ActiveDrive { get; }
    }

    public interface IView
    {
        object DataContext { get; set; }

        bool IsActive { get; set; }

        Func<object> Dispose { get; set; }
    }

    public interface IViewWithClosing : IView
    {
        Func<bool> CanClose { get; set; }
    }

    public interface IViewModel
    {
        IView View { get; }

        string SerializedState { get; }
    }

    public interface IDriveViewModel : IViewModel
    {
        void AttachToDrive(int channel, int node);
    }

    public interface IWindowActivator
    {
        T ActivateWindow<T>(string driveName, int channel, int node, string titleKey, ViewModelValidator validator = null, string title = null) where T : class, IViewModel;

        T ActivateWindow<T>(string identifier, string titleKey, bool resizable, ViewModelValidator validator = null, string title = null) where T : class, IViewModel;

        bool IsExist<T>(string driveName, int channel, int node) where T : class, IViewModel;

        bool IsExist<T>(string identifier) where T : class, IViewModel;

        T GetViewModel<T>(string driveName, int channel, int node) where T : class, IViewModel;

        T GetViewModel<T>(string identifier) where T : class, IViewModel;

        IEnumerable<T> GetViewModels<T>() where T : class, IViewModel;

        void CloseWindow<T>(string identifier) where T : class, IViewModel;

        void CloseWindow<T>(T viewModel) where T : class, IViewModel;
    }

    public enum MenubarCategory
    {
        Tools
    }

    public interface IMenuBar
    {
        void Add(string moduleName, string headerKey, ICommand command, object commandParameter, MenubarCategory category, object owner, string id);
    }

    public interface IControlBoardAndUnitNameConverter
    {
        string ConvertToControlUnitName(string controlBoardType);

        ControlBoardFamily DecodeControlBoardFamily(string controlBoardType);
    }

    public interface IDriveNavigationRegisterCallback
    {
    }

    public interface IIconService
    {
    }

    public interface IUserAuthenticationLogOnUIProcess
    {
        void Authenticate(int channel, int node);
    }

    public interface IDriveAdapterContainer
    {
        bool ItemExist(DriveProperties driveProperties, object adapter, string item);
    }

    public interface IEmailBuilder
    {
    }

    public interface IEmailService
    {
        void AttachCustomFile(string path);

        void LogCustomInfo(string key, string value);

        void SetSubject(string subject);

        void SendEmail();
    }
}
