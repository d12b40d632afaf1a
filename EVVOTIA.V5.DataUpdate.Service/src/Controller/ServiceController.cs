/*
 * Declares the contract for one available update item. It exposes the item's identifying metadata,
 * its file names and its UpdateFileType. It also declares queries that relate the item to an
 * installed database described by DatabaseInfo, including interim and quick-update checks.
 */
using EVVOTIA.V5.Shared.Model;
using System;
using System.Collections.Generic;

namespace EVVOTIA.V5.DataUpdate.Service.Controller
{
    public interface IUpdateItem
    {
        string CountryCode { get; }
        string Make { get; }
        string Model { get; }
        string Description { get; }
        DateTime Timestamp { get; }
        string DatabaseCode { get; }
        string Filename { get; }
        IEnumerable<string> DatabaseFilenames { get; }
        UpdateFileType FileType { get; }

        bool IsDatabaseUpdate { get; }
        bool IsDatabaseUpdateFor(DatabaseInfo databaseInfo);
        bool HasDatabaseCode(string databaseCode);

        bool IsInterimDatabaseAvailable { get; }
        DateTime InterimDatabaseTimestamp { get; }
        IEnumerable<string> InterimDatabaseFilenames { get; }

        /// <summary>
        /// The caller uses includeVolumesUpdates to say whether volumes updates are considered;
        /// each implementation decides its exact effect.
        /// </summary>
        bool IsDatabaseQuickUpdate(DatabaseInfo databaseInfo, bool includeVolumesUpdates);
        bool HasQuickUpdateDatabase(DatabaseInfo databaseInfo);
    }

    /// <summary>
    /// Unknown is the first member, so it equals zero and is the default for an uninitialized
    /// UpdateFileType.
    /// </summary>
    public enum UpdateFileType
    {
        Unknown,
        Database,
        SpecificationsUpdate,
        VolumesUpdate,
        ModelMixUpdate
    }
}
