/*
 * Fixed names of the five FSO files: three .bin files and two .dat files. Note that the constant
 * FSODYN has no underscore, but its value does.
 */
namespace FirmwareManager.FSO
{
    public static class FsoFileNames
    {
        public const string CPU1FIRM = "CPU1FIRM.bin";
        public const string CPU2FIRM = "CPU2FIRM.bin";
        public const string FSODYN = "FSO_DYN.dat";
        public const string FSOVERS = "FSO_VERS.dat";
        public const string FPGAFIRM = "FPGAFIRM.bin";
    }
}
