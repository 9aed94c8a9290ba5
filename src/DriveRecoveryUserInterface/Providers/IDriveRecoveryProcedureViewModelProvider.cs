/*
 * Creates a determinate progress view model for recovering the given affected serial port device.
 */
using Core.Lib.SerialPorts;
using FirmwareManager.Common;

namespace FirmwareManager.DriveRecoveryUserInterface.Providers
{
    public interface IDriveRecoveryProcedureViewModelProvider
    {
        IDeterminateProgressViewModel GetDriveRecoveryProgressViewModel(SerialPortDevice affectedDevice);
    }
}
