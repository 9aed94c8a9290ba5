// Stand-in for the host application's loading-package library (Core.Lib.UnicosLoader): package information,
// the package readers and the uploader. The uploader stands in for the device: it records what it loaded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Core.Lib.SerialPorts;

namespace Core.Lib.UnicosLoader.Models
{
    public class SoftwareSetInfo
    {
        public int Number { get; set; }

        public bool IsDefault { get; set; }

        public string Description { get; set; }
    }

    public class LpPackageInfo
    {
        public static readonly LpPackageInfo Empty = new LpPackageInfo();

        public string FirmwareName { get; set; }

        public Version FirmwareVersion { get; set; }

        public string FirmwareVersionText { get; set; }

        public List<string> SupportedDriveTypes { get; set; } = new List<string>();

        public List<SoftwareSetInfo> SoftwareSets { get; set; } = new List<SoftwareSetInfo>();

        public static bool IsValid(LpPackageInfo info) => info != null && !ReferenceEquals(info, Empty) && info.SoftwareSets.Count > 0;

        public bool HasNameAndVersion() => !string.IsNullOrEmpty(this.FirmwareName) && this.FirmwareVersion != null;

        public bool IsDriveTypeSupported(string driveType) =>
            this.SupportedDriveTypes.Any(x => string.Equals(x, driveType, StringComparison.OrdinalIgnoreCase));
    }
}

namespace Core.Lib.UnicosLoader.PackageReaders
{
    using Core.Lib.UnicosLoader.Models;

    public interface IPackageReader
    {
        LpPackageInfo ReadPackageInfo(string path);
    }

    public interface IPackageReaderSelector
    {
        IPackageReader GetReader(string path);
    }

    /// <summary>
    /// Reads the stand-in package format: text lines "Name=", "Version=", "DriveTypes=a;b" and
    /// "SoftwareSet=number;description[;default]".
    /// </summary>
    public class LpPackageReader : IPackageReader
    {
        public LpPackageInfo ReadPackageInfo(string path)
        {
            if (!File.Exists(path))
            {
                return LpPackageInfo.Empty;
            }

            var info = new LpPackageInfo();
            foreach (var line in File.ReadAllLines(path))
            {
                var separator = line.IndexOf('=');
                if (separator < 0)
                {
                    continue;
                }

                var key = line.Substring(0, separator).Trim();
                var value = line.Substring(separator + 1).Trim();
                switch (key)
                {
                    case "Name":
                        info.FirmwareName = value;
                        break;
                    case "Version":
                        info.FirmwareVersionText = value;
                        info.FirmwareVersion = Version.TryParse(value, out var version) ? version : null;
                        break;
                    case "DriveTypes":
                        info.SupportedDriveTypes = value.Split(';').Select(x => x.Trim()).ToList();
                        break;
                    case "SoftwareSet":
                        var parts = value.Split(';');
                        info.SoftwareSets.Add(new SoftwareSetInfo
                        {
                            Number = int.Parse(parts[0], CultureInfo.InvariantCulture),
                            Description = parts.Length > 1 ? parts[1] : string.Empty,
                            IsDefault = parts.Length > 2 && parts[2].Trim() == "default"
                        });
                        break;
                }
            }

            return info;
        }
    }

    public class PackageReaderSelector : IPackageReaderSelector
    {
        public IPackageReader GetReader(string path) =>
            string.Equals(Path.GetExtension(path), ".lp", StringComparison.OrdinalIgnoreCase) ? new LpPackageReader() : null;
    }
}

namespace Core.Lib.UnicosLoader.NativeWrappers
{
    public class OperationResult
    {
        public OperationResult(bool success, string errorsText)
        {
            this.Success = success;
            this.ErrorsText = errorsText;
        }

        public bool Success { get; }

        public string ErrorsText { get; }
    }
}

namespace Core.Lib.UnicosLoader.Managers
{
    using Core.Lib.UnicosLoader.NativeWrappers;
    using Core.Lib.UnicosLoader.PackageReaders;

    public interface IUnicosLoadingPackageUploader : IDisposable
    {
        Action<int> DownloadProgressChanged { get; set; }

        Action<string> DownloadDebugCallback { get; set; }

        string LogFileNamePath { get; }

        void SelectNode(int node);

        OperationResult LoadSoftwareSet(int softwareSetNumber, ComPort port);
    }

    public interface IUnicosLoadingPackageUploaderFactory
    {
        IUnicosLoadingPackageUploader Create(string packagePath);
    }

    /// <summary>What one upload put on a device.</summary>
    public class LoadedSoftwareSet
    {
        public string PackagePath { get; set; }

        public int Node { get; set; }

        public ComPort Port { get; set; }

        public int SoftwareSetNumber { get; set; }
    }

    /// <summary>
    /// The devices behind the serial ports: every upload is recorded here. Ports listed in
    /// <see cref="UnreachablePorts"/> refuse the upload.
    /// </summary>
    public class UnicosLoadingPackageUploaderFactory : IUnicosLoadingPackageUploaderFactory
    {
        public List<LoadedSoftwareSet> Loaded { get; } = new List<LoadedSoftwareSet>();

        public List<ComPort> UnreachablePorts { get; } = new List<ComPort>();

        public IUnicosLoadingPackageUploader Create(string packagePath) => new Uploader(this, packagePath);

        private class Uploader : IUnicosLoadingPackageUploader
        {
            private readonly UnicosLoadingPackageUploaderFactory device;
            private readonly string packagePath;
            private int node;

            public Uploader(UnicosLoadingPackageUploaderFactory device, string packagePath)
            {
                this.device = device;
                this.packagePath = packagePath;
                this.LogFileNamePath = Path.Combine(Path.GetTempPath(), "upload_" + Guid.NewGuid().ToString("N") + ".log");
            }

            public Action<int> DownloadProgressChanged { get; set; }

            public Action<string> DownloadDebugCallback { get; set; }

            public string LogFileNamePath { get; }

            public void SelectNode(int node) => this.node = node;

            public OperationResult LoadSoftwareSet(int softwareSetNumber, ComPort port)
            {
                var package = new LpPackageReader().ReadPackageInfo(this.packagePath);
                string error = null;
                if (ComPort.IsNullOrInvalid(port) || this.device.UnreachablePorts.Contains(port))
                {
                    error = "No device answers on port " + port;
                }
                else if (package.SoftwareSets.All(x => x.Number != softwareSetNumber))
                {
                    error = "The package has no software set " + softwareSetNumber;
                }

                File.AppendAllText(this.LogFileNamePath, $"Loading set {softwareSetNumber} of {this.packagePath} on node {this.node}, port {port}: {error ?? "done"}{Environment.NewLine}");
                if (error != null)
                {
                    this.DownloadDebugCallback?.Invoke(error);
                    return new OperationResult(false, error);
                }

                for (int percent = 0; percent <= 100; percent += 25)
                {
                    this.DownloadProgressChanged?.Invoke(percent);
                }

                lock (this.device.Loaded)
                {
                    this.device.Loaded.Add(new LoadedSoftwareSet { PackagePath = this.packagePath, Node = this.node, Port = port, SoftwareSetNumber = softwareSetNumber });
                }

                return new OperationResult(true, string.Empty);
            }

            public void Dispose()
            {
            }
        }
    }
}
