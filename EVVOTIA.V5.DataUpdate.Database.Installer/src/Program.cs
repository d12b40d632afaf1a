/*
 * Installs a database from a source directory, then records it in the shared list of database
 * settings. It needs exactly four arguments, runs the install, and finds the matching list entry
 * by code or creates one. It then copies the install result's date, subject group and server onto
 * that entry and saves the whole list. It returns 0 on success, 1 for a wrong argument count and 2
 * for a missing directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using EVVOTIA.V5.DataUpdate.Database.Utilities;
using EVVOTIA.V5.Shared.Configuration.System.Country;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;

namespace EVVOTIA.V5.DataUpdate.Database.Installer
{
    class Program
    {
        static int Main(string[] args)
        {
            // Declared outside the try so the catch message can name the database; it is still
            // empty if the failure comes before the arguments are read.
            string databaseName = string.Empty;

            try
            {
                if (args.Length != 4)
                {
                    Console.WriteLine("Invalid parameters. Check database name, source directory, disconnect user flag and database description parameters have been specified");
                    return 1;
                }
                else
                {
                    databaseName = args[0];
                    string sourceDirectory = args[1];
                    // Convert.ToBoolean accepts only "true" or "false" in any case; other text
                    // throws FormatException, which the catch reports.
                    bool disconnectUsers = Convert.ToBoolean(args[2]);
                    string databaseDescription = args[3];

                    if (!Directory.Exists(sourceDirectory))
                    {
                        Console.WriteLine("Directory {0} does not exist", sourceDirectory);
                        return 2;
                    }

                    DatabaseConfig databaseConfig = DatabaseInstallManager.Install(databaseName, sourceDirectory, disconnectUsers);

                    CountryManager countryManager = new CountryManager();
                    List<DatabaseConfig> databases = DatabaseSettings.Get(countryManager);

                    // The match ignores case, so an argument of "abc" updates an existing "ABC"
                    // entry instead of adding a second one.
                    DatabaseConfig currentDBConfig = databases.FirstOrDefault(db => db.Code.Equals(databaseName, StringComparison.OrdinalIgnoreCase));
                    if (currentDBConfig == null)
                    {
                        currentDBConfig = DatabaseConfig.Parse<DatabaseConfig>(databaseName, countryManager);
                        databases.Add(currentDBConfig);
                    }

                    // An empty description argument falls back to the database name.
                    currentDBConfig.Description = string.IsNullOrEmpty(databaseDescription) ? databaseName : databaseDescription;
                    currentDBConfig.Date = databaseConfig.Date;
                    currentDBConfig.SubjectGroupId = databaseConfig.SubjectGroupId;
                    currentDBConfig.Server = databaseConfig.Server;

                    DatabaseSettings.Set(databases);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to install database {0}. {1}", databaseName, ex.ToString());
                // The exception's HResult becomes the process exit code.
                return ex.HResult;
            }

            return 0;
        }
    }
}
