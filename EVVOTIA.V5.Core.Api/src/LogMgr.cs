/*
 * Maps a boolean onto the core log level: true sets Debug, false sets Error, and reading reports
 * whether the level is Debug.
 */
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.Api
{
    using Evvotia_V5_Core_Api_CoreWrapper;

    public class LogMgr : ILogMgr
    {
        public bool DiagnosticLogLevel
        {
            get { return LogCoreWrapper.GetLogLevel() == LogCoreWrapper.LogLevel.Debug; }
            set { LogCoreWrapper.SetLogLevel(value ? LogCoreWrapper.LogLevel.Debug : LogCoreWrapper.LogLevel.Error); }
        }
    }
}
