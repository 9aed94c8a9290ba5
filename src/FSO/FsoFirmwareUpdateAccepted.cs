using Core.Lib.Events;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// The user started the update of the firmware it carries.
    /// </summary>
    public class FsoFirmwareUpdateAccepted : PubSubEvent<IdentifiableEventArgs<FsoFirmwareToBeUploadedDTO>>
    {
    }
}
