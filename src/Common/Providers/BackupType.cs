/*
 * Kinds of backup; FirmwareManagerPathProvider picks the file extension from this value.
 */
namespace FirmwareManager.Common.Providers
{
    public enum BackupType
    {
        ParametersBackup,
        SafetyBackup
    }
}
