/*
 * Two choices of control mode; as the first member, Remote is the default value.
 */
namespace FirmwareManager.Common.Models
{
    public enum ControlModeSelection
    {
        Remote,
        Local
    }
}
