/*
 * State machine for uploading to a serial device. Initialize sets a start state and callbacks,
 * Fire applies triggers, and State gives the current state.
 */
namespace FirmwareManager.FirmwareLoader
{
    public interface ISerialDeviceUploadingStateMachine
    {
        SerialDeviceUploadingState State { get; }

        void Fire(SerialDeviceUploadingTrigger trigger);
        void Initialize(SerialDeviceUploadingState initialState,
            ISerialDeviceUploadingStateMachineCallbacks callbacks);
    }
}
