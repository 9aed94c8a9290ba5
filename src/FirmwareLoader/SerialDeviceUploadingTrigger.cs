/*
 * Triggers fired into the serial device uploading state machine, including Reset.
 */
namespace FirmwareManager.FirmwareLoader
{
    public enum SerialDeviceUploadingTrigger
    {
        Started,
        Failed,
        DriveReconnectFailed,
        Succeeded,
        Reset
    }
}
