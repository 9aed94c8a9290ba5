using Core.Interfaces;
using Core.Lib.BaseClass;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// State the reading, upload and verification handlers of one window share. The FSO password
    /// comes from the host settings, where the FSO keys are.
    /// </summary>
    internal class FsoWorkHandlerContext : IFsoWorkHandlerContext
    {
        private const string fsoPasswordKey = "FsoPassword";

        public FsoWorkHandlerContext(IConfigurationSettingsProvider settingsProvider)
        {
            Password = settingsProvider[fsoPasswordKey];
        }

        public FaultLogMessage LastDiagnoseEvent { get; set; }

        public byte[] ModuleFsoDynDatContent { get; set; }

        public byte[] PackageFsoDynContent { get; set; }

        public string Password { get; set; }

        public void Dispose()
        {
            LastDiagnoseEvent = null;
            ModuleFsoDynDatContent = null;
            PackageFsoDynContent = null;
            Password = null;
        }
    }
}
