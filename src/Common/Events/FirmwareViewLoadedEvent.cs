using Core.Lib.Events;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.Common.Events
{
    /// <summary>
    /// Published with IsActive true when a firmware loader window opens and false when it closes.
    /// </summary>
    public class FirmwareViewLoadedEvent : PubSubEvent<ContentActiveEventArgs>
    {
    }
}
