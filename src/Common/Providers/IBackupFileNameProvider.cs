/*
 * Contract for choosing a backup file location: the directory, name and full path are bindable,
 * and they are set either by default from a drive or by user selection.
 */
using System.ComponentModel;
using Core.Lib.Interface;

namespace FirmwareManager.Common.Providers
{
    public interface IBackupFileNameProvider : INotifyPropertyChanged
    {
        BackupType BackupType { get; set; }

        string Directory { get; set; }

        string FileName { get; set; }

        string Path { get; set; }

        void SelectPath();

        void SetDefaultPath(IUiDrive drive);
    }
}
