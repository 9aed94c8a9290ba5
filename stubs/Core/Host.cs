// Stand-ins for the host application's select-item window, FB14 drive service and service-report services (Core),
// as the example host uses them. The report services are remote and unreachable here: nothing is sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Core.CustomWizard.Models;
using Core.Fb14Reporting.Model;
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using Core.Modules.DrivesInstalledBase.Models;
using FluentResults;

namespace Core.UserControls.SelectItemWindowServices
{
    /// <summary>A list of the items: a double click chooses one, closing the window chooses none.</summary>
    public class SelectItemWindowService : ISelectItemWindowService
    {
        private readonly ILocalizationProvider localizationProvider;

        public SelectItemWindowService(ILocalizationProvider localizationProvider)
        {
            this.localizationProvider = localizationProvider;
        }

        public SelectableItem ShowDialog(List<SelectableItem> items, string captionXPath, Window owner)
        {
            var list = new ListBox { ItemsSource = items, DisplayMemberPath = nameof(SelectableItem.DisplayName), SelectedIndex = 0 };
            var window = new Window { Title = this.localizationProvider.GetTranslation(captionXPath), Content = list, Owner = owner, Width = 320, Height = 240 };
            list.MouseDoubleClick += (s, e) => window.DialogResult = true;
            return window.ShowDialog() == true && list.SelectedItem is SelectableItem item ? item : SelectableItem.Empty;
        }
    }
}

namespace Core.Services
{
    public class Fb14DriveService : IFb14DriveService
    {
        public bool IsFb14DriveConnected { get; set; }

        public SerialPortDevice Drive { get; set; } = SerialPortDevice.Empty;
    }
}

namespace Core.CustomWizard.Interfaces
{
    /// <summary>The service-report wizard: it shows nothing here and closes unconfirmed.</summary>
    public class CustomWizardWindowProvider : ICustomWizardWindowProvider
    {
        private WizardConfiguration configuration;

        public event EventHandler Closed;

        public event EventHandler HelpPressed
        {
            add { }
            remove { }
        }

        public object ContextData { get; set; }

        public bool DialogResult => false;

        public object ValueProvider => null;

        public bool IsShownOnceVisible => false;

        public bool HelpButtonVisible { get; set; }

        public bool HelpButtonEnabled { get; set; }

        public string HelpButtonText { get; set; }

        public string FinishButtonText { get; set; }

        public void Register(object dataSourceProvider)
        {
        }

        public WizardConfiguration GetUpdatedConfiguration() => this.configuration;

        public void ShowOnce(WizardConfiguration configuration, Window owner)
        {
            this.configuration = configuration;
            this.Closed?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
        }
    }

    public class WizardDriveDataSourceProvider : IWizardDriveDataSourceProvider
    {
        public bool Initialized { get; private set; }

        public void SetDrive(int channel, int node) => this.Initialized = true;

        public void Dispose()
        {
        }
    }

    /// <summary>The report templates of the remote service: none reach here.</summary>
    public class WizardConfigurationReader : IWizardConfigurationReader
    {
        public Task<Result<List<WizardConfiguration>>> GetConfigurations(bool includeHidden) => Task.FromResult(Result.Ok(new List<WizardConfiguration>()));

        public void Dispose()
        {
        }
    }

    public class WizardConfigurationProvider : IWizardConfigurationProvider
    {
        public List<WizardConfiguration> Filter(List<WizardConfiguration> configurations, string language) => configurations.Where(x => x.Language == language).ToList();

        public void Dispose()
        {
        }
    }

    public class WizardConfigurationTraverser : IWizardConfigurationTraverser
    {
        public WizardComponentConfiguration FindComponent(WizardConfiguration configuration, WizardControlTypes controlType, string caption) =>
            configuration.Components.FirstOrDefault(x => x.ControlType == controlType && x.Caption == caption) ?? WizardComponentConfiguration.Empty;
    }
}

namespace Core.Modules.DrivesInstalledBase.Interfaces
{
    public class DIBDriveDataSourceProvider : IDIBDriveDataSourceProvider
    {
        public DIBDriveStructure Structure { get; private set; }

        public bool Initialize(DIBDriveStructure structure)
        {
            this.Structure = structure;
            return !DIBDriveStructure.IsNullOrEmpty(structure);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The remote service knows no drive here.</summary>
    public class DibDriveStructureProvider : IDibDriveStructureProvider
    {
        public Task<DIBDriveStructure> GetDriveStructureAsync(string serialNumber) => Task.FromResult<DIBDriveStructure>(null);
    }

    /// <summary>Sending to the remote service fails here, so reports are saved offline.</summary>
    public class ServiceEventDibSender : IServiceEventDibSender
    {
        public Task<bool> Send(object valueProvider, DibSenderInputArgs args) => Task.FromResult(false);

        public void Dispose()
        {
        }
    }

    public class DibPrintRequester : IDibPrintRequester
    {
        public int Requests { get; private set; }

        public void SendPrintRequest(WizardConfiguration configuration, DIBDriveStructure structure, object valueProvider) => this.Requests++;
    }

    public class OfflineReportsProvider : IOfflineReportsProvider
    {
        public List<OfflineReport> Reports { get; } = new List<OfflineReport>();

        public void Save(OfflineReport report) => this.Reports.Add(report);
    }

    public class InternetConnectionValidator : IInternetConnectionValidator
    {
        public bool IsConnected() => false;
    }
}

namespace Core.Fb14Reporting.Interfaces
{
    public class FirmwareUpdateReportFactory : IFirmwareUpdateReportFactory
    {
        public FirmwareUpdateReport Create(bool succeeded, string softwareBefore, string softwareAfter, string package, bool isSubscribed, Reason reason, string resultMessage, string serialNumber) =>
            new FirmwareUpdateReport
            {
                Succeeded = succeeded,
                SoftwareBefore = softwareBefore,
                SoftwareAfter = softwareAfter,
                Package = package,
                IsSubscribed = isSubscribed,
                Reason = reason,
                ResultMessage = resultMessage,
                SerialNumber = serialNumber
            };
    }

    public class FirmwareUpdateSender : IFirmwareUpdateSender
    {
        public Task<bool> Send(FirmwareUpdateReport report) => Task.FromResult(false);
    }

    /// <summary>The firmware-update report template of the remote service: an empty one here.</summary>
    public class FirmwareUpdateWizardConfigurationProvider : IFirmwareUpdateWizardConfigurationProvider
    {
        public WizardConfiguration LoadTemplate() => new WizardConfiguration();
    }
}
