/*
 * Configures the FSO upload summary from the DTO that describes the firmware to be uploaded.
 */
using System;
using Core.Lib.Interface;

namespace FirmwareManager.FSO
{
    public interface IFsoFirmwareUploadSummaryViewModel : IDisposable
    {
        void Configure(FsoFirmwareToBeUploadedDTO fsoFirmwareUploaded);
    }
}
