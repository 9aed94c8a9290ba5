using Core.Lib.Events;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// Prism event that carries an identifier together with the path of the chosen package file.
    /// </summary>
    public class PackageFileSelectedUIEvent : PubSubEvent<IdentifiableEventArgs<string>>
    {
    }
}
