// Stand-in for the host application's drive container (Core.Lib.ViewModel): it attaches to a drive of the
// drive service by channel and node and forwards that drive's connection and authentication events.
using System;
using Core.Lib.Events;
using Core.Lib.Interface;

namespace Core.Lib.ViewModel
{
    public class UiDriveContainer : BaseViewModel, IUiDriveContainer
    {
        private readonly IDriveService driveService;

        public UiDriveContainer(IDriveService driveService)
        {
            this.driveService = driveService;
        }

        private event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        private event EventHandler<UserAuthenticationStateChangedEventArgs> UserAuthenticationStateChanged;

        public IUiDrive Drive { get; private set; }

        public void AttachToDrive(int channel, int node) => this.SetDrive(this.driveService.GetDrive(channel, node));

        public void DetachDrive() => this.SetDrive(null);

        public void Subscribe(EventHandler<ConnectionChangedEventArgs> handler) => this.ConnectionChanged += handler;

        public void Unsubscribe(EventHandler<ConnectionChangedEventArgs> handler) => this.ConnectionChanged -= handler;

        public void Subscribe(EventHandler<UserAuthenticationStateChangedEventArgs> handler) => this.UserAuthenticationStateChanged += handler;

        public void Unsubscribe(EventHandler<UserAuthenticationStateChangedEventArgs> handler) => this.UserAuthenticationStateChanged -= handler;

        protected override void Dispose(bool disposing) => this.SetDrive(null);

        private void SetDrive(IUiDrive drive)
        {
            if (this.Drive == drive)
            {
                return;
            }

            if (this.Drive != null)
            {
                this.Drive.ConnectionChanged -= this.OnConnectionChanged;
                this.Drive.UserAuthenticationStateChanged -= this.OnUserAuthenticationStateChanged;
            }

            this.Drive = drive;
            if (drive != null)
            {
                drive.ConnectionChanged += this.OnConnectionChanged;
                drive.UserAuthenticationStateChanged += this.OnUserAuthenticationStateChanged;
            }

            this.NotifyPropertyChanged(nameof(this.Drive));
        }

        private void OnConnectionChanged(object sender, ConnectionChangedEventArgs e) => this.ConnectionChanged?.Invoke(sender, e);

        private void OnUserAuthenticationStateChanged(object sender, UserAuthenticationStateChangedEventArgs e) => this.UserAuthenticationStateChanged?.Invoke(sender, e);
    }
}
