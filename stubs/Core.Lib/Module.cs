// Stand-in for the host application's module base class (Core.Lib.BaseClass).
using System;
using Core.Lib.Events;
using Core.Lib.Interface;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace Core.Lib.BaseClass
{
    public abstract class BaseModuleWithWindowActivator : IModule, IDisposable
    {
        protected BaseModuleWithWindowActivator(
            IUnityContainer container,
            ILocalizationProvider localizationProvider,
            IDriveNavigationRegisterCallback driveNavigationRegisterCallback,
            IWindowActivator windowActivator,
            IIconService iconService,
            string moduleName)
        {
            this.Container = container;
            this.LocalizationProvider = localizationProvider;
            this.WindowActivator = windowActivator;
            this.ModuleName = moduleName;
        }

        protected IUnityContainer Container { get; }

        protected ILocalizationProvider LocalizationProvider { get; }

        protected IWindowActivator WindowActivator { get; }

        protected string ModuleName { get; }

        public virtual void Initialize()
        {
            if (this.LocalizationProvider != null)
            {
                this.LocalizationProvider.LanguageChanging += this.OnLanguageChanging;
            }
        }

        public virtual bool CanClose() => true;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && this.LocalizationProvider != null)
            {
                this.LocalizationProvider.LanguageChanging -= this.OnLanguageChanging;
            }
        }

        protected virtual void OnLanguageChanging(object sender, LanguageChangedEventArgs e)
        {
        }
    }
}
