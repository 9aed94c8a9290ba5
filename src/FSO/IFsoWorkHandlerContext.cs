using System;
using Core.Lib.BaseClass;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// Mutable state shared by the FSO steps; disposable, so release it when the procedure ends.
    /// </summary>
    public interface IFsoWorkHandlerContext : IDisposable
    {
        /// <summary>
        ///     Gets or sets the last diagnose event.
        /// </summary>
        /// <value>
        ///     The last diagnose event.
        /// </value>
        FaultLogMessage LastDiagnoseEvent { get; set; }

        /// <summary>
        ///     Gets or sets the content of the module FSO dyn dat.
        /// </summary>
        /// <value>
        ///     The content of the FSO dyn dat.
        /// </value>
        byte[] ModuleFsoDynDatContent { get; set; }

        /// <summary>
        /// FSO_DYN contents from the package, kept next to the module's copy so the two can be
        /// compared.
        /// </summary>
        byte[] PackageFsoDynContent { get; set; }

        /// <summary>
        /// Password the steps use, held in the shared context.
        /// </summary>
        string Password { get; set; }
    }
}
