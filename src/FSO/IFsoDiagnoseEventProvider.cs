/*
 * Fetches the latest FSO diagnose fault log message from a drive and tests whether its Fpga bit or
 * its Sw bit is set.
 */
using Core.Lib.BaseClass;
using Core.Lib.Interface;

namespace FirmwareManager.FSO
{
    public interface IFsoDiagnoseEventProvider
    {
        FaultLogMessage GetLastFsoDiagnoseEvent(IUiDrive drive);

        bool IsFpgaBitSet(FaultLogMessage message);

        bool IsSwBitSet(FaultLogMessage message);
    }
}
