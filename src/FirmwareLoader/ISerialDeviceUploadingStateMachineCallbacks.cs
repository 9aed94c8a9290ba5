/*
 * Hooks tied to serial device upload states. There is an entry hook for each of the six
 * SerialDeviceUploadingState values, and an exit hook only for NotStarted.
 */
namespace FirmwareManager.FirmwareLoader
{
    public interface ISerialDeviceUploadingStateMachineCallbacks
    {
        void OnEntryDriveReconnectFailedState();

        void OnEntryFailedState();

        void OnEntryNotStartedState();

        void OnEntrySucceededState();

        void OnEntryUploadingState();

        void OnEntryVerificationState();

        void OnExitNotStartedState();
    }
}
