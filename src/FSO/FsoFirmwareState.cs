/*
 * The four states FSO firmware can be in, from Current to Unstable.
 */
namespace FirmwareManager.FSO
{
    public enum FsoFirmwareState
    {
        Current,
        UpToDate,
        ReadyToUpdate,
        Unstable
    }
}
