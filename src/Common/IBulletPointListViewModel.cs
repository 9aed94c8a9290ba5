/*
 * Contract for a view model that shows a titled bullet list, with the title and items filled
 * through Initialize from XPath keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace FirmwareManager.Common
{
    public interface IBulletPointListViewModel : INotifyPropertyChanged, IDisposable
    {
        ObservableCollection<string> BulletPoints { get; }

        string ListTitle { get; set; }

        void Initialize(string listTitleXPath, List<string> bulletPointXPaths);
    }
}
