using Core.Lib.Events;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// The update procedure ended, successfully or not.
    /// </summary>
    public class FsoFirmwareUploadFinishedEvent : PubSubEvent<IdentifiableEventArgs<FsoUpdateFinishedResult>>
    {
    }
}
