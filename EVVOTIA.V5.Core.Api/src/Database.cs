/*
 * Describes one database and lazily fetches more about it from the core wrapper. The explicit
 * IDatabase members forward to the DatabaseInfo base values. GetLastUpdateDate caches the date it
 * gets from DatabaseManager. GetSubjectGroups caches the core's group map after adding the
 * requested group and the default group, whenever the core can describe them. Core failures
 * surface as plain Exception.
 */
using System;
using System.Collections.Generic;

namespace EVVOTIA.V5.Core.Api
{
    using EVVOTIA.V5.Shared.Model;

    public class Database : DatabaseInfo, Interface.IDatabase
    {
        /// <summary>
        /// Cached last database update date
        /// </summary>
        private DateTime? updateDate = null;

        string Interface.IDatabase.Name { get { return base.Name; } }

        string Interface.IDatabase.Code { get { return base.Code; } }

        string Interface.IDatabase.Description { get { return base.Description; } }

        DatabaseType Interface.IDatabase.Type { get { return base.Type; } }

        bool Interface.IDatabase.IsVolumes { get { return base.IsVolumes; } }

        Country Interface.IDatabase.Country { get { return base.Country; } }

        public int DefaultSubjectGroupId { get; set; }

        /// <summary>
        /// Gets the last database update date
        /// </summary>
        public DateTime? GetLastUpdateDate()
        {
            // When parsing fails the cache stays null, so each later call asks the core again.
            if (updateDate == null)
            {
                DatabaseManager manager = new DatabaseManager();
                updateDate = manager.GetDatabaseUpdateDate(Name);
            }
            return updateDate;
        }

        /// <summary>
        /// Filled on the first GetSubjectGroups call and kept afterwards; changing SubjectGroupId
        /// or DefaultSubjectGroupId later does not rebuild it.
        /// </summary>
        Dictionary<int, string> subjectGroups = null;
        public int SubjectGroupId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a dictionary of subject group id and description
        /// </summary>
        /// <returns>Dictionary of subject group id and description</returns>
        public IDictionary<int, string> GetSubjectGroups()
        {
            if (subjectGroups == null)
            {
                try
                {
                    subjectGroups = Evvotia_V5_Core_Api_CoreWrapper.DatabaseCoreWrapper.GetSubjectGroups(Name);

                    //if user wants to see vehicles but we didn't get any vehicle groups => use default group
                    if (SubjectGroupId > 0 && !subjectGroups.ContainsKey(SubjectGroupId))
                    {
                        string description = string.Empty;
                        string date = null;
                        // The core returns the group's description through the ref argument; the
                        // group is added only if that description is non-empty, and the returned
                        // date is ignored.
                        Evvotia_V5_Core_Api_CoreWrapper.DatabaseCoreWrapper.DbGetDefaultDatabaseInfo(Name, SubjectGroupId, ref description, ref date);
                        if (!string.IsNullOrEmpty(description))
                        {
                            subjectGroups.Add(SubjectGroupId, description);
                        }
                    }

                    //because we need to add default group in any case
                    if (!subjectGroups.ContainsKey(DefaultSubjectGroupId))
                    {
                        string description = string.Empty;
                        string date = null;
                        Evvotia_V5_Core_Api_CoreWrapper.DatabaseCoreWrapper.DbGetDefaultDatabaseInfo(Name, DefaultSubjectGroupId, ref description, ref date);
                        if (!string.IsNullOrEmpty(description))
                        {
                            subjectGroups.Add(DefaultSubjectGroupId, description);
                        }
                    }
                }
                catch (Evvotia_V5_Core_Api_CoreWrapper.CoreException ex)
                {
                    // Core errors are rewrapped with the database name, keeping the original as
                    // the inner exception.
                    throw new Exception(string.Format("Failed to get subject groups for database {0}", Name), ex);
                }
            }
            return subjectGroups;
        }

        public void SetDefaultSubjectGroupId(int id)
        {
            try
            {
                // Only the core setting changes here; the DefaultSubjectGroupId property and any
                // cached subject groups keep their values.
                Evvotia_V5_Core_Api_CoreWrapper.DatabaseCoreWrapper.SetDefaultSubjectGroupId(Name, id);
            }
            catch (Evvotia_V5_Core_Api_CoreWrapper.CoreException ex)
            {
                // The replacement exception carries just the core message.
                throw new Exception(ex.Message);
            }
        }


    }
}
