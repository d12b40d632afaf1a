// Stand-in for LogCoreWrapper of the native vehicle-data core's wrapper
// (Evvotia_V5_Core_Api_CoreWrapper), which is not shipped: the core's log level.
namespace Evvotia_V5_Core_Api_CoreWrapper
{
    public static class LogCoreWrapper
    {
        public enum LogLevel
        {
            Debug,
            Error
        }

        public static LogLevel GetLogLevel()
        {
            return CoreEngine.LogLevel;
        }

        public static void SetLogLevel(LogLevel level)
        {
            CoreEngine.LogLevel = level;
        }
    }
}
