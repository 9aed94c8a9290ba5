/*
 * Reads a named FSO file from a channel and node into a byte array, reporting progress through the
 * updater passed to Initialize.
 */
using System;
using Core.Lib.Interface;

namespace FirmwareManager.FSO
{
    public interface IFsoFileReader : IDisposable
    {
        void Initialize(IFsoFirmwareUploaderProgressUpdater progressUpdater);

        byte[] Read(int channel, int node, string fileName, int progressIncrement, int averageReadingTimeInMs);
    }
}
