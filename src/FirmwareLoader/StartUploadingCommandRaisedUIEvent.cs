/*
 * Prism event whose identifier asks the matching package selector to start uploading.
 */
using Core.Lib.Events;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FirmwareLoader
{
    public class StartUploadingCommandRaisedUIEvent : PubSubEvent<IdentifiableEventArgs>
    {
    }
}
