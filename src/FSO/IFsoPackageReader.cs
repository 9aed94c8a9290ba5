/*
 * Initialize opens a firmware package from a path; GetContent then returns a stream for each named
 * FSO file, and IsInitialized reports whether setup is done.
 */
using System;
using System.IO;

namespace FirmwareManager.FSO
{
    public interface IFsoPackageReader : IDisposable
    {
        bool IsInitialized { get; }

        Stream GetContent(string fsoFileName);

        void Initialize(string firmwarePath);
    }
}
