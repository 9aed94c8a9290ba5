using Core.Lib.Interface;
using Core.Lib.OperatingSystem;
using Core.Lib.Threading;
using FirmwareManager.Common;
using FirmwareManager.Common.ViewModels;
using FirmwareManager.Common.WorkHandlers;
using Microsoft.Practices.Prism.PubSubEvents;
using Microsoft.Practices.Unity;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// Wraps the FSO data reading handler in a progress view model, as the common provider does
    /// for its handlers.
    /// </summary>
    internal class FsoDataReadingProgressViewModelProvider : IFsoDataReadingProgressViewModelProvider
    {
        private const string readingInformationHeaderXPath = "/FirmwareManager/FSO/ReadingInformation/Header";

        private readonly IUnityContainer unityContainer;

        public FsoDataReadingProgressViewModelProvider(IUnityContainer unityContainer)
        {
            this.unityContainer = unityContainer;
        }

        public IDeterminateProgressViewModel Create(IUiDrive drive, IFsoPackageReader fsoPackageReader, IFsoWorkHandlerContext fsoWorkHandlerContext)
        {
            // Override names are the handler's constructor parameter names; the package reader
            // also reaches the version provider, which initializes it with the package found.
            IWorkHandler readingWorkHandler = unityContainer.Resolve<IWorkHandler>("FsoDataReadingWorkHandler",
                new ParameterOverride("drive", drive),
                new ParameterOverride("fsoPackageReader", fsoPackageReader),
                new ParameterOverride("fsoWorkHandlerContext", fsoWorkHandlerContext));

            return new DeterminateProgressViewModel(
                unityContainer.Resolve<ILocalizationProvider>(),
                readingWorkHandler,
                unityContainer.Resolve<ISystemStateManager>(),
                unityContainer.Resolve<IDispatcherProxy>(),
                readingInformationHeaderXPath,
                true,
                false,
                unityContainer.Resolve<IEventAggregator>(),
                true,
                0);
        }
    }
}
