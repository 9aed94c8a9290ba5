using Core.Lib.Events;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// The reading of module and package data succeeded with the data it carries.
    /// </summary>
    public class FsoDataReadingFinishedEvent : PubSubEvent<IdentifiableEventArgs<FsoModuleAndPackageData>>
    {
    }
}
