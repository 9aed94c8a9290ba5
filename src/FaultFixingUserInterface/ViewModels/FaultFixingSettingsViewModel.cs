/*
 * Holds the options shown before fault fixing starts. Four flags each raise change notification,
 * and the backup path is read through from a backup file name provider. Initialize attaches to
 * that provider and moves the subscription whenever a new provider is given. Path changes from the
 * provider are then forwarded as changes of PathBackupFile, so the view's binding follows the
 * provider.
 */
using System.ComponentModel;
using Core.Lib.ViewModel;
using FirmwareManager.Common.Providers;
using Microsoft.Practices.Prism.Commands;

namespace FirmwareManager.FaultFixingUserInterface.ViewModels
{
    /// <summary>
    /// The choices before fault fixing starts: whether the parameters are backed up first, and
    /// where the backup goes.
    /// </summary>
    public class FaultFixingSettingsViewModel : BaseViewModel, IFaultFixingSettingsViewModel
    {
        /// <summary>
        /// Defaults: backup and loading the fixing package are both on. The backup choice is
        /// editable, but the fixing-package choice is locked until LoadFixingPackageEnabled is set.
        /// </summary>
        private bool automaticBackup = true;
        private bool automaticBackupEnabled = true;
        private IBackupFileNameProvider backupParameterFileNameProvider;
        private bool loadFixingPackage = true;
        private bool loadFixingPackageEnabled;

        /// <summary>
        /// The setters notify even when the value is unchanged, so bindings refresh on every
        /// assignment.
        /// </summary>
        public bool AutomaticBackup
        {
            get => this.automaticBackup;
            set
            {
                this.automaticBackup = value;
                this.NotifyPropertyChanged();
            }
        }

        public bool AutomaticBackupEnabled
        {
            get => this.automaticBackupEnabled;
            set
            {
                this.automaticBackupEnabled = value;
                this.NotifyPropertyChanged();
            }
        }

        public bool LoadFixingPackage
        {
            get => this.loadFixingPackage;
            set
            {
                this.loadFixingPackage = value;
                this.NotifyPropertyChanged();
            }
        }

        public bool LoadFixingPackageEnabled
        {
            get => this.loadFixingPackageEnabled;
            set
            {
                this.loadFixingPackageEnabled = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Null until Initialize supplies a provider. Being computed, it has no setter to notify,
        /// so Initialize and the provider's Path change raise the notification by name.
        /// </summary>
        public string PathBackupFile => this.backupParameterFileNameProvider?.Path;

        public DelegateCommand SetLocalizationBackupFileCommand { get; set; }

        public DelegateCommand SettingsButton { get; set; }

        /// <summary>
        /// The argument must not be null, since it is dereferenced to attach the handler. Detaching
        /// from the previous provider first means a repeated Initialize leaves the handler on the
        /// new provider only.
        /// </summary>
        public void Initialize(IBackupFileNameProvider backupParameterFileNameProvider)
        {
            if (this.backupParameterFileNameProvider != null)
            {
                this.backupParameterFileNameProvider.PropertyChanged -= this.OnBackupFileNameChanged;
            }

            this.backupParameterFileNameProvider = backupParameterFileNameProvider;
            this.backupParameterFileNameProvider.PropertyChanged += this.OnBackupFileNameChanged;
            // Raised at once, because the path now comes from a different provider than the one
            // the binding last read.
            this.NotifyPropertyChanged(nameof(this.PathBackupFile));
        }

        /// <summary>
        /// Only the provider subscription is released, and it is released whatever the disposing
        /// flag is.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.backupParameterFileNameProvider != null)
            {
                this.backupParameterFileNameProvider.PropertyChanged -= this.OnBackupFileNameChanged;
            }
        }

        private void OnBackupFileNameChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes on the provider are ignored, since only Path feeds this view
            // model.
            if (e.PropertyName == nameof(IBackupFileNameProvider.Path))
            {
                this.NotifyPropertyChanged(nameof(this.PathBackupFile));
            }
        }
    }
}
