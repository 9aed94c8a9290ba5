using Core.Lib.Events;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// Prism event that carries an identifier together with the result of the uploading process.
    /// </summary>
    public class FirmwareUploadFinishedEvent : PubSubEvent<IdentifiableEventArgs<UploadingProcessResultDTO>>
    {
    }
}
