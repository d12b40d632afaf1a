namespace EVVOTIA.V5.DataUpdate.Service.Helpers
{
    using log4net;

    /// <summary>
    /// Provides extensions to the <see cref="ILog"/> interface and derivates.
    /// </summary>
    public static class ILogExtensions
    {
        /// <summary>
        /// Logs a notification message to the logging system.
        /// </summary>
        /// <param name="log">The logging system.</param>
        /// <param name="message">A message to write to the log.</param>
        public static void Notify(this ILog log, string message)
        {
            // Notifications currently go to the log at Info level, so they are filtered by the
            // Info threshold.
            log.Info(message);
        }
    }
}
