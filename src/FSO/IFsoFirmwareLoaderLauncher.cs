using Core.Lib.Interface;
using System;
using System.Collections.Generic;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// Starts the FSO loader for a module name and exposes the view models it currently has active.
    /// </summary>
    public interface IFsoFirmwareLoaderLauncher : IDisposable
    {
        IList<IViewModel> GetActiveViewModels();

        /// <summary>
        ///     Initializes the specified module name.
        /// </summary>
        /// <param name="moduleName">The module name.</param>
        /// <param name="activator">The activator.</param>
        void Initialize(string moduleName, IWindowActivator activator);
    }
}
