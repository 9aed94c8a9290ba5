/*
 * Prism pub-sub event carrying a boolean in IdentifiableEventArgs; it adds no members.
 */
using Core.Lib.Events;

using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FirmwareLoader
{
    public class EnableViewRequestEvent : PubSubEvent<IdentifiableEventArgs<bool>>
    {
    }
}
