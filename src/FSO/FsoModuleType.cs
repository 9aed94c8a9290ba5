/*
 * FSO module types. Description holds the version string, 1.2 or 2.1; the third member has no
 * Description.
 */
using System.ComponentModel;

namespace FirmwareManager.FSO
{
    public enum FsoModuleType
    {
        [Description("1.2")] Fso12,
        [Description("2.1")] Fso21,
        UnknownOrNotSupported
    }
}
