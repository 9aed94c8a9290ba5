// The example host's main window: the connected drives and a menu with the entries the module added
// and the user's refresh of the drives.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Core.Lib.Interface;
using Microsoft.Practices.Prism.Commands;

namespace FirmwareManagerHost
{
    /// <summary>
    /// A window with a menu docked at the top and a text line listing the drives; ShowMenu adds the
    /// module's entries to the same menu after the fixed Drives menu.
    /// </summary>
    internal class MainWindow : Window
    {
        private readonly Menu menu = new Menu();

        public MainWindow(DriveService driveService)
        {
            this.Title = "FirmwareManager host";
            this.Width = 640;
            this.Height = 360;
            // Each drive shows as its name with its channel address in brackets, as "Drive 1
            // (COM3)" for the drive Program adds; the list is joined into the text below only
            // once, here.
            var drives = driveService.GetAllConnectedDrives().Select(x => $"{x.Name} ({x.DriveProperties.ChannelAddress})");
            var refresh = new MenuItem { Header = "Refresh drives" };
            refresh.Click += (s, e) => driveService.RefreshAllDrives(true);
            this.menu.Items.Add(new MenuItem { Header = "Drives", Items = { refresh } });
            var panel = new DockPanel();
            DockPanel.SetDock(this.menu, Dock.Top);
            panel.Children.Add(this.menu);
            panel.Children.Add(new TextBlock { Margin = new Thickness(12), Text = "Connected drives: " + string.Join(", ", drives) });
            this.Content = panel;
        }

        /// <summary>One menu per category; an entry is disabled while its command is inactive.</summary>
        public void ShowMenu(MenuBar menuBar, ILocalizationProvider localizationProvider)
        {
            // GroupBy keeps categories in the order their first entry appears and keeps entries in
            // their own order, so each category becomes one top-level menu after Drives.
            foreach (var category in menuBar.Entries.GroupBy(x => x.Category))
            {
                var header = new MenuItem { Header = category.Key.ToString() };
                foreach (var entry in category)
                {
                    var item = new MenuItem { Header = localizationProvider.GetTranslation(entry.HeaderKey), Command = entry.Command, CommandParameter = entry.CommandParameter };
                    if (entry.Command is DelegateCommand<object> command)
                    {
                        item.IsEnabled = command.IsActive;
                        // The event may come from another thread, so the update goes through the
                        // window's dispatcher; only commands of this generic type are tracked, and
                        // other entries stay enabled.
                        command.IsActiveChanged += (s, e) => this.Dispatcher.Invoke(() => item.IsEnabled = command.IsActive);
                    }

                    header.Items.Add(item);
                }

                this.menu.Items.Add(header);
            }
        }
    }
}
