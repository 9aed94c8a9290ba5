/*
 * Firmware metadata view model with a visibility flag; Configure takes a metadata source and an
 * optional configuration that defaults to null.
 */
using System;
using FirmwareManager.Common.Models;

namespace FirmwareManager.FirmwareLoader
{
    public interface IFirmwareMetadataViewModel : IDisposable
    {
        bool IsVisible { get; set; }

        void Configure(FirmwareMetadataSource source, MetadataConfiguration configuration = null);
    }
}
