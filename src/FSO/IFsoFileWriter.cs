/*
 * Writes a stream to a named file at a channel and node, given a trial count and a progress
 * increment, and returns whether the write succeeded; progress goes through the updater from
 * Initialize.
 */
using System;
using System.IO;
using Core.Lib.Interface;

namespace FirmwareManager.FSO
{
    public interface IFsoFileWriter : IDisposable
    {
        void Initialize(IFsoFirmwareUploaderProgressUpdater progressUpdater);

        bool Write(int channel, int node, Stream content, string destinationFileName, int trials, int progressIncrement);
    }
}
