/*
 * Prism pub-sub event carrying a SoftwareSetInfo in IdentifiableEventArgs; it adds no members of
 * its own.
 */
using Core.Lib.Events;
using Core.Lib.UnicosLoader.Models;

using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FirmwareLoader
{
    public class SelectedSoftwareSetChangedUIEvent : PubSubEvent<IdentifiableEventArgs<SoftwareSetInfo>>
    {
    }
}
