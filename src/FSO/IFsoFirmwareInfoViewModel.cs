/*
 * View model for FSO firmware info. Configure sets either the state, type, version, title XPath
 * and additional-info XPath together, or the state alone.
 */
using Core.Lib.Interface;
using Core.Lib.ViewModel;
using System;

namespace FirmwareManager.FSO
{
    public interface IFsoFirmwareInfoViewModel : IDisposable
    {
        bool IsVisible { get; set; }

        void Configure(FsoFirmwareState firmwareState, string firmwareType, string firmwareVersion,
            string titleXPath, string additionalInfoXPath);

        void Configure(FsoFirmwareState firmwareState);
    }
}
