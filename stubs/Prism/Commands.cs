// Stand-in for Prism 5 (Microsoft.Practices.Prism.Commands): delegate commands.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeMethod;
        private readonly Func<T, bool> canExecuteMethod;
        private bool isActive;

        /// <summary>
        /// Prism 5 throws ArgumentNullException at construction when either delegate is null. This
        /// stub checks neither: a null canExecuteMethod means the command can always execute, and a
        /// null executeMethod fails only when Execute runs.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null)
        {
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public event EventHandler IsActiveChanged;

        public bool IsActive
        {
            get => this.isActive;
            set
            {
                if (this.isActive == value)
                {
                    return;
                }

                this.isActive = value;
                this.IsActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(T parameter) => this.canExecuteMethod == null || this.canExecuteMethod(parameter);

        public void Execute(T parameter) => this.executeMethod(parameter);

        public void RaiseCanExecuteChanged() => this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        bool ICommand.CanExecute(object parameter) => this.CanExecute((T)parameter);

        void ICommand.Execute(object parameter) => this.Execute((T)parameter);
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
            : base(o => executeMethod(), canExecuteMethod == null ? null : new Func<object, bool>(o => canExecuteMethod()))
        {
        }

        public bool CanExecute() => this.CanExecute(null);

        public void Execute() => this.Execute(null);
    }
}
