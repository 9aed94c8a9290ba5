/*
 * Selects which file timestamp is meant: creation, last modification or last access.
 */
namespace FirmwareManager.Common.Models
{
    public enum FileDateType
    {
        Created,
        Modified,
        Accessed
    }
}
