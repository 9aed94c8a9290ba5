/*
 * Outcomes of the whole uploading process, telling apart whether backup, upload, restore, remote
 * restore or reconnect failed, or which stage succeeded.
 */
namespace FirmwareManager.FirmwareLoader
{
    public enum UploadingProcessResult
    {
        BackupFailed,
        BackupSucceededUploadingFailed,
        UploadingFailed,
        RestoreFailed,
        RemoteRestoreFailed,
        UploadingSucceeded,
        RestoreSucceeded,
        ReconnectFailed
    }
}
