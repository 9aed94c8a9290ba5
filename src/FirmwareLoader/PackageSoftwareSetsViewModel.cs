/*
 * Holds the software sets of one package for display and reports the user's choice as a
 * SelectedSoftwareSetChangedUIEvent tagged with the loader identifier; PackageSelectorModel stores
 * the choice on its current upload input. Configure refills the list and preselects the default
 * set, which publishes it too.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Core.Lib.Events;
using Core.Lib.UnicosLoader.Models;
using Core.Lib.ViewModel;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// Lists the package's software sets and publishes the one the user selects.
    /// </summary>
    public class PackageSoftwareSetsViewModel : BaseViewModel, IPackageSoftwareSetsViewModel
    {
        private readonly IEventAggregator eventAggregator;
        private SoftwareSetInfo selectedSoftwareSet;
        private Guid sharedViewModelIdentifer;

        public PackageSoftwareSetsViewModel(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
        }

        public SoftwareSetInfo SelectedSoftwareSet
        {
            get => selectedSoftwareSet;
            set
            {
                // Selecting the current set again neither notifies nor publishes.
                if (value == selectedSoftwareSet)
                {
                    return;
                }

                selectedSoftwareSet = value;
                NotifyPropertyChanged(nameof(SelectedSoftwareSet));
                // A null selection, as after Configure with no default set, updates the view but
                // publishes nothing.
                if (value != null)
                {
                    eventAggregator.GetEvent<SelectedSoftwareSetChangedUIEvent>().Publish(new IdentifiableEventArgs<SoftwareSetInfo>(sharedViewModelIdentifer, value));
                }
            }
        }

        public ObservableCollection<SoftwareSetInfo> SoftwareSets { get; } = new ObservableCollection<SoftwareSetInfo>();

        public void Configure(IList<SoftwareSetInfo> softwareSets)
        {
            SoftwareSets.Clear();
            // A null list counts as empty.
            foreach (var softwareSet in softwareSets ?? new List<SoftwareSetInfo>())
            {
                SoftwareSets.Add(softwareSet);
            }

            // The package's default set is preselected, as FirmwareUploadInput does.
            SelectedSoftwareSet = SoftwareSets.FirstOrDefault(x => x.IsDefault);
        }

        /// <summary>
        /// Call before Configure, so that the preselected set is published with the right
        /// identifier.
        /// </summary>
        public void Initialize(Guid sharedViewModelIdentifer)
        {
            this.sharedViewModelIdentifer = sharedViewModelIdentifer;
        }
    }
}
