using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVVOTIA.V5.DataUpdate.Shared;

namespace EVVOTIA.V5.DataUpdate.Database.Utilities
{
    /// <summary>
    /// The stored queries and segments of a database: listing, export to an .EXP file, import
    /// from one and delete. A file imports into the database it was exported from.
    /// </summary>
    public static class UserQuerySegmentManager
    {
        public static IEnumerable<DatabaseUserDataItem> GetQueriesFromDatabase(string databaseCode)
        {
            return UserDataSet.Load(databaseCode).Queries.Select(q => q.ToItem(UserDataType.Queries)).ToList();
        }

        public static IEnumerable<DatabaseUserDataItem> GetSegmentsFromDatabase(string databaseCode)
        {
            return UserDataSet.Load(databaseCode).Segments.Select(s => s.ToItem(UserDataType.Segments)).ToList();
        }

        public static IEnumerable<DatabaseUserDataItem> GetQueriesFromFile(string filename, string databaseCode)
        {
            return (UserDataSet.Read(filename, databaseCode).Queries ?? new List<UserDataRecord>()).Select(q => q.ToItem(UserDataType.Queries)).ToList();
        }

        public static IEnumerable<DatabaseUserDataItem> GetSegmentsFromFile(string filename, string databaseCode)
        {
            return (UserDataSet.Read(filename, databaseCode).Segments ?? new List<UserDataRecord>()).Select(s => s.ToItem(UserDataType.Segments)).ToList();
        }

        /// <summary>
        /// Writes the queries and segments (all of them when no items are given) to the file.
        /// </summary>
        public static void Export(string databaseCode, string filename, List<DatabaseUserDataItem> items = null)
        {
            var set = UserDataSet.Load(databaseCode);
            new UserDataSet
            {
                Database = Path.GetFileName(DatabaseFolder.Installed(databaseCode)),
                Queries = UserDataSet.Select(set.Queries, UserDataType.Queries, items),
                Segments = UserDataSet.Select(set.Segments, UserDataType.Segments, items)
            }.Write(filename);
        }

        /// <summary>
        /// Adds the file's queries and segments (all of them when no items are given) to the
        /// database; one whose name is taken replaces the one there only when overwriteExisting is
        /// set.
        /// </summary>
        public static void Import(string databaseCode, string filename, bool overwriteExisting, List<DatabaseUserDataItem> items = null)
        {
            var file = UserDataSet.Read(filename, databaseCode);
            var set = UserDataSet.Load(databaseCode);
            UserDataSet.Merge(set.Queries, UserDataSet.Select(file.Queries, UserDataType.Queries, items), overwriteExisting);
            UserDataSet.Merge(set.Segments, UserDataSet.Select(file.Segments, UserDataType.Segments, items), overwriteExisting);
            set.Save(databaseCode);
        }

        /// <summary>
        /// Deletes the queries and segments the items name, or all of them when there are no items.
        /// </summary>
        public static void Delete(string databaseCode, List<DatabaseUserDataItem> items)
        {
            var set = UserDataSet.Load(databaseCode);
            var queries = UserDataSet.Select(set.Queries, UserDataType.Queries, items);
            var segments = UserDataSet.Select(set.Segments, UserDataType.Segments, items);
            set.Queries.RemoveAll(queries.Contains);
            set.Segments.RemoveAll(segments.Contains);
            set.Save(databaseCode);
        }
    }
}
