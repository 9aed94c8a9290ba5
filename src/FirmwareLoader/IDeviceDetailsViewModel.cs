/*
 * Device details view model that takes a device container through Initialize and has a
 * parameterless Configure.
 */
using System;

namespace FirmwareManager.FirmwareLoader
{
    public interface IDeviceDetailsViewModel : IDisposable
    {
        void Configure();

        void Initialize(IDeviceContainer deviceContainer);
    }
}
