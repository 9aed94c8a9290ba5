// Stand-in for the host application's Core.Lib.BaseClass types.
using System;

namespace Core.Lib.BaseClass
{
    public enum DevInfoCode
    {
        SerialNumber = 1,
        ValueSN = SerialNumber,
        OS_PRODUCT_SERIAL_NUM = SerialNumber,
        DCU_SW_VER = 2,
        DINFO_SBL_APP_ID = 3,
        DINFO_SBL_APP_ID_INT = 4
    }

    public enum ControlBoardFamily
    {
        Unknown,
        ZCU_1X,
        ZCU_1X_2,
        BCU_X2
    }

    public enum DataSourceType
    {
        File
    }

    public class FaultLogMessage
    {
        public string Fault { get; set; }

        public string AuxCode { get; set; }

        public DateTime Time { get; set; }

        public DateTime GetTime() => this.Time;
    }
}

namespace Core.Lib.Safety
{
    public enum SapMsg
    {
        SAP_EMPTY,
        SAP_MESSAGE
    }
}
