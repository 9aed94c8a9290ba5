/*
 * Triggers for the FSO update information step. IFsoFirmwareUploadVerifier.GetFsoUpdateInformation
 * returns one of them, and each Description equals its member name.
 */
using System.ComponentModel;

namespace FirmwareManager.FSO
{
    public enum FsoUpdateInformationTrigger
    {
        [Description("UpdateIsNeeded")] UpdateIsNeeded,
        [Description("UpdateIsNotNeeded")] UpdateIsNotNeeded,
        [Description("NotCompatible")] NotCompatible,
        [Description("StartUploadingRequested")]StartUploadingRequested,
        [Description("MayNeedUpdate")] MayNeedUpdate
    }
}
