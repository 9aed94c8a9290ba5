/*
 * Compatibility info view model, initialized with a shared view model identifier and a device
 * container. Configure sets an ArrowType icon and a description XPath, optionally adding the
 * acknowledgement's visibility, initial state and text XPath.
 */
using FirmwareManager.FirmwareLoader.Models;
using System;

namespace FirmwareManager.FirmwareLoader
{
    public interface ICompatibilityInfoViewModel : IDisposable
    {
        void Configure(ArrowType icon, string compatibilityDescriptionXPath);

        void Configure(ArrowType icon, string compatibilityDescriptionXPath, bool isAcknowledgementVisible, bool isInitiallyAcknowledged, string acknowledgementTextXPath);

        void Initialize(Guid sharedViewModelIdentifer, IDeviceContainer deviceContainer);

        void SetInitialConfiguration();
    }
}
