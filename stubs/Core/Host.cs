// Stand-ins for the host application's select-item window, FB14 drive service and service-report services (Core),
// as the example host uses them. The report services are remote: here they answer what their user sets.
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
    /// <summary>
    /// The service-report wizard: a plain dialog with a field per component of the template, the Finish and help
    /// (print) buttons and Cancel. Help raises HelpPressed; Finish and Cancel close it and raise Closed.
    /// </summary>
    public class CustomWizardWindowProvider : ICustomWizardWindowProvider
    {
        private readonly List<object> dataSources = new List<object>();
        private WizardConfiguration configuration;
        private Window window;

        public event EventHandler Closed;

        public event EventHandler HelpPressed;

        public object ContextData { get; set; }

        public bool DialogResult { get; private set; }

        /// <summary>The registered data sources, which give the wizard its values.</summary>
        public object ValueProvider => this.dataSources;

        public bool IsShownOnceVisible => this.window?.IsVisible == true;

        public bool HelpButtonVisible { get; set; }

        public bool HelpButtonEnabled { get; set; }

        public string HelpButtonText { get; set; }

        public string FinishButtonText { get; set; }

        public void Register(object dataSourceProvider) => this.dataSources.Add(dataSourceProvider);

        public WizardConfiguration GetUpdatedConfiguration() => this.configuration;

        public void ShowOnce(WizardConfiguration configuration, Window owner)
        {
            this.configuration = configuration;
            this.DialogResult = false;
            var panel = new StackPanel { Margin = new Thickness(12) };
            foreach (var component in configuration.Components)
            {
                var box = new TextBox { Text = component.Value };
                box.TextChanged += (s, e) => component.Value = box.Text;
                panel.Children.Add(new Label { Content = component.Caption });
                panel.Children.Add(box);
            }

            var finish = new Button { Content = this.FinishButtonText, IsDefault = true };
            var help = new Button { Content = this.HelpButtonText, IsEnabled = this.HelpButtonEnabled, Visibility = this.HelpButtonVisible ? Visibility.Visible : Visibility.Collapsed };
            var cancel = new Button { Content = "Cancel", IsCancel = true };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            buttons.Children.Add(help);
            buttons.Children.Add(finish);
            buttons.Children.Add(cancel);
            panel.Children.Add(buttons);
            this.window = new Window { Title = configuration.FileName, Content = panel, Owner = owner, SizeToContent = SizeToContent.WidthAndHeight };
            help.Click += (s, e) => this.HelpPressed?.Invoke(this, EventArgs.Empty);
            finish.Click += (s, e) =>
            {
                this.DialogResult = true;
                this.window.Close();
            };
            cancel.Click += (s, e) => this.window.Close();
            this.window.Closed += (s, e) => this.Closed?.Invoke(this, EventArgs.Empty);
            this.window.Show();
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

    /// <summary>The report templates of the remote service: those its user puts here.</summary>
    public class WizardConfigurationReader : IWizardConfigurationReader
    {
        public List<WizardConfiguration> Configurations { get; } = new List<WizardConfiguration>();

        public Task<Result<List<WizardConfiguration>>> GetConfigurations(bool includeHidden) => Task.FromResult(Result.Ok(this.Configurations.ToList()));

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
        public bool Initialize(DIBDriveStructure structure) => !DIBDriveStructure.IsNullOrEmpty(structure);

        public void Dispose()
        {
        }
    }

    /// <summary>The drive structures the remote service knows, by serial number: those its user puts here.</summary>
    public class DibDriveStructureProvider : IDibDriveStructureProvider
    {
        public Dictionary<string, DIBDriveStructure> Structures { get; } = new Dictionary<string, DIBDriveStructure>();

        public Task<DIBDriveStructure> GetDriveStructureAsync(string serialNumber) =>
            Task.FromResult(this.Structures.TryGetValue(serialNumber, out var structure) ? structure : null);
    }

    /// <summary>The remote service's report receiver: keeps what it is sent, and takes it while Reachable.</summary>
    public class ServiceEventDibSender : IServiceEventDibSender
    {
        public bool Reachable { get; set; }

        public List<DibSenderInputArgs> Sent { get; } = new List<DibSenderInputArgs>();

        public Task<bool> Send(object valueProvider, DibSenderInputArgs args)
        {
            this.Sent.Add(args);
            return Task.FromResult(this.Reachable);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Printing needs a printer: the request is taken and nothing is printed here.</summary>
    public class DibPrintRequester : IDibPrintRequester
    {
        public void SendPrintRequest(WizardConfiguration configuration, DIBDriveStructure structure, object valueProvider)
        {
        }
    }

    public class OfflineReportsProvider : IOfflineReportsProvider
    {
        public List<OfflineReport> Reports { get; } = new List<OfflineReport>();

        public void Save(OfflineReport report) => this.Reports.Add(report);
    }

    /// <summary>Answers what its user sets.</summary>
    public class InternetConnectionValidator : IInternetConnectionValidator
    {
        public bool Connected { get; set; }

        public bool IsConnected() => this.Connected;
    }
}

namespace Core.Fb14Reporting.Interfaces
{
    /// <summary>Builds the firmware-update report from what the module gives it.</summary>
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

    /// <summary>The remote service's firmware-update report receiver: keeps what it is sent, and takes it while Reachable.</summary>
    public class FirmwareUpdateSender : IFirmwareUpdateSender
    {
        public bool Reachable { get; set; }

        public List<FirmwareUpdateReport> Sent { get; } = new List<FirmwareUpdateReport>();

        public Task<bool> Send(FirmwareUpdateReport report)
        {
            this.Sent.Add(report);
            return Task.FromResult(this.Reachable);
        }
    }

    /// <summary>The firmware-update report template its user gives it, an empty one while none is given.</summary>
    public class FirmwareUpdateWizardConfigurationProvider : IFirmwareUpdateWizardConfigurationProvider
    {
        public WizardConfiguration Template { get; set; }

        public WizardConfiguration LoadTemplate() => this.Template ?? new WizardConfiguration();
    }
}
