using Core.Lib.Interface;
using Core.Lib.ViewModel;
using System;

namespace FirmwareManager.FSO
{
    public interface IFsoReadingInformationViewModel : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether the read process is running.
        /// </summary>
        /// <value>
        /// <c>true</c> if the read process is running; otherwise, <c>false</c>.
        /// </value>
        bool IsProcessRunning { get; }

        /// <summary>
        /// Binds the view to the shared identifier, the drive container, the package reader and the
        /// shared work context.
        /// </summary>
        void Initialize(Guid sharedViewModelIdentifer, IUiDriveContainer driveContainer, IFsoPackageReader fsoFirmwareReader, IFsoWorkHandlerContext fsoWorkHandlerContext);
    }

}
