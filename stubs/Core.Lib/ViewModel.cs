// Stand-in for the host application's Core.Lib.ViewModel types.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Core.Lib.Events;
using Core.Lib.Interface;
using Microsoft.Practices.Prism.PubSubEvents;

namespace Core.Lib.ViewModel
{
    public abstract class BaseViewModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface IUiDriveContainer : INotifyPropertyChanged, IDisposable
    {
        IUiDrive Drive { get; }

        void AttachToDrive(int channel, int node);

        void DetachDrive();

        void Subscribe(EventHandler<ConnectionChangedEventArgs> handler);

        void Unsubscribe(EventHandler<ConnectionChangedEventArgs> handler);

        void Subscribe(EventHandler<UserAuthenticationStateChangedEventArgs> handler);

        void Unsubscribe(EventHandler<UserAuthenticationStateChangedEventArgs> handler);
    }
}

namespace Core.Lib.ViewModel.Events
{
    public class DriveViewModelCloseRequestedEventArgs : EventArgs
    {
        public DriveViewModelCloseRequestedEventArgs(Type viewModelType, IDrive drive)
        {
            this.Drive = drive;
        }

        public IDrive Drive { get; }
    }

    public class DriveViewModelCloseRequestedEvent : PubSubEvent<DriveViewModelCloseRequestedEventArgs>
    {
    }
}
