/*
 * Holds a file path for a view and fills it through a selection function supplied by Initialize.
 * The select command runs that function only while IsSelectionEnabled is true, and a null or empty
 * answer leaves the earlier path in place.
 */
using System;
using Core.Lib.Interface;
using Core.Lib.ViewModel;
using Microsoft.Practices.Prism.Commands;

namespace FirmwareManager.Common
{
    /// <summary>
    /// Holds a chosen path; the select command asks the function given to Initialize and keeps a
    /// non-empty answer.
    /// </summary>
    public class FileSelectorViewModel : BaseViewModel, IFileSelectorViewModel
    {
        private const string SelectFileButtonXPath = "/FirmwareManager/Common/Views/SelectFileButton";
        private readonly ILocalizationProvider localizationProvider;
        private string filePath;
        private bool isSelectionEnabled = true;
        private Func<string> selectFilePath;

        public FileSelectorViewModel(ILocalizationProvider localizationProvider)
        {
            this.localizationProvider = localizationProvider;
            // The enable check reads IsSelectionEnabled on each query; its setter raises
            // CanExecuteChanged so bound buttons update.
            this.SelectFilePathCommand = new DelegateCommand(this.SelectFilePath, () => this.IsSelectionEnabled);
        }

        public string FilePath
        {
            get => this.filePath;
            set
            {
                if (this.filePath == value)
                {
                    return;
                }

                this.filePath = value;
                this.NotifyPropertyChanged(nameof(this.FilePath));
            }
        }

        public bool IsSelectionEnabled
        {
            get => this.isSelectionEnabled;
            set
            {
                if (this.isSelectionEnabled == value)
                {
                    return;
                }

                this.isSelectionEnabled = value;
                this.NotifyPropertyChanged(nameof(this.IsSelectionEnabled));
                this.SelectFilePathCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Translated on each read and never announced by PropertyChanged, so a bound view shows
        /// the text that was current when it read it.
        /// </summary>
        public string SelectFileButtonText => this.localizationProvider.GetTranslation(SelectFileButtonXPath);

        public DelegateCommand SelectFilePathCommand { get; }

        public void Initialize(Func<string> selectFilePath)
        {
            this.selectFilePath = selectFilePath;
        }

        private void SelectFilePath()
        {
            // Without Initialize the function is null and nothing happens; an answer of null or ""
            // keeps the previous path.
            var selected = this.selectFilePath?.Invoke();
            if (!string.IsNullOrEmpty(selected))
            {
                this.FilePath = selected;
            }
        }
    }
}
