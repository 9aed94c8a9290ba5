/*
 * Settings view model for fault fixing. Automatic backup and loading a fixing package each have a
 * value and an enabled flag. The backup file path is read-only, and two Prism DelegateCommands
 * serve the backup file location and the settings button.
 */
using FirmwareManager.Common.Providers;
using Microsoft.Practices.Prism.Commands;

namespace FirmwareManager.FaultFixingUserInterface.ViewModels
{
    public interface IFaultFixingSettingsViewModel
    {
        bool AutomaticBackup { get; set; }

        bool AutomaticBackupEnabled { get; set; }

        bool LoadFixingPackage { get; set; }

        bool LoadFixingPackageEnabled { get; set; }

        string PathBackupFile { get; }
        DelegateCommand SetLocalizationBackupFileCommand { get; set; }
        DelegateCommand SettingsButton { get; set; }
        /// <summary>
        /// Initialize takes the provider of backup file names.
        /// </summary>
        void Initialize(IBackupFileNameProvider backupParameterFileNameProvider);
    }
}
