using Core.Lib.Events;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// Prism event that carries an identifier together with the package selector's new state.
    /// </summary>
    public class PackageSelectorStateChangedEvent : PubSubEvent<IdentifiableEventArgs<PackageSelectorStateChanged>>
    {
    }
}
