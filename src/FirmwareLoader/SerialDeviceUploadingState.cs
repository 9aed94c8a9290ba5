/*
 * Six states of a serial device upload, used by ISerialDeviceUploadingStateMachine.
 */
namespace FirmwareManager.FirmwareLoader
{
    public enum SerialDeviceUploadingState
    {
        NotStarted,
        Uploading,
        Verification,
        Failed,
        DriveReconnectFailed,
        Succeeded
    }
}
