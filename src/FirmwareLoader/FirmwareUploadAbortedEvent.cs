using Core.Lib.Events;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// Published when an upload process is cancelled before it starts; the identifier names the
    /// loader window it belongs to.
    /// </summary>
    public class FirmwareUploadAbortedEvent : PubSubEvent<IdentifiableEventArgs>
    {
    }
}
