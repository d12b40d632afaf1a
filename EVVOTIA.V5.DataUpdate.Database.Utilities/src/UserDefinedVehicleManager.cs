using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVVOTIA.V5.DataUpdate.Shared;

namespace EVVOTIA.V5.DataUpdate.Database.Utilities
{
    /// <summary>
    /// The user-defined vehicles of a database: listing, export to a .TFF file, import from one
    /// and delete. Vehicles are built on one database's vehicles, so a file imports only into the
    /// database it was exported from.
    /// </summary>
    public static class UserDefinedVehicleManager
    {
        public static IEnumerable<DatabaseUserDataItem> GetVehiclesFromDatabase(string databaseCode)
        {
            return UserDataSet.Load(databaseCode).Vehicles.Select(v => v.ToItem(UserDataType.Vehicles)).ToList();
        }

        public static IEnumerable<string> GetUDVItemNames(string databaseCode)
        {
            return UserDataSet.Load(databaseCode).Vehicles.Select(v => v.Name).Distinct().ToList();
        }

        /// <summary>
        /// The names of the vehicles, less those deleted by the user and not yet committed.
        /// </summary>
        public static IEnumerable<string> GetUDVImportItemNames(string databaseCode)
        {
            return UserDataSet.Load(databaseCode).Vehicles.Where(v => !v.MarkedForDeletion).Select(v => v.Name).Distinct().ToList();
        }

        public static IEnumerable<DatabaseUserDataItem> GetVehiclesFromFile(string filename, string databaseCode)
        {
            return (UserDataSet.Read(filename, databaseCode).Vehicles ?? new List<UserDataRecord>()).Select(v => v.ToItem(UserDataType.Vehicles)).ToList();
        }

        /// <summary>
        /// Writes the vehicles (all of them when no items are given) to the file.
        /// </summary>
        public static void Export(string databaseCode, string filename, List<DatabaseUserDataItem> items = null)
        {
            new UserDataSet
            {
                Database = Path.GetFileName(DatabaseFolder.Installed(databaseCode)),
                Vehicles = UserDataSet.Select(UserDataSet.Load(databaseCode).Vehicles, UserDataType.Vehicles, items)
            }.Write(filename);
        }

        /// <summary>
        /// Adds the file's vehicles (all of them when no items are given) to the database; a
        /// vehicle of the same name is replaced.
        /// </summary>
        public static void Import(string databaseCode, string filename, List<DatabaseUserDataItem> items = null)
        {
            var file = UserDataSet.Read(filename, databaseCode);
            var set = UserDataSet.Load(databaseCode);
            UserDataSet.Merge(set.Vehicles, UserDataSet.Select(file.Vehicles, UserDataType.Vehicles, items), true);
            set.Save(databaseCode);
        }

        /// <summary>
        /// Deletes the vehicles the items name, or all of them when there are no items.
        /// </summary>
        public static void Delete(string databaseCode, List<DatabaseUserDataItem> items)
        {
            var set = UserDataSet.Load(databaseCode);
            var deleted = UserDataSet.Select(set.Vehicles, UserDataType.Vehicles, items);
            set.Vehicles.RemoveAll(deleted.Contains);
            set.Save(databaseCode);
        }
    }
}
