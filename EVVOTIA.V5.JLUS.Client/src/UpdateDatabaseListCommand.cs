/*
 * Refreshes the locally stored database list from a WCF configuration service and then updates the
 * blacklist file to match. Run skips the work when no settings file exists or when the blacklist
 * file was accessed less than 60 seconds ago. Otherwise it fetches the list, carries over the
 * user's subject group and, when licence details exist, drops unlicensed databases. It then saves
 * the list and calls SynthesizeBlacklist. Run returns 0 in every case and only logs errors.
 */
using EVVOTIA.V5.Shared.Configuration.System.Country;
using EVVOTIA.V5.Shared.Licencing;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace EVVOTIA.V5.JLUS.Client
{
    public class UpdateDatabaseListCommand
    {
        #region "Implementation"

        public static int Execute()
        {
            UpdateDatabaseListCommand updtDBListCmd = new UpdateDatabaseListCommand();
            return updtDBListCmd.Run();
        }

        /// <summary>
        /// Returns the written blacklist only when a latest database date exists; the empty-list
        /// branch and an all-null-dates list return null.
        /// </summary>
        private BlackList SynthesizeBlacklist(List<DatabaseConfig> databases)
        {
            // We don't know any databases so clear the black list of DB data and mark 
            // it as used right now (to prevent repeated triggering of the JLUS Server)
            if (databases == null || databases.Count == 0)
            {
                // An existing file only gets its access time updated, which restarts the 60-second
                // window in Run; a missing file is created with year 2000, month 1 and back value
                // 2.
                if (BlackList.Touch() == null)
                {
                    // Create a minimal blacklist
                    BlackList jlusBlackList = new BlackList
                    {
                        Year = 2000,
                        Month = 1,
                        BackValue = 2
                    };

                    jlusBlackList.Write();
                }
            }
            else
            {
                // Max over nullable dates skips nulls and is null only when every date is null.
                DateTime? mostRecent = (from db in databases select db.Date).Max();

                if (mostRecent.HasValue && mostRecent.HasValue)
                {
                    // Load the current blacklist relevant to all databases
                    BlackList jlusBlackList = BlackList.Read();

                    // Update to match desired blacklist characteristics
                    jlusBlackList.Year = (uint)mostRecent.Value.Year;
                    jlusBlackList.Month = (uint)mostRecent.Value.Month;
                    // Only the year and month of the latest date are kept; BackValue is always set
                    // to 2.
                    jlusBlackList.BackValue = 2;

                    jlusBlackList.Write();

                    return jlusBlackList;
                }
            }

            return null;
        }

        private int Run()
        {
            if (!DatabaseSettings.SettingsFileExists)
            {
                Program.Log.Warn("Unable to update the database list as the settings file does not exist");
                return 0;
            }

            double secs = BlackList.GetAgeSinceLastAccess().TotalSeconds;

            // A missing file reports TimeSpan.MaxValue, so it always takes the refresh branch.
            if (secs < 60)
            {
                Program.Log.InfoFormat("{0} secs since last Database list update. Nothing to do except Touch the Blacklist file: {1}",
                    secs, BlackList.Touch() ?? "{not found!}");
            }
            else
            {
                Program.Log.Info("Requesting a list of installed database from DU server");

                ChannelFactory<IDatabaseConfigurationService> factory = null;
                IClientChannel channel = null;

                try
                {
                    // Endpoint settings come from the client configuration entry with this name.
                    factory = new ChannelFactory<IDatabaseConfigurationService>("DatabaseConfigurationServer");
                    channel = (IClientChannel)factory.CreateChannel();

                    List<DatabaseConfig> databases = ((IDatabaseConfigurationService)channel).GetDatabases(0);

                    List<DatabaseConfig> userDbs = DatabaseSettings.Get(new CountryManager());

                    databases.ForEach(db =>
                    {
                        // Entries are matched by Code; databases with no local entry keep the
                        // server's SubjectGroupId.
                        DatabaseConfig userDb = userDbs.FirstOrDefault(u => db.Code == u.Code);

                        if (userDb != null)
                        {
                            // Restore the user's language selection
                            db.SubjectGroupId = userDb.SubjectGroupId;
                        }
                    });

                    LicenceManager lm = new LicenceManager();
                    Dictionary<string,  Shared.Model.DBLicenceSettings> ldbsDict =  lm.GetDatabaseLicencedDetails();

                    // Without any licence details, no database is removed.
                    if (ldbsDict != null && ldbsDict.Count > 0)
                    {
                        List<Shared.Model.DBLicenceSettings> ldbsList = ldbsDict.Values.ToList();
                        // The loop iterates over a copy because RemoveAll changes databases; all
                        // entries sharing an unlicensed code go at once.
                        foreach (DatabaseConfig dc in databases.ToList())
                        {
                            List<Shared.Model.DBLicenceSettings> ldbs = ldbsList.Where(d => d.DBCode == dc.Code).ToList();
                            if (ldbs == null || ldbs.Count == 0)
                            {
                                Program.Log.InfoFormat("Removing Database Code {0}", dc.Code);
                                databases.RemoveAll(d => d.Code == dc.Code);
                            }
                        }
                    }

                    Program.Log.Info("Updating the the list of available EVVOTIA databases");

                    databases.ForEach(db =>
                    {
                        Program.Log.InfoFormat("Database:{0}\\{1} \"{2}\", Subject Group:{3}, Date:{4}",
                            db.Server, db.Code, db.Description, db.SubjectGroupId, db.Date.HasValue ? db.Date.Value.ToShortDateString() : "None");
                    });

                    // The list is saved before the blacklist is synthesized, so a blacklist
                    // failure still leaves the new list stored.
                    DatabaseSettings.Set(databases);

                    Program.Log.InfoFormat("The local blacklist file \"{0}\" has been updated", SynthesizeBlacklist(databases)?.FileSpec ?? "{not available}");
                }
                catch (Exception ex)
                {
                    // Errors are only logged, so Run still returns 0.
                    Program.Log.Error(ex);
                }
                finally
                {
                    // Abort releases both objects at once, whether or not the call succeeded.
                    factory?.Abort();
                    channel?.Abort();
                }
            }

            return 0;
        }

        #endregion
    }
}
