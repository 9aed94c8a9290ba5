/*
 * Runs the serial uploading state machine through Started, an upload outcome and Reset, then
 * checks the final state and the order of entry and exit callbacks. The recorder fires the
 * verification outcome from inside its verification entry, so one Fire(upload) carries the machine
 * through verification to its end state. The expected strings show that Reset leaves a success in
 * place but returns either failure to NotStarted.
 */
using System.Collections.Generic;
using FirmwareManager.FirmwareLoader;
using Xunit;
using static FirmwareManager.FirmwareLoader.SerialDeviceUploadingTrigger;

namespace FirmwareManager.Tests.FirmwareLoader
{
    public class SerialUploadFlowTests
    {
        /// <summary>Records the entries; verification decides as the uploading view model does, by firing from its entry.</summary>
        private sealed class Callbacks : ISerialDeviceUploadingStateMachineCallbacks
        {
            public ISerialDeviceUploadingStateMachine Machine { get; set; }

            public SerialDeviceUploadingTrigger Verification { get; set; }

            public List<string> Calls { get; } = new List<string>();

            public void OnEntryDriveReconnectFailedState() => Calls.Add("ReconnectFailed");

            public void OnEntryFailedState() => Calls.Add("Failed");

            public void OnEntryNotStartedState() => Calls.Add("NotStarted");

            public void OnEntrySucceededState() => Calls.Add("Succeeded");

            public void OnEntryUploadingState() => Calls.Add("Uploading");

            public void OnEntryVerificationState()
            {
                Calls.Add("Verification");
                // The outcome is fired while the verification entry is still running, so the next
                // entry is recorded right after "Verification".
                Machine.Fire(Verification);
            }

            public void OnExitNotStartedState() => Calls.Add("ExitNotStarted");
        }

        [Fact]
        public void UploadEndsSucceededFailedOrReconnectFailedAndOnlyAFailureCanBeReset()
        {
            using var host = new TestHost();
            string Run(SerialDeviceUploadingTrigger upload, SerialDeviceUploadingTrigger verification)
            {
                // A new machine and recorder for each run, so the calls of one run never mix with
                // another.
                var machine = host.Resolve<ISerialDeviceUploadingStateMachine>();
                var callbacks = new Callbacks { Machine = machine, Verification = verification };
                machine.Initialize(SerialDeviceUploadingState.NotStarted, callbacks);
                machine.Fire(Started);
                machine.Fire(upload);
                // Reset is fired in every run. Only the failed paths react to it, as the final
                // "NotStarted" entry shows.
                machine.Fire(Reset);
                return machine.State + ": " + string.Join(",", callbacks.Calls);
            }

            Assert.Equal("Succeeded: ExitNotStarted,Uploading,Verification,Succeeded", Run(Succeeded, Succeeded));
            Assert.Equal("NotStarted: ExitNotStarted,Uploading,Verification,ReconnectFailed,NotStarted", Run(Succeeded, DriveReconnectFailed));
            // A failed upload skips verification entirely, so the verification outcome passed here
            // is never fired.
            Assert.Equal("NotStarted: ExitNotStarted,Uploading,Failed,NotStarted", Run(Failed, Succeeded));
        }
    }
}
