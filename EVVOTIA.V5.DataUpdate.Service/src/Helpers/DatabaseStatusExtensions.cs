/*
 * Helpers for DatabaseStatus values: set a state with its update, merge two statuses, detect a
 * change, copy one, and classify install mismatch errors. Combine merges field by field, taking
 * the first status's value when it is set and the second otherwise, except State, where the larger
 * enum value wins, and the installed and updates-available flags, which are ORed.
 */
using EVVOTIA.V5.DataUpdate.Shared;
using System;

namespace EVVOTIA.V5.DataUpdate.Service.Helpers
{
    public static class DatabaseStatusExtensions
    {
        /// <summary>
        /// The update defaults to null, so setting a state without passing one clears any previous
        /// Update.
        /// </summary>
        public static void UpdateState(this DatabaseStatus status, DatabaseUpdateState state, DatabaseUpdate update = null)
        {
            status.State = state;
            status.Update = update;
        }

        public static DatabaseStatus Combine(this DatabaseStatus firstDatabaseStatus, DatabaseStatus secondDatabaseStatus)
        {
            Throw.IfNull(firstDatabaseStatus, "firstDatabaseStatus");
            Throw.IfNull(secondDatabaseStatus, "secondDatabaseStatus");

            var newStatus = new DatabaseStatus();

            newStatus.Database = Combine(firstDatabaseStatus.Database, secondDatabaseStatus.Database);
            // Relies on the numeric order of DatabaseUpdateState: the higher value of the two
            // wins.
            newStatus.State = firstDatabaseStatus.State > secondDatabaseStatus.State ? firstDatabaseStatus.State : secondDatabaseStatus.State;
            // The first Error is used only when the first status reports HasError; otherwise the
            // second's Error is taken as is.
            newStatus.Error = firstDatabaseStatus.HasError ? firstDatabaseStatus.Error : secondDatabaseStatus.Error;
            newStatus.Update = firstDatabaseStatus.Update != null ? firstDatabaseStatus.Update : secondDatabaseStatus.Update;
            // A positive count on the first status wins: 2 and 5 give 2, while 0 and 3 give 3.
            newStatus.UpdatesToInstall = firstDatabaseStatus.UpdatesToInstall > 0 ? firstDatabaseStatus.UpdatesToInstall : secondDatabaseStatus.UpdatesToInstall;
            newStatus.DatabaseUserDataFile = String.IsNullOrEmpty(firstDatabaseStatus.DatabaseUserDataFile) ? secondDatabaseStatus.DatabaseUserDataFile : firstDatabaseStatus.DatabaseUserDataFile;

            return newStatus;
        }

        /// <summary>
        /// Throws when either Database is null, so combining two statuses requires both to carry a
        /// Database.
        /// </summary>
        private static Shared.Database Combine(this Shared.Database firstDatabase, Shared.Database secondDatabase)
        {
            Throw.IfNull(firstDatabase, "firstDatabase");
            Throw.IfNull(secondDatabase, "secondDatabase");

            var newDatabase = new Shared.Database
            {
                IsInstalled = firstDatabase.IsInstalled || secondDatabase.IsInstalled,
                DatabaseInfo = firstDatabase.DatabaseInfo != null ? firstDatabase.DatabaseInfo : secondDatabase.DatabaseInfo,
                DatabaseDate = firstDatabase.DatabaseDate.HasValue ? firstDatabase.DatabaseDate : secondDatabase.DatabaseDate,
                DatabaseCutOffDate = firstDatabase.DatabaseCutOffDate.HasValue ? firstDatabase.DatabaseCutOffDate : secondDatabase.DatabaseCutOffDate,
                LastInstalledUpdateDate = firstDatabase.LastInstalledUpdateDate.HasValue ? firstDatabase.LastInstalledUpdateDate : secondDatabase.LastInstalledUpdateDate,
                UpdatesAvailable = firstDatabase.UpdatesAvailable || secondDatabase.UpdatesAvailable
            };
            return newDatabase;
        }

        /// <summary>
        /// Only State and Error are compared; changes to Update, Database, counts or the user data
        /// file do not count as a change.
        /// </summary>
        public static bool HasChanged(this DatabaseStatus firstDatabaseStatus, DatabaseStatus secondDatabaseStatus)
        {
            return (firstDatabaseStatus.State != secondDatabaseStatus.State
                || firstDatabaseStatus.Error != secondDatabaseStatus.Error);
        }

        /// <summary>
        /// A shallow copy: the new status shares the same Database and Update objects as the
        /// source.
        /// </summary>
        public static DatabaseStatus Clone(this DatabaseStatus databaseStatus)
        {
            var newStatus = new DatabaseStatus();

            newStatus.Database = databaseStatus.Database;
            newStatus.State = databaseStatus.State;
            newStatus.Error = databaseStatus.Error;
            newStatus.Update = databaseStatus.Update;
            newStatus.UpdatesToInstall = databaseStatus.UpdatesToInstall;
            newStatus.DatabaseUserDataFile = databaseStatus.DatabaseUserDataFile;

            return newStatus;
        }

        /// <summary>
        /// True only for the five database mismatch codes listed.
        /// </summary>
        public static bool HasDatabaseInstallError(this ErrorCode error)
        {
            return error == ErrorCode.DatabaseCountryMismatch
                || error == ErrorCode.DatabaseMakeMismatch
                || error == ErrorCode.DatabaseConfigurationMismatch
                || error == ErrorCode.DatabaseCategoryMismatch
                || error == ErrorCode.DatabaseVersionMismatch;
        }
    }
}
