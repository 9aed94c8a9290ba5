/*
 * Contract exposing three connection timeouts: disconnection, overall reconnection and per-trial
 * reconnection.
 */
namespace FirmwareManager.Common.Providers
{
    public interface IConnectionManagementTimeouts
    {
        int DisconnectionTimeout { get; }

        int ReconnectionTimeout { get; }

        int ReconnectionTrialTimeout { get; }
    }
}
