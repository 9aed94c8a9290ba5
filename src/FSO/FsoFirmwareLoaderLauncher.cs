/*
 * Initialize keeps the window activator and, unless the program type is None, adds a Tools menu
 * entry bound to the launch command. Launching lets the drive selector pick one of the connected
 * drives. The activator identifies windows by drive name, channel and node: an existing window is
 * brought forward, otherwise a new one is opened with the title key and a callback that starts the
 * view model's reading. GetActiveViewModels reports the loader view models the activator knows.
 * Dispose releases the drive selector once.
 */
using Core.Lib.Interface;
using Core.Lib.Utils;
using Microsoft.Practices.Prism.Commands;
using System.Collections.Generic;
using System.Linq;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// Adds the FSO update menu entry and opens one FSO update window per drive; a second request
    /// for the same drive brings its window to the front.
    /// </summary>
    internal class FsoFirmwareLoaderLauncher : IFsoFirmwareLoaderLauncher
    {
        private const string FsoFirmwareLoaderMenuEntry = "/FirmwareManager/FsoFirmwareLoaderMenuEntry";
        private const string FsoFirmwareLoaderWindowTitle = "/FirmwareManager/FsoFirmwareLoaderWindowTitle";

        private readonly IDriveService driveService;
        private readonly IFsoUpdateDriveSelector fsoUpdateDriveSelector;
        private readonly IGlobalInfo globalInfo;
        private readonly IMenuBar menuBar;

        /// <summary>
        /// Guards Dispose so the selector is disposed at most once.
        /// </summary>
        private bool disposedValue;
        private DelegateCommand launchFsoFirmwareLoader;
        private IWindowActivator windowActivator;

        public FsoFirmwareLoaderLauncher(IGlobalInfo globalInfo, IMenuBar menuBar, IDriveService driveService, IFsoUpdateDriveSelector fsoUpdateDriveSelector)
        {
            this.globalInfo = globalInfo;
            this.menuBar = menuBar;
            this.driveService = driveService;
            this.fsoUpdateDriveSelector = fsoUpdateDriveSelector;
        }

        public void Dispose()
        {
            if (!disposedValue)
            {
                fsoUpdateDriveSelector?.Dispose();
                disposedValue = true;
            }
        }

        public IList<IViewModel> GetActiveViewModels()
        {
            if (windowActivator == null)
            {
                // Before Initialize there is no activator, so the result is an empty list, not
                // null.
                return new List<IViewModel>();
            }

            return windowActivator.GetViewModels<FsoFirmwareLoaderViewModel>().OfType<IViewModel>().ToList();
        }

        public void Initialize(string moduleName, IWindowActivator activator)
        {
            // Stored even when no menu entry is added, so GetActiveViewModels still works.
            windowActivator = activator;

            // As for the drive loader, no program type means no menu entry.
            if (globalInfo.Program == ProgramType.None)
            {
                return;
            }

            launchFsoFirmwareLoader = new DelegateCommand(LaunchFsoFirmwareLoader) { IsActive = true };
            menuBar.Add(moduleName, FsoFirmwareLoaderMenuEntry, launchFsoFirmwareLoader, null, MenubarCategory.Tools, Helpers.MainWindow, "8D0B6E41-7C2A-4F39-B5E8-1A6C3D9F2E75");
        }

        private void LaunchFsoFirmwareLoader()
        {
            IUiDrive drive = fsoUpdateDriveSelector.SelectDrive(driveService.GetAllConnectedDrives());
            // A null selection ends the launch without opening anything.
            if (drive == null)
            {
                return;
            }

            // A second launch for the same drive only activates the existing window, so its
            // Initialize, and with it the data reading, does not run again.
            if (windowActivator.IsExist<FsoFirmwareLoaderViewModel>(drive.Name, drive.Channel, drive.DriveNode))
            {
                windowActivator.ActivateWindow<FsoFirmwareLoaderViewModel>(drive.Name, drive.Channel, drive.DriveNode, string.Empty);
                return;
            }

            windowActivator.ActivateWindow<FsoFirmwareLoaderViewModel>(
                drive.Name,
                drive.Channel,
                drive.DriveNode,
                FsoFirmwareLoaderWindowTitle,
                (IViewModel viewModel, ref string translationKey) =>
                {
                    // The reading starts only for a FsoFirmwareLoaderViewModel; any other view
                    // model returns false untouched.
                    if (!(viewModel is FsoFirmwareLoaderViewModel fsoFirmwareLoaderViewModel))
                    {
                        return false;
                    }

                    fsoFirmwareLoaderViewModel.Initialize();
                    return true;
                },
                FsoFirmwareLoaderWindowTitle);
        }
    }
}
