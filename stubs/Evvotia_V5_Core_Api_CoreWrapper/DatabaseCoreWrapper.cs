// Stand-in for DatabaseCoreWrapper and SubjectGroupCoreWrapper of the native vehicle-data core's
// wrapper (Evvotia_V5_Core_Api_CoreWrapper), which is not shipped: the databases of the data set
// and the subjects of their subject groups.
using System.Collections.Generic;
using System.Linq;

namespace Evvotia_V5_Core_Api_CoreWrapper
{
    public static class DatabaseCoreWrapper
    {
        /// <summary>The database's subject groups: id to description.</summary>
        public static Dictionary<int, string> GetSubjectGroups(string databaseName)
        {
            return CoreData.Database(databaseName).SubjectGroups.ToDictionary(id => id, id => CoreData.Schemas[id].Description);
        }

        /// <summary>
        /// The description of a subject group the data set holds, and the database's update time;
        /// an empty description when the group is unknown.
        /// </summary>
        public static void DbGetDefaultDatabaseInfo(string databaseName, int subjectGroupId, ref string description, ref string date)
        {
            DatabaseDef database = CoreData.Database(databaseName);
            SchemaDef schema;
            description = CoreData.Schemas.TryGetValue(subjectGroupId, out schema) ? schema.Description : string.Empty;
            date = database.Updated;
        }

        /// <summary>When the database's data was last updated, as yyyy-MM-dd-HH.mm.ss.</summary>
        public static string DbGetLastUpdateTime(string databaseName)
        {
            return CoreData.Database(databaseName).Updated;
        }

        public static bool HasIncentives(string databaseName)
        {
            return CoreData.Database(databaseName).Incentives;
        }

        public static void SetDefaultSubjectGroupId(string databaseName, int subjectGroupId)
        {
            DatabaseDef database = CoreData.Database(databaseName);
            if (!database.SubjectGroups.Contains(subjectGroupId))
            {
                throw new CoreException("Database " + databaseName + " has no subject group " + subjectGroupId);
            }
            database.DefaultSubjectGroup = subjectGroupId;
        }
    }

    public static class SubjectGroupCoreWrapper
    {
        /// <summary>The subjects of the subject group, in schema order.</summary>
        public static IDictionary<int, CoreWrapperItem> GetSubjects(string databaseName, int subjectGroupCoreId)
        {
            CoreData.Database(databaseName);
            SchemaDef schema;
            if (!CoreData.Schemas.TryGetValue(subjectGroupCoreId, out schema))
            {
                throw new CoreException("Unknown subject group " + subjectGroupCoreId);
            }
            return schema.Elements.Where(e => e.IsSubject).ToDictionary(e => e.Id, e => e.ToItem());
        }

        /// <summary>Whether the selected task's subject group is one of incentives.</summary>
        public static bool IsIncentivesSubjectGroup()
        {
            TaskState task = CoreEngine.CurrentTask;
            return task != null && CoreData.Schemas[task.SubjectGroup].Incentives;
        }
    }
}
