/*
 * Maps FSO file names to data file names from a flash script that Initialize reads from a stream;
 * IsInitialized reports whether that load has happened.
 */
using System.IO;
using Core.Lib.Interface;

namespace FirmwareManager.FSO
{
    public interface IFlashScriptMapper
    {
        bool IsInitialized { get; }

        string GetDataFileName(string fsoFileName);

        void Initialize(Stream flashScriptFileContent);
    }
}
