/*
 * Records fault fixing failures per device identified by channel, node and serial number, and can
 * query and clear them.
 */
namespace FirmwareManager.FaultFixingUserInterface.Providers
{
    public interface IFaultFixingFailureRegister
    {
        bool AlreadyFailed(int channel, int node, string serialNumber);

        void Clear(int channel, int node, string serialNumber);

        void Failed(int channel, int node, string serialNumber);
    }
}
