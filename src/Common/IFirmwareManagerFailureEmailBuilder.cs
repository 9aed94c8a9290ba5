/*
 * Email builder contract extended with a drive serial number and a subject XPath key.
 */
using Core.Lib.Interface;

namespace FirmwareManager.Common
{
    public interface IFirmwareManagerFailureEmailBuilder : IEmailBuilder
    {
        string DriveSerialNumber { get; set; }

        string SubjectModuleNameXPath { get; set; }
    }
}
