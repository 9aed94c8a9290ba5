/*
 * Fixed connection timeouts exposed through IConnectionManagementTimeouts: 50,000 for
 * disconnection and for reconnection overall, and 5,000 for each reconnection trial.
 */
namespace FirmwareManager.Common.Providers
{
    internal class ConnectionManagementTimeouts : IConnectionManagementTimeouts
    {
        private const int disconnectionTimeout = 50_000;
        private const int reconnectionTimeout = 50_000;
        private const int reconnectionTrialTimeout = 5_000;

        public int DisconnectionTimeout => disconnectionTimeout;

        public int ReconnectionTimeout => reconnectionTimeout;

        public int ReconnectionTrialTimeout => reconnectionTrialTimeout;
    }
}
