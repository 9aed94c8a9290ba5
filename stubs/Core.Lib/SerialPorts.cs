// Stand-in for the host application's Core.Lib.SerialPorts types.
using System;
using System.Collections.Generic;
using System.Threading;
using Core.Lib.Interface;

namespace Core.Lib.SerialPorts
{
    public class ComPort : IEquatable<ComPort>
    {
        public static readonly ComPort Empty = new ComPort(string.Empty);

        public static readonly ComPort ImproperType = new ComPort(string.Empty);

        public ComPort(string name)
        {
            this.Name = name ?? string.Empty;
            int.TryParse(this.Name.ToUpperInvariant().Replace("COM", string.Empty), out var number);
            this.Number = this.Name.StartsWith("COM", StringComparison.OrdinalIgnoreCase) ? number : 0;
        }

        public string Name { get; }

        public string DisplayName => this.Name;

        public int Number { get; }

        public bool IsValid => this.Number > 0;

        public static bool IsNullOrInvalid(ComPort port) => port == null || !port.IsValid;

        public ComPort Clone() => new ComPort(this.Name);

        public bool Equals(ComPort other) => other != null && string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => this.Equals(obj as ComPort);

        public override int GetHashCode() => this.Name.ToUpperInvariant().GetHashCode();

        public override string ToString() => this.Name;
    }

    public class SerialPortDevice
    {
        public static readonly SerialPortDevice Empty = new SerialPortDevice();

        public ComPort Port { get; set; } = ComPort.Empty;

        public int DeviceNode { get; set; }

        public string ControlBoardType { get; set; }

        public string SystemSoftware { get; set; }

        public string DeviceType { get; set; }

        public string ApplicationId { get; set; }

        public string InternalApplicationId { get; set; }

        public string CustomizationPackVersion { get; set; }
    }

    public interface ISerialPortProvider : IDisposable
    {
        IEnumerable<ComPort> GetAvailableSerialPorts();

        ComPort GetSerialPort(IUiDrive drive);

        bool IsPortAccessible(ComPort port, int readTimeout, int writeTimeout);
    }

    public interface ISerialPortDeviceScanner : IDisposable
    {
        List<SerialPortDevice> Scan(List<ComPort> ports, CancellationToken token);

        List<SerialPortDevice> ScanForFb14(List<ComPort> ports, CancellationToken token);
    }
}
