/*
 * Builds and runs the state machine for one serial device firmware upload, using the Stateless
 * library. Initialize must be called before State or Fire, because both use the machine it
 * creates. Initialize sets up the path NotStarted, Uploading, Verification, Succeeded. Failed can
 * be reached from Uploading and Verification, and DriveReconnectFailed only from Verification.
 * Each state's entry hook comes from the callbacks object, so the caller does the work while this
 * class only decides which moves are allowed.
 */
namespace FirmwareManager.FirmwareLoader
{
	using Core.Lib.Interface;
	using Stateless;

	using StateMachine = Stateless.StateMachine<SerialDeviceUploadingState, SerialDeviceUploadingTrigger>;

	/// <summary>
	/// Defines the <see cref="SerialDeviceUploadingStateMachine" />.
	/// </summary>
	internal class SerialDeviceUploadingStateMachine : ISerialDeviceUploadingStateMachine
	{
		#region Fields

		private readonly ICustomLogger logger;

		private StateMachine stateMachine;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SerialDeviceUploadingStateMachine"/> class.
		/// </summary>
		/// <param name="logger">The logger<see cref="ICustomLogger"/>.</param>
		public SerialDeviceUploadingStateMachine(ICustomLogger logger)
		{
			this.logger = logger;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the State.
		/// </summary>
		public SerialDeviceUploadingState State
		{
			get
			{
				return this.stateMachine.State;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// The Fire.
		/// </summary>
		/// <param name="trigger">The trigger<see cref="SerialDeviceUploadingTrigger"/>.</param>
		public void Fire(SerialDeviceUploadingTrigger trigger)
		{
			this.stateMachine.Fire(trigger);
		}

		/// <summary>
		/// The Initialize.
		/// </summary>
		/// <param name="initialState">The initialState<see cref="SerialDeviceUploadingState"/>.</param>
		/// <param name="callbacks">The callbacks<see cref="ISerialDeviceUploadingStateMachineCallbacks"/>.</param>
		public void Initialize(SerialDeviceUploadingState initialState, ISerialDeviceUploadingStateMachineCallbacks callbacks)
		{
			this.stateMachine = new StateMachine(initialState);

			// Triggers that the current state does not permit are logged as warnings and leave the
			// state unchanged, rather than throwing. For example, a Failed fired after Succeeded
			// is only logged.
			this.stateMachine.OnUnhandledTrigger(
				(state, trigger) =>
				{
					this.logger.Warn("Unhandled state-trigger; state=" + state.ToString() + " trigger=" + trigger.ToString());
				});

			// NotStarted also has an exit hook, so firing Started runs OnExitNotStartedState
			// before OnEntryUploadingState.
			this.stateMachine.Configure(SerialDeviceUploadingState.NotStarted)
				.OnEntry(callbacks.OnEntryNotStartedState)
				.Permit(SerialDeviceUploadingTrigger.Started, SerialDeviceUploadingState.Uploading)
				.OnExit(callbacks.OnExitNotStartedState);

			this.stateMachine.Configure(SerialDeviceUploadingState.Uploading)
				.OnEntry(callbacks.OnEntryUploadingState)
				.Permit(SerialDeviceUploadingTrigger.Failed, SerialDeviceUploadingState.Failed)
				.Permit(SerialDeviceUploadingTrigger.Succeeded, SerialDeviceUploadingState.Verification);

			this.stateMachine.Configure(SerialDeviceUploadingState.Verification)
				.OnEntry(callbacks.OnEntryVerificationState)
				.Permit(SerialDeviceUploadingTrigger.Failed, SerialDeviceUploadingState.Failed)
				.Permit(SerialDeviceUploadingTrigger.DriveReconnectFailed, SerialDeviceUploadingState.DriveReconnectFailed)
				.Permit(SerialDeviceUploadingTrigger.Succeeded, SerialDeviceUploadingState.Succeeded);

			this.stateMachine.Configure(SerialDeviceUploadingState.DriveReconnectFailed)
				.OnEntry(callbacks.OnEntryDriveReconnectFailedState)
				.Permit(SerialDeviceUploadingTrigger.Reset, SerialDeviceUploadingState.NotStarted);

			// Failed and DriveReconnectFailed both go back to NotStarted on Reset, which runs
			// OnEntryNotStartedState again and allows a new Started.
			this.stateMachine.Configure(SerialDeviceUploadingState.Failed)
				.OnEntry(callbacks.OnEntryFailedState)
				.Permit(SerialDeviceUploadingTrigger.Reset, SerialDeviceUploadingState.NotStarted);

			// Succeeded permits no triggers, so it is terminal. Starting over needs another
			// Initialize call, which builds a new machine.
			this.stateMachine.Configure(SerialDeviceUploadingState.Succeeded)
				.OnEntry(callbacks.OnEntrySucceededState);
		}

		#endregion
	}
}
