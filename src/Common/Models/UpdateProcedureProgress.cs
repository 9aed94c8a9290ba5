/*
 * Update procedure stages, numbered in order so that later stages compare greater.
 */
namespace FirmwareManager.Common.Models
{
    public enum UpdateProcedureProgress
    {
        Ready = 0,
        BackupInProgress = 1,
        UpdateInProgress = 2,
        RestoreInProgress = 3
    }
}
