/*
 * Acquires a Monitor lock with a timeout, ten seconds by default, and returns a struct meant to be
 * disposed in a using block. The caller's member, file and line are filled in automatically
 * through caller-info attributes and appear in the timeout log entry. LockTimeoutException reuses
 * the same message text.
 */
using log4net;
using System;
using System.Runtime.CompilerServices;
using System.Threading;


namespace EVVOTIA.V5.DataUpdate.UI.Helper
{
    public struct TimedLock : IDisposable
    {
        public static readonly ILog Logger = LogManager.GetLogger(typeof(TimedLock));
        public static readonly string ExceptionMessage = "Timeout waiting for lock";
        private object target;
        private bool taken;

        public static TimedLock Lock(object o)
        {
            return Lock(o, TimeSpan.FromSeconds(10));
        }

        public static TimedLock Lock(object o, TimeSpan timeout, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            TimedLock tl = new TimedLock(o);

            // On timeout only an error is logged; the lock is not held, so Dispose leaves it.
            tl.taken = Monitor.TryEnter(o, timeout);
            if (!tl.taken)
            {
                Logger.Error(string.Format("THROWING A LOCK TIMEOUT EXCEPTION - {0}{1}Member: {2} - File: {3} - Line: {4}", ExceptionMessage, Environment.NewLine, memberName, sourceFilePath, sourceLineNumber));
            }
            return tl;
        }

        private TimedLock(object o)
        {
            target = o;
        }

        public void Dispose()
        {
            if (taken)
            {
                // The lock is released only when TryEnter succeeded. Monitor.Exit must run on the
                // thread that took the lock, so dispose on that same thread.
                Monitor.Exit(target);
            }
        }
    }

    public class LockTimeoutException : ApplicationException
    {
        public LockTimeoutException() : base(TimedLock.ExceptionMessage) { }
    }
}
