/*
 * Contract for a view model that lets the user choose a file. Initialize supplies the delegate
 * that produces the selected path.
 */
using Microsoft.Practices.Prism.Commands;
using System;
using System.ComponentModel;

namespace FirmwareManager.Common
{
    public interface IFileSelectorViewModel : IDisposable, INotifyPropertyChanged
    {
        string FilePath { get; set; }

        bool IsSelectionEnabled { get; set; }

        string SelectFileButtonText { get; }

        DelegateCommand SelectFilePathCommand { get; }

        void Initialize(Func<string> selectFilePath);
    }
}
