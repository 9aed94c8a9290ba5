/*
 * Contract for one entry of a progress bar stack: a caption from an XPath key, its progress view
 * model and its visibility.
 */
using Core.Common;
using System;
using System.ComponentModel;

namespace FirmwareManager.Common
{
    public interface IProgressBarStackItemViewModel : INotifyPropertyChanged, IDisposable
    {
        string CaptionText { get; }
        string CaptionTextXPath { get; set; }
        IDeterminateProgressViewModel DeterminateProgressViewModel { get; set; }
        bool Visible { get; set; }
    }
}
