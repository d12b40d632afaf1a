/*
 * Exposes sessions from the native session layer (SessionCoreWrapper) as ISession objects.
 * Construction creates a core session only when none exist and keeps its byte key, which Dispose
 * or the finalizer later passes back for destruction. Lookups wrap each core sessionInfo record in
 * a Session, while CreateSession with a database first checks the subject group id.
 */
using Evvotia_V5_Core_Api_CoreWrapper;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVVOTIA.V5.Core.Api
{
    public class SessionManager : ISessionManager, IDisposable
    {
        /// <summary>
        /// Key of the session this instance constructed; it stays zero when sessions already
        /// existed, and zero means there is nothing to destruct.
        /// </summary>
        private byte _sessionKey;

        public SessionManager()
        {
            var sessions = GetSessions();

            // Only the first manager creates a session; later ones leave the key at zero, so their
            // disposal destroys nothing.
            if (sessions.Count() == 0)
            {
                _sessionKey = SessionCoreWrapper.ConstructSession();
                Log.DebugFormat("Created session. Key={0}", _sessionKey);
            }
        }

        ~SessionManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reached from both Dispose and the finalizer; either path destructs the session whenever
        /// the key is above zero.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_sessionKey > 0)
            {
                SessionCoreWrapper.DestructSession(_sessionKey);
            }
        }

        public ISession GetSession(int sessionId)
        {
            ISession session = null;

            var sWrapper = new SessionCoreWrapper();
            var cSession = sWrapper.GetSessions().FirstOrDefault(x => x.sessionKey == sessionId);

            // The result is a session only when the matched record has a key above zero; otherwise
            // null is returned.
            if (cSession.sessionKey > 0)
            {
                session = CreateSession(cSession);
            }

            return session;
        }

        public IEnumerable<ISession> GetSessions()
        {
            SessionCoreWrapper wrapper = new SessionCoreWrapper();
            List<ISession> sessions = new List<ISession>();

            foreach (var session in wrapper.GetSessions())
            {
                sessions.Add(CreateSession(session));
            }

            return sessions;
        }

        private ISession CreateSession(sessionInfo coreSession)
        {
            Session session = new Session(coreSession);

            return session;
        }

        public ISession CreateSession(IDatabase database, int subjectGroupId)
        {
            // An id missing from the database's subject groups throws instead of returning null.
            if (database.GetSubjectGroups().ContainsKey(subjectGroupId))
            { 
            Session session = new Session(database, subjectGroupId);

            return session;
            }
            else
            {
                throw new Exception(String.Format("Failed to create session as subject group id {0} does not exist",subjectGroupId));
            }
        }

        public ISession GetCurrentSession(string dataBaseName, int subjectGroupId)
        {
            sessionInfo current = new sessionInfo();
            current.databaseName = dataBaseName;
            current.subjectGroupId = subjectGroupId;
            current.Task = SessionCoreWrapper.CurrentTask();
            ISession session = null;

            // A session is built only while the core reports a positive current task; otherwise
            // null comes back.
            if (current.Task > 0)
            {
                session = CreateSession(current);
            }

            return session;
        }

        public static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
