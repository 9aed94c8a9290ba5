using Core.Lib.Events;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// The update decision of the window with the identifier.
    /// </summary>
    public class FsoUpdateInformationStateChangedEvent : PubSubEvent<IdentifiableEventArgs<FsoUpdateInformationStateChanged>>
    {
    }
}
