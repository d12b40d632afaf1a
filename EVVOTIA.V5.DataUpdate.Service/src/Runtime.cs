using EVVOTIA.V5.V5Monitor.Shared;

namespace EVVOTIA.V5.DataUpdate.Service
{
    /// <summary>
    /// What the service takes from the machine it runs on.
    /// </summary>
    public static class Runtime
    {
        /// <summary>
        /// The port the V5 Monitor service listens on (its settings' ListenV5MonitorServicePort).
        /// </summary>
        public static int PortNumber => V5Settings.ListenV5MonitorServicePort;
    }
}
