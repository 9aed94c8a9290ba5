using System.Collections.ObjectModel;

namespace FirmwareManager.Common
{
    /// <summary>The progress rows of a procedure, in the order they were added.</summary>
    public class ProgressBarsStackControlViewModel : IProgressBarsStackControlViewModel
    {
        public ObservableCollection<IProgressBarStackItemViewModel> ProgressBarStackItems { get; } = new ObservableCollection<IProgressBarStackItemViewModel>();

        public void Add(IProgressBarStackItemViewModel progressBarStackItem)
        {
            this.ProgressBarStackItems.Add(progressBarStackItem);
        }
    }
}
