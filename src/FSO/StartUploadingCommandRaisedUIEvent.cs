using Core.Lib.Events;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// The start button of the window with the identifier was pressed.
    /// </summary>
    public class StartUploadingCommandRaisedUIEvent : PubSubEvent<IdentifiableEventArgs>
    {
    }
}
