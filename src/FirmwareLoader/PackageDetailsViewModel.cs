/*
 * Shows the chosen package's details for one loader window. The constructor subscribes to software
 * set selection changes. Initialize stores the window identifier, initializes the software sets
 * child and resets the view. Configure fills the metadata and software sets from a package, and
 * resets instead when given null. The selection handler copies the selected set's description only
 * for events carrying this window's identifier. Dispose unsubscribes and disposes both children.
 */
using System;
using Core.Lib.Events;
using Core.Lib.UnicosLoader.Models;
using Core.Lib.ViewModel;
using FirmwareManager.Common.Models;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// Shows the chosen package's metadata and software sets, and the description of the software
    /// set selected for this loader.
    /// </summary>
    public class PackageDetailsViewModel : BaseViewModel, IPackageDetailsViewModel
    {
        private const string packageMetadataAdditionalInfoXPath = "FirmwareManager/FirmwareLoader/PackageMetadataAdditionalInfo";
        private const string packageMetadataTitleXPath = "FirmwareManager/FirmwareLoader/PackageMetadataTitle";
        private readonly IEventAggregator eventAggregator;
        private string description;
        private Guid sharedViewModelIdentifer;

        public PackageDetailsViewModel(IEventAggregator eventAggregator, IFirmwareMetadataViewModel packageMetadataViewModel, IPackageSoftwareSetsViewModel packageSoftwareSetsViewModel)
        {
            this.eventAggregator = eventAggregator;
            PackageMetadataViewModel = packageMetadataViewModel;
            PackageSoftwareSetsViewModel = packageSoftwareSetsViewModel;
            // The subscription lasts from construction until Dispose, so selection events can
            // arrive before Initialize has set the identifier.
            eventAggregator.GetEvent<SelectedSoftwareSetChangedUIEvent>().Subscribe(OnSelectedSoftwareSetChanged);
        }

        public string Description
        {
            get => description;
            private set
            {
                // Equal values return early, so no change notification is raised.
                if (value == description)
                {
                    return;
                }

                description = value;
                NotifyPropertyChanged(nameof(Description));
            }
        }

        public IFirmwareMetadataViewModel PackageMetadataViewModel { get; private set; }

        public IPackageSoftwareSetsViewModel PackageSoftwareSetsViewModel { get; private set; }

        public void Configure(LpPackageInfo packageInfo)
        {
            if (packageInfo == null)
            {
                SetInitialConfiguration();
                return;
            }

            // Supported drive types are joined for display; for example, the types A and B become
            // "A, B". Here the additional-info key is empty, whereas the initial configuration
            // shows a hint text.
            PackageMetadataViewModel.Configure(FirmwareMetadataSource.LoadingPackage, new MetadataConfiguration(string.Empty, string.Join(", ", packageInfo.SupportedDriveTypes), packageInfo.FirmwareVersionText, true, packageMetadataTitleXPath));
            // Description is not touched here and keeps the text of the last selected software set
            // until a new selection event arrives.
            PackageSoftwareSetsViewModel.Configure(packageInfo.SoftwareSets);
        }

        public void Initialize(Guid sharedViewModelIdentifer)
        {
            this.sharedViewModelIdentifer = sharedViewModelIdentifer;
            PackageSoftwareSetsViewModel.Initialize(sharedViewModelIdentifer);
            // Reset after the child is initialized, so the child already holds the identifier when
            // it is configured with null.
            SetInitialConfiguration();
        }

        public void SetInitialConfiguration()
        {
            PackageMetadataViewModel.Configure(FirmwareMetadataSource.LoadingPackage, new MetadataConfiguration(packageMetadataAdditionalInfoXPath, packageMetadataTitleXPath));
            PackageSoftwareSetsViewModel.Configure(null);
            // Cleared so no description from an earlier package or selection remains.
            Description = string.Empty;
        }

        /// <summary>
        /// The disposing flag is ignored. Nulling the children keeps a second Dispose from
        /// disposing them again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            eventAggregator.GetEvent<SelectedSoftwareSetChangedUIEvent>().Unsubscribe(OnSelectedSoftwareSetChanged);
            if (PackageMetadataViewModel != null)
            {
                PackageMetadataViewModel.Dispose();
                PackageMetadataViewModel = null;
            }

            if (PackageSoftwareSetsViewModel != null)
            {
                PackageSoftwareSetsViewModel.Dispose();
                PackageSoftwareSetsViewModel = null;
            }
        }

        private void OnSelectedSoftwareSetChanged(IdentifiableEventArgs<SoftwareSetInfo> args)
        {
            // Null args give a null identifier, which never equals the stored one, so the event is
            // ignored. A null payload clears the description.
            if (args?.Identifier == sharedViewModelIdentifer)
            {
                Description = args.Payload?.Description;
            }
        }
    }
}
