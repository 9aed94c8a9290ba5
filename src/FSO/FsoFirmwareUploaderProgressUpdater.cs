/*
 * Reports upload progress through an assigned BackgroundWorker and logs each report at debug
 * level. CurrentProgress is shared state: FinishProgress sets it to 100, while Wait raises it by
 * one per sleep interval.
 */
#region Using Directives

using System.ComponentModel;
using System.Threading;
using Core.Lib.Interface;

#endregion

namespace FirmwareManager.FSO
{
	/// <inheritdoc cref="IFsoFirmwareUploaderProgressUpdater" />
	internal class FsoFirmwareUploaderProgressUpdater : IFsoFirmwareUploaderProgressUpdater
	{
		#region Fields

		private readonly ICustomLogger logger;

		#endregion Fields

		#region Constructors

		public FsoFirmwareUploaderProgressUpdater(ICustomLogger logger)
		{
			this.logger = logger;
		}

        #endregion Constructors

        #region Properties
        public BackgroundWorker BackgroundWorker { get; set; }

		public int CurrentProgress { get; set; } = default;

        #endregion Properties

        #region Public Methods

        /// <inheritdoc/>
        public void FinishProgress(string message)
		{
			CurrentProgress = 100;
			UpdateProgressMessage(message);
		}

		/// <inheritdoc/>
		public void UpdateProgressMessage(string message)
		{
			if (BackgroundWorker == null)
			{
				return;
			}

			// ReportProgress throws when the worker doesn't report progress, so the report is
			// skipped instead; nothing is logged either.
			if (!BackgroundWorker.WorkerReportsProgress)
			{
				return;
			}

			if (!BackgroundWorker.IsBusy)
			{
				return;
			}

			BackgroundWorker.ReportProgress(CurrentProgress, message);

			logger.Debug($"{CurrentProgress} - {message}");
		}

		/// <inheritdoc/>
		public void Wait(
			int totalProgress,
			int timeout,
			string message,
			CancellationToken token = default)
		{
			// With CurrentProgress 40 and totalProgress 10, the target is 50, so the loop runs ten
			// ticks of timeout milliseconds each.
			var target = CurrentProgress + totalProgress;

			// Being a do-while loop, it sleeps and increments at least once, even for a
			// totalProgress of zero.
			do
			{
				Thread.Sleep(timeout);

				// Cancellation is checked only after the sleep, so stopping can take up to one
				// timeout.
				if (token.IsCancellationRequested)
				{
					break;
				}

				CurrentProgress++;
				UpdateProgressMessage(message);
			}
			while (CurrentProgress < target);
		}

        #endregion Public Methods
    }
}
