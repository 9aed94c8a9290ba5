namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// The state the package selector entered and the trigger that led there.
    /// </summary>
    public class PackageSelectorStateChanged
    {
        public PackageSelectorStateChanged(PackageSelectionState state, PackageSelectionTrigger trigger)
        {
            State = state;
            Trigger = trigger;
        }

        public PackageSelectionState State { get; }

        public PackageSelectionTrigger Trigger { get; }
    }
}
