using Core.Lib.Events;
using FirmwareManager.Common.Models;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// Prism event that carries an identifier together with the package accepted for uploading.
    /// </summary>
    public class LoadingPackageAcceptedEvent : PubSubEvent<IdentifiableEventArgs<FirmwareUploadInput>>
    {
    }
}
