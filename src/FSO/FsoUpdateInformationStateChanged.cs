namespace FirmwareManager.FSO
{
    /// <summary>
    /// The update decision reached and the trigger that led to it.
    /// </summary>
    public class FsoUpdateInformationStateChanged
    {
        public FsoUpdateInformationStateChanged(object sender, FsoUpdateInformationState state, FsoUpdateInformationTrigger? trigger)
        {
            Sender = sender;
            State = state;
            Trigger = trigger;
        }

        public object Sender { get; }

        public FsoUpdateInformationState State { get; }

        public FsoUpdateInformationTrigger? Trigger { get; }
    }
}
