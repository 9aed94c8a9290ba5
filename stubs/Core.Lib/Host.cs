// Stand-ins for the host application's windows, menu, dialogs and small services (Core.Lib), as the example host uses them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Unity;

namespace Core.Lib.Interface
{
    /// <summary>Opens one window per view model showing its view, owned by the main window.</summary>
    public class WindowActivator : IWindowActivator
    {
        private readonly IUnityContainer container;
        private readonly ILocalizationProvider localizationProvider;
        private readonly List<(string Id, IViewModel ViewModel, Window Window)> windows = new List<(string, IViewModel, Window)>();

        public WindowActivator(IUnityContainer container, ILocalizationProvider localizationProvider)
        {
            this.container = container;
            this.localizationProvider = localizationProvider;
        }

        public T ActivateWindow<T>(string driveName, int channel, int node, string titleKey, ViewModelValidator validator = null, string title = null) where T : class, IViewModel =>
            this.Activate<T>(DriveId(driveName, channel, node), titleKey, true, validator, title, x => (x as IDriveViewModel)?.AttachToDrive(channel, node));

        public T ActivateWindow<T>(string identifier, string titleKey, bool resizable, ViewModelValidator validator = null, string title = null) where T : class, IViewModel =>
            this.Activate<T>(identifier, titleKey, resizable, validator, title, null);

        public bool IsExist<T>(string driveName, int channel, int node) where T : class, IViewModel => this.IsExist<T>(DriveId(driveName, channel, node));

        public bool IsExist<T>(string identifier) where T : class, IViewModel => this.GetViewModel<T>(identifier) != null;

        public T GetViewModel<T>(string driveName, int channel, int node) where T : class, IViewModel => this.GetViewModel<T>(DriveId(driveName, channel, node));

        public T GetViewModel<T>(string identifier) where T : class, IViewModel =>
            this.windows.Where(x => x.Id == identifier).Select(x => x.ViewModel).OfType<T>().FirstOrDefault();

        public IEnumerable<T> GetViewModels<T>() where T : class, IViewModel => this.windows.Select(x => x.ViewModel).OfType<T>().ToList();

        public void CloseWindow<T>(string identifier) where T : class, IViewModel => this.CloseWindow(this.GetViewModel<T>(identifier));

        public void CloseWindow<T>(T viewModel) where T : class, IViewModel
        {
            var open = this.windows.FirstOrDefault(x => x.ViewModel == viewModel);
            if (open.Window != null)
            {
                // Removed first, so the view's veto applies only when the user closes the window.
                this.windows.Remove(open);
                open.Window.Close();
            }
        }

        private static string DriveId(string driveName, int channel, int node) => $"{driveName}/{channel}/{node}";

        private T Activate<T>(string id, string titleKey, bool resizable, ViewModelValidator validator, string title, Action<T> attach) where T : class, IViewModel
        {
            var open = this.windows.FirstOrDefault(x => x.Id == id && x.ViewModel is T);
            if (open.Window != null)
            {
                open.Window.Activate();
                return (T)open.ViewModel;
            }

            var viewModel = this.container.Resolve<T>();
            attach?.Invoke(viewModel);
            var translationKey = titleKey;
            if (validator != null && !validator(viewModel, ref translationKey))
            {
                (viewModel as IDisposable)?.Dispose();
                return null;
            }

            var window = new Window
            {
                Title = this.localizationProvider.GetTranslation(title ?? titleKey),
                Content = viewModel.View,
                Owner = Utils.Helpers.MainWindow,
                ResizeMode = resizable ? ResizeMode.CanResize : ResizeMode.NoResize
            };
            var entry = (id, (IViewModel)viewModel, window);
            window.Closing += (s, e) => e.Cancel = this.windows.Contains(entry) && viewModel.View is IViewWithClosing view && view.CanClose?.Invoke() == false;
            window.Closed += (s, e) =>
            {
                this.windows.Remove(entry);
                viewModel.View.Dispose?.Invoke();
            };
            this.windows.Add(entry);
            window.Show();
            return viewModel;
        }
    }

    /// <summary>Keeps the menu entries the modules add, for the main window to show.</summary>
    public class MenuBar : IMenuBar
    {
        public List<(string HeaderKey, ICommand Command, object CommandParameter, MenubarCategory Category)> Entries { get; } = new List<(string, ICommand, object, MenubarCategory)>();

        public void Add(string moduleName, string headerKey, ICommand command, object commandParameter, MenubarCategory category, object owner, string id) =>
            this.Entries.Add((headerKey, command, commandParameter, category));
    }

    /// <summary>
    /// The mail service is remote: a mail is written as one plain-text file into the Outbox folder
    /// under the host's documents folder, and the next mail starts empty.
    /// </summary>
    public class EmailService : IEmailService
    {
        private readonly IApplicationFoldersProvider applicationFoldersProvider;
        private readonly List<string> attachments = new List<string>();
        private readonly List<string> infoLines = new List<string>();
        private string subject;

        public EmailService(IApplicationFoldersProvider applicationFoldersProvider)
        {
            this.applicationFoldersProvider = applicationFoldersProvider;
        }

        public void AttachCustomFile(string path) => this.attachments.Add(path);

        public void LogCustomInfo(string key, string value) => this.infoLines.Add($"{key}: {value}");

        public void SetSubject(string subject) => this.subject = subject;

        public void SendEmail()
        {
            var outbox = Directory.CreateDirectory(Path.Combine(this.applicationFoldersProvider.ComposerDocuments, "Outbox"));
            var lines = new[] { $"Subject: {this.subject}", string.Empty }.Concat(this.infoLines).Concat(new[] { string.Empty })
                .Concat(this.attachments.Select(x => $"Attachment: {x}"));
            File.WriteAllLines(Path.Combine(outbox.FullName, $"{DateTime.Now:yyyyMMdd-HHmmss-fff}.txt"), lines);
            this.subject = null;
            this.infoLines.Clear();
            this.attachments.Clear();
        }
    }

    /// <summary>The log-on dialog: the user logs on to the drive.</summary>
    public class UserAuthenticationLogOnUIProcess : IUserAuthenticationLogOnUIProcess
    {
        private readonly Server server;

        public UserAuthenticationLogOnUIProcess(Server server)
        {
            this.server = server;
        }

        public void Authenticate(int channel, int node) => this.server.Find(channel, node)?.SetUserAuthenticated(true);
    }

    /// <summary>The items the drives' adapters hold, by name.</summary>
    public class DriveAdapterContainer : IDriveAdapterContainer
    {
        public List<string> Items { get; } = new List<string>();

        public bool ItemExist(DriveProperties driveProperties, object adapter, string item) => this.Items.Contains(item);
    }

    public class IconService : IIconService
    {
    }

    public class DriveNavigationRegisterCallback : IDriveNavigationRegisterCallback
    {
    }
}

namespace Core.Lib.UserControls.MessageWindowServices
{
    /// <summary>Message boxes; Show waits for the box too, then raises Closed.</summary>
    public class MessageWindowService : IMessageWindowService
    {
        public event EventHandler Closed;

        public MessageBoxResult Result { get; private set; }

        public MessageBoxResult ShowDialog(DialogType dialogType, DialogConfiguration configuration) =>
            this.ShowDialog(dialogType, configuration, configuration.LastMessage, Utils.Helpers.MainWindow);

        public MessageBoxResult ShowDialog(DialogType dialogType, DialogConfiguration configuration, string footer, Window owner)
        {
            var text = string.Join(Environment.NewLine + Environment.NewLine, new[] { configuration.Message, footer }.Where(x => !string.IsNullOrEmpty(x)));
            var image = dialogType == DialogType.Error ? MessageBoxImage.Error
                : dialogType == DialogType.Warning || dialogType == DialogType.Alert ? MessageBoxImage.Warning
                : dialogType == DialogType.Confirm ? MessageBoxImage.Question : MessageBoxImage.Information;
            this.Result = owner == null
                ? MessageBox.Show(text, configuration.Caption, configuration.Buttons, image)
                : MessageBox.Show(owner, text, configuration.Caption, configuration.Buttons, image);
            return this.Result;
        }

        public void Show(DialogType dialogType, DialogConfiguration configuration, IEnumerable<TaskResult> results = null)
        {
            var lines = new[] { configuration.Message }.Concat(results?.Select(x => $"{x.TaskResultState}: {x.Message}") ?? Enumerable.Empty<string>());
            this.ShowDialog(dialogType, new DialogConfiguration(string.Join(Environment.NewLine, lines), configuration.Caption, configuration.Id, configuration.Buttons, configuration.ButtonTexts, configuration.LastMessage));
            this.Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Core.Lib.UsageAnalytics
{
    /// <summary>The analytics service is remote: the form and event names are taken and nothing is sent.</summary>
    public class UsageAnalyticsCollector : IUsageAnalyticsCollector
    {
        public void PublishFormData(string formName)
        {
        }

        public void PublishEventData(string eventName, Dictionary<string, string> data = null)
        {
        }
    }
}

namespace Core.Lib.OperatingSystem
{
    /// <summary>Shows the file in the file explorer.</summary>
    public class ExplorerLauncher : IExplorerLauncher
    {
        public void Start(string path) => Process.Start("explorer.exe", $"/select,\"{path}\"");
    }
}

namespace Core.Lib.Files.Dialog
{
    /// <summary>The folder dialog; cancelling gives null.</summary>
    public class FolderBrowserDialogService : IFolderBrowserDialogService
    {
        public string ShowDialog()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
