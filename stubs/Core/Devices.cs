// Stand-ins for the host application's backup, restore, drive navigation, progress dialogs and settings,
// working on the in-memory drives of Core.Lib.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Core.Common;
using Core.Events;
using Core.Lib.Interface;

namespace Core.Backup
{
    /// <summary>Writes the drive's parameters as "name=value" lines into the entry "parameters" of a zip.</summary>
    public class BackupCreator : IBackupCreator
    {
        public const string ParametersEntryName = "parameters";

        public ProgressState BackupParametersToZip(IServer server, IDriveParameterSource parameterSource, string path, BackgroundWorker worker)
        {
            if (parameterSource == null || string.IsNullOrEmpty(path))
            {
                return ProgressState.Error;
            }

            var parameters = parameterSource.Parameters.ToList();
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry(ParametersEntryName).Open(), Encoding.UTF8))
            {
                for (var i = 0; i < parameters.Count; i++)
                {
                    writer.WriteLine(parameters[i].Key + "=" + parameters[i].Value);
                    worker?.ReportProgress((i + 1) * 100 / parameters.Count, parameters[i].Key);
                }
            }

            return ProgressState.Success;
        }
    }
}

namespace Core.Common
{
    using Core.Backup;

    /// <summary>Writes the parameters of a backup zip back onto the drive.</summary>
    public class RestoreBackup
    {
        public ProgressState Restore(IServer server, IUiDrive drive, string path, BackgroundWorker worker)
        {
            var target = server.GetParameterSource(drive.Channel, drive.DriveNode);
            if (target == null || !File.Exists(path))
            {
                return ProgressState.Error;
            }

            using (var archive = ZipFile.OpenRead(path))
            {
                var entry = archive.GetEntry(BackupCreator.ParametersEntryName);
                if (entry == null)
                {
                    return ProgressState.Error;
                }

                using (var reader = new StreamReader(entry.Open(), Encoding.UTF8))
                {
                    var lines = reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    for (var i = 0; i < lines.Length; i++)
                    {
                        var separator = lines[i].IndexOf('=');
                        target.Parameters[lines[i].Substring(0, separator)] = lines[i].Substring(separator + 1);
                        worker?.ReportProgress((i + 1) * 100 / lines.Length, lines[i].Substring(0, separator));
                    }
                }
            }

            return ProgressState.Success;
        }
    }
}

namespace Core.Modules.DriveNavigation
{
    /// <summary>Connects and disconnects the drives of a server.</summary>
    public class DriveNavigationManager : IDriveNavigationManager
    {
        private readonly Server server;

        public DriveNavigationManager(Server server)
        {
            this.server = server;
        }

        public event EventHandler Disconnected;

        public event EventHandler ConnectedDrivesRefreshed;

        public IList<DriveNavigationItem> Drives { get; private set; } = new List<DriveNavigationItem>();

        public void Disconnect()
        {
            this.server.Drives.ForEach(x => x.IsConnected = false);
            this.Drives = new List<DriveNavigationItem>();
            this.Disconnected?.Invoke(this, EventArgs.Empty);
        }

        public void RefreshConnectedDrives(bool updaterModeChoice, bool startDiscovery)
        {
            this.server.Drives.ForEach(x => x.IsConnected = true);
            this.Drives = this.server.Drives.Select(x => new DriveNavigationItem(x)).ToList();
            this.ConnectedDrivesRefreshed?.Invoke(this, new ConnectedDrivesRefreshedEventArgs(this.Drives.Count));
        }
    }
}

namespace Core.Utils.Interfaces
{
    /// <summary>Runs the action in the background; the dialog the host shows around it is left out.</summary>
    public class ActionWithProgressProvider : IActionWithProgressProvider
    {
        public CancellationTokenSource Cancellation { get; set; } = new CancellationTokenSource();

        public Task<T> ProgressWithCancellation<T>(Func<CancellationToken, T> action, string title, string text) =>
            Task.Run(() => action(this.Cancellation.Token), this.Cancellation.Token);

        public Task<T> ShowProgress<T>(Func<CancellationToken, T> action, string title, string text, bool isCancellable, bool isIndeterminate, bool showPercentage, bool closeOnFinish) =>
            Task.Run(() => action(this.Cancellation.Token));
    }
}

namespace Core.Properties
{
    public class CoreSettings : ICoreSettings
    {
        public string FirmwareUpdateTemplateFileName { get; set; }

        public string SerialComPort { get; set; }

        /// <summary>The host keeps its settings in memory here: there is nothing to write.</summary>
        public void Save()
        {
        }
    }
}
