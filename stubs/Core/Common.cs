// Stand-in for the host application's Core.Common, Core.Backup, Core.Events, Core.Properties, Core.Providers
// and Core.Utils types.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Lib.Interface;
using Core.Lib.UserControls.MessageWindowServices;

namespace Core.Common
{
    /// <summary>
    /// One value per outcome; the host's other names for the same outcome are aliases.
    /// </summary>
    public enum ProgressState
    {
        NotSet,
        NotStarted = NotSet,
        Pending = NotSet,
        InProgress,
        Running = InProgress,
        Success,
        OK = Success,
        Succeeded = Success,
        Completed = Success,
        Finished = Success,
        Fail,
        Failed = Fail,
        Canceled,
        Cancelled = Canceled,
        Error,
        Warning,
        CanceledDuringCancelling
    }

    public class ProgressStateEventArgs : EventArgs
    {
        public ProgressStateEventArgs(ProgressState progressState)
        {
            this.ProgressState = progressState;
        }

        public ProgressState ProgressState { get; }
    }

    public static class InstanceContainer
    {
        public static Core.UserControls.Dialogs.ConnectionEnum ConnectionOptions { get; set; }
    }
}

namespace Core.Events
{
    public class ConnectedDrivesRefreshedEventArgs : EventArgs
    {
        public ConnectedDrivesRefreshedEventArgs(int drivesCount)
        {
            this.DrivesCount = drivesCount;
        }

        public int DrivesCount { get; }
    }
}

namespace Core.Backup
{
    using Core.Common;

    public interface IBackupCreator
    {
        ProgressState BackupParametersToZip(IServer server, IDriveParameterSource parameterSource, string path, BackgroundWorker worker);
    }
}

namespace Core.Properties
{
    public interface ICoreSettings
    {
        string FirmwareUpdateTemplateFileName { get; set; }

        string SerialComPort { get; set; }

        void Save();
    }
}

namespace Core.Providers
{
    /// <summary>Error when any task failed, Warning when a task has no result, Info otherwise.</summary>
    public class DialogTypeDeducer : IDialogTypeDeducer
    {
        public DialogType Deduce(List<TaskResult> results)
        {
            if (results.Any(x => x.TaskResultState == TaskResultState.Failure))
            {
                return DialogType.Error;
            }

            return results.Any(x => x.TaskResultState != TaskResultState.Success) ? DialogType.Warning : DialogType.Info;
        }
    }
}

namespace Core.Utils
{
    public static class ThreadUtil
    {
        public static void ExecuteInUiThread(Action action)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }

            dispatcher.Invoke(action);
        }
    }
}

namespace Core.Utils.Interfaces
{
    public interface IActionWithProgressProvider
    {
        Task<T> ProgressWithCancellation<T>(Func<CancellationToken, T> action, string title, string text);

        Task<T> ShowProgress<T>(Func<CancellationToken, T> action, string title, string text, bool isCancellable, bool isIndeterminate, bool showPercentage, bool closeOnFinish);
    }
}

namespace Core.Modules.DriveNavigation
{
    public class DriveNavigationItem
    {
        public DriveNavigationItem(IUiDrive drive)
        {
            this.Drive = drive;
        }

        public IUiDrive Drive { get; }
    }

    public interface IDriveNavigationManager
    {
        event EventHandler Disconnected;

        event EventHandler ConnectedDrivesRefreshed;

        IList<DriveNavigationItem> Drives { get; }

        void Disconnect();

        void RefreshConnectedDrives(bool updaterModeChoice, bool startDiscovery);
    }
}

namespace Core.Modules.OpcServer.Wrapper.OpcAddresses
{
    public static class OpcAddress
    {
        public static string CreateString(int channel, int node, string item) => $"{channel}.{node}.{item}";
    }
}

namespace Core.Services
{
    using Core.Lib.SerialPorts;

    public interface IFb14DriveService
    {
        bool IsFb14DriveConnected { get; }

        SerialPortDevice Drive { get; }
    }
}

namespace Core.Interfaces
{
    using System.IO;

    public interface IDriveFileSystem : IDisposable
    {
        string ReadFileContent(int channel, int node, string fileName);

        bool WriteFile(MemoryStream content, int fileType, string fileName, int channel, int node, string driveName);
    }

    public interface IConfigurationSettingsProvider
    {
        string this[string key] { get; }
    }
}

namespace Core.Safety
{
    public interface ISafetyAuthorizer
    {
        bool Authorize(IUiDrive drive, string password);
    }
}
