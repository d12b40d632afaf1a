/*
 * Runs delegates inside try/catch so that exceptions are logged rather than thrown, and tags each
 * log entry with the caller's member name, file path and line. The compiler fills in those tags
 * through the caller-info attributes, so callers should leave the trailing arguments out. The
 * overloads differ in what follows a failure: nothing, a fallback action, a fallback value, or a
 * final step that always runs. Most of them log to a shared class logger, and the ones that take
 * an ILog log there instead. LogInfo writes an info message with the same tags.
 */
using System;
using System.Reflection;

using log4net;
using System.Runtime.CompilerServices;

namespace EVVOTIA.V5.Core.UI.ErrorHandling
{
    public static class ExecuteSafely
    {

        /// <summary>
        /// The logger is named after the type that declares this static initializer.
        /// </summary>
        static readonly ILog _Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void Catch(Action action, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                // The newline before "Exception" starts the logged exception text on its own line;
                // the exception is swallowed and the method returns normally.
                _Log.Error(string.Format("Caller {0} - Source {1} - Row {2}{3}Exception", memberName, sourceFilePath, sourceLineNumber, Environment.NewLine), exception);
            }
        }

        public static void Catch(Action action, Action catchAction, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                _Log.Error(string.Format("Caller {0} - Source {1} - Row {2}{3}Exception", memberName, sourceFilePath, sourceLineNumber, Environment.NewLine), exception);
                // The fallback runs outside the try, so an exception it throws reaches the caller.
                catchAction();
            }
        }

        public static T Catch<T>(Func<T> action, Func<T> catchAction, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            try
            {
                return action();
            }
            catch (Exception exception)
            {
                _Log.Error(string.Format("Caller {0} - Source {1} - Row {2}{3}Exception", memberName, sourceFilePath, sourceLineNumber, Environment.NewLine), exception);
                // The fallback's result is returned in place of the failed action's result.
                return catchAction();
            }
        }

        public static T Catch<T>(ILog logger, Func<T> action, Func<T> catchAction, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            try
            {
                return action();
            }
            catch (Exception exception)
            {
                // Uses the caller's logger, so the entry appears under the caller's name.
                logger.Error(string.Format("Caller {0} - Source {1} - Row {2}{3}Exception", memberName, sourceFilePath, sourceLineNumber, Environment.NewLine), exception);
                return catchAction();
            }
        }

        public static void WithFinally(ILog logger, Action action, Action finalAction, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Caller {0} - Source {1} - Row {2}{3}Exception", memberName, sourceFilePath, sourceLineNumber, Environment.NewLine), exception);
            }
            finally
            {
                // Runs whether action succeeded or failed, after any logging.
                finalAction();
            }
        }

        public static void LogInfo(string message = "", [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Nothing is wrapped here; the message is logged at info level after the caller tags
            // and a newline.
            _Log.InfoFormat("Caller {0} - Source {1} - Row {2}{3}Message: {4}", memberName, sourceFilePath, sourceLineNumber, Environment.NewLine, message);
        }
    }
}
