// Stand-ins for the host application's drives and services, kept in memory: a drive with its parameters,
// files and values, the server that reaches the drives, the drive service, serial ports with the devices
// behind them, and the small host services (logger, folders, file names, sleep, dispatcher).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Core.Lib.BaseClass;
using Core.Lib.Events;
using Core.Lib.Files;
using Core.Lib.Interface;
using Core.Lib.OperatingSystem;
using Core.Lib.Safety;
using Core.Lib.SerialPorts;
using Core.Lib.Threading;

namespace Core.Lib.Interface
{
    /// <summary>A drive: settable state, its parameters, its files and its other values.</summary>
    public class Drive : IUiDrive, ISuppressibleDrive, IDriveParameterSource, IFaultLogger
    {
        private bool isConnected = true;

        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        public event EventHandler<UserAuthenticationStateChangedEventArgs> UserAuthenticationStateChanged;

        /// <summary>An in-memory drive does not lose its connection.</summary>
        public event EventHandler<DriveConnectionFailureEventArgs> DriveConnectionFailure
        {
            add { }
            remove { }
        }

        public string Name { get; set; }

        public int Channel { get; set; }

        public int DriveNode { get; set; }

        public string DriveAddress { get; set; }

        public bool IsConnected
        {
            get => this.isConnected;
            set
            {
                if (this.isConnected == value)
                {
                    return;
                }

                this.isConnected = value;
                this.ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(value));
            }
        }

        public bool IsRunning { get; set; }

        public bool IsLocal { get; set; }

        public bool IsUserAuthenticated { get; set; } = true;

        public bool SupressReloadMessage { get; set; }

        /// <summary>The password the drive's safety module accepts.</summary>
        public string SafetyPassword { get; set; }

        public int Reboots { get; private set; }

        public DriveProperties DriveProperties { get; set; } = new DriveProperties();

        public object Server { get; set; }

        public Dictionary<DevInfoCode, string> DeviceInfo { get; } = new Dictionary<DevInfoCode, string>();

        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public List<FaultLogMessage> FaultLog { get; } = new List<FaultLogMessage>();

        public DeviceInfo GetDeviceInfo(DevInfoCode code) => this.DeviceInfo.TryGetValue(code, out var value) ? new DeviceInfo(value) : null;

        public IFaultLogger GetFaultLogger() => this;

        public IEnumerable<FaultLogMessage> GetMessages() => this.FaultLog.ToList();

        public ISuppressibleDrive GetSuppressibleDrive() => this;

        public bool Reboot()
        {
            if (!this.IsConnected)
            {
                return false;
            }

            this.Reboots++;
            this.IsConnected = false;
            this.IsConnected = true;
            return true;
        }

        public void SetLocalControl(bool local) => this.IsLocal = local;

        public void SetUserAuthenticated(bool authenticated)
        {
            this.IsUserAuthenticated = authenticated;
            this.UserAuthenticationStateChanged?.Invoke(this, new UserAuthenticationStateChangedEventArgs(this, authenticated));
        }
    }

    /// <summary>The server that reaches the drives it holds and their FSO modules.</summary>
    public class Server : IServer
    {
        public List<Drive> Drives { get; } = new List<Drive>();

        public Drive Add(Drive drive)
        {
            drive.Server = this;
            this.Drives.Add(drive);
            return drive;
        }

        public Drive Find(int channel, int node) => this.Drives.FirstOrDefault(x => x.Channel == channel && x.DriveNode == node);

        public bool DriveConnected(int channel, int node) => this.Find(channel, node)?.IsConnected == true;

        public IDrive GetDrive(int channel, int node) => this.Find(channel, node);

        public IDriveParameterSource GetParameterSource(int channel, int node)
        {
            var drive = this.Find(channel, node);
            return drive?.IsConnected == true ? drive : null;
        }

        public int ReadFile(int channel, int node, string driveName, int fileType, string fileName, out byte[] content)
        {
            content = null;
            var drive = this.Find(channel, node);
            if (drive?.IsConnected != true || !drive.Files.TryGetValue(fileName, out var stored))
            {
                return -1;
            }

            content = stored.ToArray();
            return 0;
        }

        public object ReadValue(string address)
        {
            var parts = address.Split(new[] { '.' }, 3);
            var drive = this.Find(int.Parse(parts[0]), int.Parse(parts[1]));
            return drive?.IsConnected == true && drive.Values.TryGetValue(parts[2], out var value) ? value : null;
        }

        /// <summary>Resets of the drives' FSO modules.</summary>
        public int FsoResets { get; private set; }

        /// <summary>SAP messages of the FSO modules, waiting until read.</summary>
        public Queue<SapMsg> FsoMessages { get; } = new Queue<SapMsg>();

        public SapMsg ReadMessageFromFSOModule(int channel, int node) =>
            this.DriveConnected(channel, node) && this.FsoMessages.Count > 0 ? this.FsoMessages.Dequeue() : SapMsg.SAP_EMPTY;

        public bool ResetFSOModule(int channel, int node)
        {
            if (!this.DriveConnected(channel, node))
            {
                return false;
            }

            this.FsoResets++;
            return true;
        }
    }

    /// <summary>The drives of a server, one of them active.</summary>
    public class DriveService : IDriveService, IActiveDriveService
    {
        private readonly Server server;
        private IUiDrive activeDrive;

        public DriveService(Server server)
        {
            this.server = server;
        }

        public event EventHandler ActiveDriveChanged;

        public event EventHandler<RefreshAllDrivesFinishedEventArgs> RefreshAllDrivesFinished;

        public IUiDrive ActiveDrive
        {
            get => this.activeDrive;
            set
            {
                this.activeDrive = value;
                this.ActiveDriveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IUiDrive GetDrive(int channel, int node) => this.server.Find(channel, node);

        public List<IUiDrive> GetAllConnectedDrives() => this.server.Drives.Where(x => x.IsConnected).Cast<IUiDrive>().ToList();

        public void RefreshAllDrives(bool userFired) => this.RefreshAllDrivesFinished?.Invoke(this, new RefreshAllDrivesFinishedEventArgs { UserFired = userFired });
    }

    /// <summary>The board type is the control unit's name; its family is read from "ZCU-1x", "ZCU-1x-2" or "BCU-x2".</summary>
    public class ControlBoardAndUnitNameConverter : IControlBoardAndUnitNameConverter
    {
        public string ConvertToControlUnitName(string controlBoardType) => controlBoardType ?? string.Empty;

        public ControlBoardFamily DecodeControlBoardFamily(string controlBoardType)
        {
            var unit = this.ConvertToControlUnitName(controlBoardType).ToUpperInvariant();
            if (Regex.IsMatch(unit, @"^ZCU-1\d-2$"))
            {
                return ControlBoardFamily.ZCU_1X_2;
            }

            if (Regex.IsMatch(unit, @"^ZCU-1\d$"))
            {
                return ControlBoardFamily.ZCU_1X;
            }

            return Regex.IsMatch(unit, @"^BCU-\d2$") ? ControlBoardFamily.BCU_X2 : ControlBoardFamily.Unknown;
        }
    }

    public class GlobalInfo : IGlobalInfo
    {
        public ProgramType Program { get; set; } = ProgramType.Parameter;
    }

    public class ApplicationFoldersProvider : IApplicationFoldersProvider
    {
        public string ComposerDocuments { get; set; }

        public string ComposerCommonApplicationData { get; set; }
    }

    /// <summary>Writes every line it is given to the trace listeners.</summary>
    public class Logger : ICustomLogger
    {
        public void Debug(string message) => this.Write("DEBUG", message);

        public void Info(string message) => this.Write("INFO", message);

        public void Warn(string message) => this.Write("WARN", message);

        public void Error(string message) => this.Write("ERROR", message);

        private void Write(string level, string message) => System.Diagnostics.Trace.WriteLine(level + " " + message);
    }
}

namespace Core.Lib.SerialPorts
{
    /// <summary>The serial ports of the machine and the devices behind them.</summary>
    public class SerialPortProvider : ISerialPortProvider
    {
        public List<ComPort> Ports { get; } = new List<ComPort>();

        public List<SerialPortDevice> Devices { get; } = new List<SerialPortDevice>();

        public List<SerialPortDevice> DevicesWithFb14 { get; } = new List<SerialPortDevice>();

        public IEnumerable<ComPort> GetAvailableSerialPorts() => this.Ports.ToList();

        public ComPort GetSerialPort(IUiDrive drive) => new ComPort(drive?.DriveProperties?.ChannelAddress);

        public bool IsPortAccessible(ComPort port, int readTimeout, int writeTimeout) => this.Ports.Contains(port);

        public void Dispose()
        {
        }
    }

    /// <summary>Finds the devices behind the ports it is asked to scan.</summary>
    public class SerialPortDeviceScanner : ISerialPortDeviceScanner
    {
        private readonly SerialPortProvider serialPortProvider;

        public SerialPortDeviceScanner(SerialPortProvider serialPortProvider)
        {
            this.serialPortProvider = serialPortProvider;
        }

        public List<SerialPortDevice> Scan(List<ComPort> ports, CancellationToken token) => Find(this.serialPortProvider.Devices, ports, token);

        public List<SerialPortDevice> ScanForFb14(List<ComPort> ports, CancellationToken token) => Find(this.serialPortProvider.DevicesWithFb14, ports, token);

        public void Dispose()
        {
        }

        private static List<SerialPortDevice> Find(List<SerialPortDevice> devices, List<ComPort> ports, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            return devices.Where(x => ports.Contains(x.Port)).ToList();
        }
    }
}

namespace Core.Lib.Files
{
    public class FileNameGenerator : IFileNameGenerator
    {
        public string GetNextAvailableFileName(string directory, string fileName, string extension, uint startingIndex)
        {
            var candidate = Path.Combine(directory, fileName + "." + extension);
            for (var index = startingIndex; File.Exists(candidate); index++)
            {
                candidate = Path.Combine(directory, $"{fileName}_{index}.{extension}");
            }

            return candidate;
        }

        public string RemoveInvalidCharacters(string fileName) =>
            new string((fileName ?? string.Empty).Where(x => !Path.GetInvalidFileNameChars().Contains(x)).ToArray());
    }
}

namespace Core.Lib.OperatingSystem
{
    /// <summary>Keeping the machine awake is the operating system's: the requests are taken and nothing is held here.</summary>
    public class SystemStateManager : ISystemStateManager
    {
        public void PreventSleep()
        {
        }

        public void AllowSleep()
        {
        }
    }
}

namespace Core.Lib.Threading
{
    /// <summary>Runs the action on the calling thread.</summary>
    public class DispatcherProxy : IDispatcherProxy
    {
        public void Invoke(Action action) => action();
    }
}

namespace Core.Lib.Files
{
    /// <summary>The folder dialog: the user keeps the path it proposes.</summary>
    public class FolderManager : IFolderManager
    {
        public string GetPathForSingleFiles(string path) => path;
    }
}
