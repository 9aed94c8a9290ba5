// Stand-in for the host application's service-report parts (custom wizard, drives installed base, FB14 reporting).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Core.CustomWizard.Models;
using Core.Fb14Reporting.Model;
using Core.Modules.DrivesInstalledBase.Models;
using FluentResults;

namespace Core.CustomWizard.Models
{
    public enum WizardControlTypes
    {
        TextBox,
        ComboBox
    }

    public class WizardComponentConfiguration
    {
        public static readonly WizardComponentConfiguration Empty = new WizardComponentConfiguration();

        public WizardControlTypes ControlType { get; set; }

        public string Caption { get; set; }

        public string Value { get; set; }
    }

    public class WizardConfiguration
    {
        public string FileName { get; set; }

        public string Language { get; set; }

        public List<WizardComponentConfiguration> Components { get; set; } = new List<WizardComponentConfiguration>();
    }
}

namespace Core.CustomWizard.Interfaces
{
    public interface IWizardDriveDataSourceProvider : IDisposable
    {
        bool Initialized { get; }

        void SetDrive(int channel, int node);
    }

    public interface IWizardConfigurationReader : IDisposable
    {
        Task<Result<List<WizardConfiguration>>> GetConfigurations(bool includeHidden);
    }

    public interface IWizardConfigurationProvider : IDisposable
    {
        List<WizardConfiguration> Filter(List<WizardConfiguration> configurations, string language);
    }

    public interface IWizardConfigurationTraverser
    {
        WizardComponentConfiguration FindComponent(WizardConfiguration configuration, WizardControlTypes controlType, string caption);
    }

    public interface ICustomWizardWindowProvider : IDisposable
    {
        event EventHandler Closed;

        event EventHandler HelpPressed;

        object ContextData { get; set; }

        bool DialogResult { get; }

        object ValueProvider { get; }

        bool IsShownOnceVisible { get; }

        bool HelpButtonVisible { get; set; }

        bool HelpButtonEnabled { get; set; }

        string HelpButtonText { get; set; }

        string FinishButtonText { get; set; }

        void Register(object dataSourceProvider);

        WizardConfiguration GetUpdatedConfiguration();

        void ShowOnce(WizardConfiguration configuration, Window owner);
    }
}

namespace Core.CustomWizard.Providers
{
    internal static class NamespaceMarker
    {
    }
}

namespace Core.Modules.DrivesInstalledBase.Models
{
    public class DIBDriveStructure
    {
        public string SerialNumber { get; set; }

        public FirmwareUpdateReport Report { get; set; }

        public static bool IsNullOrEmpty(DIBDriveStructure structure) => string.IsNullOrEmpty(structure?.SerialNumber);

        public static class Factory
        {
            public static DIBDriveStructure Create(string serialNumber, FirmwareUpdateReport report = null) =>
                new DIBDriveStructure { SerialNumber = serialNumber, Report = report };
        }
    }

    public class OfflineReport : IDisposable
    {
        public DIBDriveStructure DibData { get; set; }

        public WizardConfiguration Configuration { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime ModifiedDate { get; set; }

        public void Dispose()
        {
        }
    }

    public class DibSenderInputArgs : IDisposable
    {
        public WizardConfiguration Configuration { get; private set; }

        public DIBDriveStructure Structure { get; private set; }

        public void Dispose()
        {
        }

        public static class Factory
        {
            public static DibSenderInputArgs Create(WizardConfiguration configuration, DIBDriveStructure structure) =>
                new DibSenderInputArgs { Configuration = configuration, Structure = structure };
        }
    }
}

namespace Core.Modules.DrivesInstalledBase.Interfaces
{
    public interface IDIBDriveDataSourceProvider : IDisposable
    {
        bool Initialize(DIBDriveStructure structure);
    }

    public interface IDibDriveStructureProvider
    {
        Task<DIBDriveStructure> GetDriveStructureAsync(string serialNumber);
    }

    public interface IServiceEventDibSender : IDisposable
    {
        Task<bool> Send(object valueProvider, DibSenderInputArgs args);
    }

    public interface IDibPrintRequester
    {
        void SendPrintRequest(WizardConfiguration configuration, DIBDriveStructure structure, object valueProvider);
    }

    public interface IOfflineReportsProvider
    {
        void Save(OfflineReport report);
    }

    public interface IInternetConnectionValidator
    {
        bool IsConnected();
    }
}

namespace Core.Modules.DrivesInstalledBase
{
    internal static class NamespaceMarker
    {
    }
}

namespace Core.Modules.DrivesInstalledBase.Providers
{
    internal static class NamespaceMarker
    {
    }
}

namespace Core.Modules.DrivesInstalledBase.Interfaces.ExternalTypes
{
    internal static class NamespaceMarker
    {
    }
}

namespace Core.Fb14Reporting.Model
{
    public enum Reason
    {
        None,
        ParametersBackup,
        SupportPackageInstallation
    }

    public class FirmwareUpdateReport
    {
        public bool Succeeded { get; set; }

        public string SoftwareBefore { get; set; }

        public string SoftwareAfter { get; set; }

        public string Package { get; set; }

        public bool IsSubscribed { get; set; }

        public Reason Reason { get; set; }

        public string ResultMessage { get; set; }

        public string SerialNumber { get; set; }
    }
}

namespace Core.Fb14Reporting.Interfaces
{
    public interface IFirmwareUpdateReportFactory
    {
        FirmwareUpdateReport Create(bool succeeded, string softwareBefore, string softwareAfter, string package, bool isSubscribed, Reason reason, string resultMessage, string serialNumber);
    }

    public interface IFirmwareUpdateSender
    {
        Task<bool> Send(FirmwareUpdateReport report);
    }

    public interface IFirmwareUpdateWizardConfigurationProvider
    {
        WizardConfiguration LoadTemplate();
    }
}
