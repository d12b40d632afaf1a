/*
 * Reads the configured database list from user settings and turns it into Database objects sorted
 * by code, and asks the core for a database's last update time. The logger, settings provider and
 * country manager are static and shared by every instance. GetDatabases returns null, not an empty
 * list, when anything fails.
 */
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EVVOTIA.V5.Core.Api
{
    public class DatabaseManager : Interface.IDatabaseManager
    {
        public static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly IJATOSettingsProvider _settings = new EVVOTIASettingsProvider();
        public static readonly ICountryManager _countryManager = new EVVOTIA.V5.Shared.Configuration.System.Country.CountryManager(); 

        protected internal DateTime? GetDatabaseUpdateDate(String dbName)
        {
            string upDate = Evvotia_V5_Core_Api_CoreWrapper.DatabaseCoreWrapper.DbGetLastUpdateTime(dbName);
            DateTime result;
            // The core string must match the pattern exactly, with dots between hour, minute and
            // second; any other text yields null instead of an exception.
            if (DateTime.TryParseExact(upDate,
                                        "yyyy-MM-dd-HH.mm.ss",
                                        null,
                                        System.Globalization.DateTimeStyles.None,
                                        out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets the list of databases
        /// </summary>
        /// <returns>A list of database</returns>
        public IEnumerable<Interface.IDatabase> GetDatabases()
        {
            List<Database> dbs = new List<Database>();
            try
            {
                string dbList = "DatabaseList";

                //Accumulate value of all DatabaseList lines
                string tmpStr = _settings.Query<string>(SourceSettings.User, "User", dbList, string.Empty),
                       buildStr = tmpStr;

                // Values are read from DatabaseList, then DatabaseList1, DatabaseList2 and so on,
                // stopping at the first empty one and joining all of them with commas; if
                // DatabaseList itself is empty nothing further is read.
                for (int i = 1; !string.IsNullOrEmpty(tmpStr); i++)
                {
                    tmpStr = _settings.Query<string>(SourceSettings.User, "User", dbList + i.ToString(), string.Empty);
                    if (!string.IsNullOrEmpty(tmpStr))
                    {
                        buildStr += "," + tmpStr;
                    }
                }

                String[] dbParams = buildStr.Split(',');
                // Entries come in groups of four fields: name, default subject group id,
                // description and a fourth that is skipped. For example
                // "A,3,First,x,B,zz,Second,y" gives A with group 3 and B with group 0; a trailing
                // group shorter than four fields is dropped.
                for (int index = 0; dbParams.Length - index >= 4; )
                {
                    //Check for duplicates
                    if (dbs.Any(d => d.Name == dbParams[index]))
                    {
                        // A repeated name keeps the first entry and skips the whole group.
                        index += 4;//'4' number of parameters in db list
                        continue;
                    }

                    int defaultSubjectGroupId = 0;
                    int.TryParse(dbParams[index + 1], out defaultSubjectGroupId);

                    // Name, code, type and country come from parsing the first field with the
                    // country manager; the description is taken verbatim.
                    var dbinfo = DatabaseInfo.Parse(dbParams[index], _countryManager);
                    Database database = new Database()
                    {
                        Name = dbinfo.Name,
                        Code = dbinfo.Code,
                        Type = dbinfo.Type,
                        Country = dbinfo.Country,
                        Description = dbParams[index + 2],
                        DefaultSubjectGroupId = defaultSubjectGroupId
                    };

                    dbs.Add(database);

                    //Start index at the beginning of the next database
                    index += 4;//'4' number of parameters in db list
                }

                //Sort by country Code
                dbs = dbs.OrderBy(d => d.Code).ToList();
            }
            catch (Exception e)
            {
                Log.Error("Could not get databases.", e);
                return null;
            }

            return dbs;
        }
    }
}
