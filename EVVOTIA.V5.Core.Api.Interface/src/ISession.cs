using System;
using System.Collections.Generic;
using EVVOTIA.V5.Shared.Model;

namespace EVVOTIA.V5.Core.Api.Interface
{
    /// <summary>
    /// A session on one database and subject group: its schema, stored queries and current query.
    /// </summary>
    public interface ISession : IDisposable
    {
        int SubjectGroupId { get; }

        IDatabase Database { get; }

        ISubjectGroup GetSubjectGroup();

        IEnumerable<IQueryInfo> GetSavedQueries();

        IQuery GetCurrentQuery();

        IQuery CreateQuery();

        /// <summary>Loads a stored query; queryInfoLost tells whether parts of it no longer fit the schema.</summary>
        IQuery LoadQuery(int queryId, ref bool queryInfoLost);

        IQuery LoadQuery(IQueryInfo queryInfo, ref bool queryInfoLost);

        void SaveQuery(IQuery query);

        void SaveAs_Query(IQuery query);

        void DeleteQuery(int queryId);

        IEnumerable<Country> GetCountries();

        IDictionary<string, string> GetMakesForCountry(string countryCode);

        IDictionary<int, string> GetModelsForMake(string countryId, string makeId);

        IQueryResult GetVersionsForModel(string countryCode, string makeCode, string modelCode);

        IQueryResult GetVersionsForUID(IEnumerable<string> uids);

        IQueryProperty<ISelection> GetDefaultSortOrderSelections(IQuery query, ISubjectGroup subjectGroup, bool volumes = false);

        bool IsFullSpecsSupportAvailable { get; }

        void ClearCurrentTaskWLTPFlag();

        ISegmentManager SegmentManager { get; }
    }

    public interface ISessionManager
    {
        ISession CreateSession(IDatabase database, int subjectGroupId);

        /// <summary>The session of the core's current task; null when there is none.</summary>
        ISession GetCurrentSession(string dataBaseName, int subjectGroupId);
    }

    /// <summary>
    /// A vehicle database of the user's database list.
    /// </summary>
    public interface IDatabase
    {
        string Name { get; }

        string Code { get; }

        string Description { get; }

        DatabaseType Type { get; }

        bool IsVolumes { get; }

        Country Country { get; }

        int DefaultSubjectGroupId { get; }

        int SubjectGroupId { get; set; }

        /// <summary>Subject group ids and descriptions.</summary>
        IDictionary<int, string> GetSubjectGroups();

        DateTime? GetLastUpdateDate();

        void SetDefaultSubjectGroupId(int id);
    }

    public interface IDatabaseManager
    {
        IEnumerable<IDatabase> GetDatabases();
    }

    public interface ILogMgr
    {
        /// <summary>Whether the core logs at debug level.</summary>
        bool DiagnosticLogLevel { get; set; }
    }
}
