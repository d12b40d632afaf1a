/*
 * Keeps a most-recently-used list of databases in a user configuration section. Each entry's key
 * is "code:subjectGroup" and its value is the last access time written in the invariant culture.
 * Get parses entries back into items, and Add writes or updates an entry, trimming the entries
 * with the oldest access times when a new key takes the count past MaximumItems. Changes stay in
 * memory until Save, which on a configuration error reloads the section and replays the in-memory
 * entries into it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using EVVOTIA.V5.Shared.Configuration.System.Country;
using EVVOTIA.V5.Shared.Model;

namespace EVVOTIA.V5.Shared.Configuration.User.DatabaseList
{
    public class UserDatabaseList
    {
        private UserDatabaseListConfigurationSection _configSection;

        /// <summary>
        /// Used by Get to parse each stored database code; replace it before calling Get to change
        /// how codes are resolved.
        /// </summary>
        private ICountryManager _countryManager = new CountryManager();
        public ICountryManager CountryManager
        {
            get
            {
                return _countryManager;
            }
            set
            {
                _countryManager = value;
            }
        }

        /// <summary>
        /// Zero or less turns trimming off; with 10, adding an 11th new key removes the entry with
        /// the earliest LastAccessed.
        /// </summary>
        private int _maximumItems = 10;
        public int MaximumItems
        {
            get
            {
                return _maximumItems;
            }

            set
            {
                _maximumItems = value;
            }
        }

        public UserDatabaseList()
            : this("userDatabaseList")
        {

        }
        public UserDatabaseList(string configSection)
        {
            var config = ConfigurationSystem.GetUserConfiguration();
            _configSection = ConfigurationSystem.GetSection<UserDatabaseListConfigurationSection>(config, configSection);
        }

        /// <summary>
        /// Lazy: entries are parsed only as the caller enumerates, so a malformed subject group or
        /// date throws at that point. A key without a colon is skipped, and only the first two
        /// parts are used; "ABC:3" gives code ABC and group 3.
        /// </summary>
        public IEnumerable<UserDatabaseItem> Get()
        {
            foreach (KeyValueConfigurationElement kvce in _configSection.Databases)
            {
                string[] keys = kvce.Key.Split(new char[] { ':' });
                if (keys.Length > 1)
                {
                    yield return new UserDatabaseItem
                                            {
                                                DatabaseInfo = DatabaseInfo.Parse(keys[0], CountryManager),
                                                SubjectGroup = int.Parse(keys[1]),
                                                LastAccessed = DateTime.Parse(kvce.Value, CultureInfo.InvariantCulture)
                                            };
                }
            }
        }

        /// <summary>
        /// A null item is ignored; DatabaseInfo must be set, as its Code forms the key.
        /// </summary>
        public void Add(UserDatabaseItem databaseItem)
        {
            if (databaseItem == null)
            {
                return;
            }

            string key = GetKey(databaseItem.DatabaseInfo.Code, databaseItem.SubjectGroup);
            Add(key, databaseItem.LastAccessed.ToString(CultureInfo.InvariantCulture));
        }

        private void Add(string key, string value)
        {
            // An existing key only gets a new timestamp, so the count is unchanged and no trimming
            // is needed.
            if (_configSection.Databases[key] != null)
            {
                _configSection.Databases[key].Value = value;
            }
            else
            {
                _configSection.Databases.Add(key, value);

                //Adjust for maximum items after adding
                if (MaximumItems > 0)
                {
                    // ToList reads every entry, the new one included, before any Remove changes
                    // the collection being read. If the new entry has the oldest timestamp, it is
                    // the one removed.
                    List<UserDatabaseItem> databases = Get().ToList();
                    if (databases.Count > MaximumItems)
                    {
                        //Remove the oldest db
                        databases.OrderByDescending(db => db.LastAccessed).Skip(MaximumItems).ToList().ForEach(Remove);
                    }
                }
            }
        }


        public void Remove(UserDatabaseItem databaseItem)
        {
            if (databaseItem == null)
            {
                return;
            }
            _configSection.Databases.Remove(GetKey(databaseItem.DatabaseInfo.Code, databaseItem.SubjectGroup));
        }

        public void Remove(string databaseCode, int subjectGroup)
        {
            _configSection.Databases.Remove(GetKey(databaseCode, subjectGroup));
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Access exceptions are retried")]
        public void Save()
        {
            try
            {
                // Writes the configuration holding the section, then makes ConfigurationManager
                // drop its cached copy so the next read sees the file.
                _configSection.CurrentConfigurationOf().Save();
                ConfigurationManager.RefreshSection(_configSection.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException)
            {
                // On a configuration error: reload, take a fresh section, copy each in-memory
                // entry into it through Add (so trimming applies again) and save once more. A
                // second failure propagates to the caller.
                ConfigurationSystem.Refresh(true);
                var config = ConfigurationSystem.GetUserConfiguration();
                var databaseConfigSection = _configSection;
                _configSection = ConfigurationSystem.GetSection<UserDatabaseListConfigurationSection>(config, _configSection.SectionInformation.Name);
                foreach (KeyValueConfigurationElement kvce in databaseConfigSection.Databases)
                {
                    Add(kvce.Key, kvce.Value);
                }
                config.Save();
            }
        }

        private static string GetKey(string databaseName, int subjectGroup)
        {
            // For example, "ABC" and 3 give "ABC:3", the format Get splits on the colon.
            return string.Format("{0}:{1}", databaseName, subjectGroup.ToString());
        }
    }
}
