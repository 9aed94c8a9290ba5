/*
 * Uploads firmware to a device at a node on a COM port. Initialize takes the node, the port and a
 * progress callback of int and string, and returns a FirmwareUploadResult; Node and ConnectionPort
 * expose what was given. UploadAsync then runs the upload for a firmware input.
 */
using System;
using System.Threading.Tasks;
using Core.Lib.SerialPorts;
using FirmwareManager.Common.Models;

namespace FirmwareManager.FirmwareUpload
{
    public interface IFirmwareUploader : IDisposable
    {
        ComPort ConnectionPort { get; }
        string DownloadingMessageXPath { get; set; }
        int Node { get; }
        FirmwareUploadResult Initialize(int node, ComPort port, Action<int, string> progressCallback);

        Task<FirmwareUploadResult> UploadAsync(FirmwareUploadInput firmwareInfo);
    }
}
