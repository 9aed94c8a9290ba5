/*
 * Contract for a view model that holds an observable stack of progress bar items, appended through
 * Add.
 */
using System.Collections.ObjectModel;

namespace FirmwareManager.Common
{
    public interface IProgressBarsStackControlViewModel
    {
        ObservableCollection<IProgressBarStackItemViewModel> ProgressBarStackItems { get; }
        void Add(IProgressBarStackItemViewModel progressBarStackItem);
    }
}
