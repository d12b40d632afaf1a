/*
 * Parses one of three verbs (export, import, install) with the CommandLine library, binds its
 * options to a class, and passes them to a matching static handler. Main captures the verb name
 * and options object from the parse callback, then picks a handler by comparing the lowercased
 * name. Each handler wraps its work in try/catch, prints the exception on failure and returns its
 * HResult as the process exit code, or 0 on success. Install also records the installed database's
 * details in the stored database settings, adding an entry when none has a matching code.
 */
using CommandLine;
using CommandLine.Text;
using System;
using System.Linq;
using EVVOTIA.V5.DataUpdate.Database.Utilities;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.Configuration.System.Country;
using EVVOTIA.V5.Shared.Model;

namespace EVVOTIA.V5.DataUpdate.Utility
{
    class Program
    {
        /// <summary>
        /// Chooses which manager the export and import verbs call; the --type option text is bound
        /// to one of these values.
        /// </summary>
        public enum UserDataType { Vehicle, SegmentQuery };

        /// <summary>
        /// serialize user data to JSON
        /// </summary>
        [Verb("export", HelpText = "Export user data.")]
        public sealed class ExportOptions
        {
            [Option('t', "type", Required = true, HelpText = "User Data Type. Set Vehicle for UDV, SegmentQuery for Query and Segments.")]
            public UserDataType Type { get; set; }

            [Option('d', "database", Required = true, HelpText = "Database code.")]
            public string Database { get; set; }

            [Option('f', "file", Required = true, HelpText = "File path.")]
            public string File { get; set; }
        }

        /// <summary>
        /// deserialize user data from JSON
        /// </summary>
        [Verb("import", HelpText = "Import user data.")]
        public sealed class ImportOptions
        {
            [Option('t', "type", Required = true, HelpText = "UserDataType. Set Vehicle for UDV, SegmentQuery for Query and Segment.")]
            public UserDataType Type { get; set; }

            [Option('d', "database", Required = true, HelpText = "Database code.")]
            public string Database { get; set; }

            [Option('f', "file", Required = true, HelpText = "File path.")]
            public string File { get; set; }

            /// <summary>
            /// Only the SegmentQuery import passes this value on; the Vehicle import does not
            /// receive it.
            /// </summary>
            [Option('o', "overwrite", Default = true, HelpText = "Overwrite existing items.")]
            public bool Overwrite { get; set; }
        }

        /// <summary>
        /// Install database.
        /// </summary>
        [Verb("install", HelpText = "Install manually database.")]
        private sealed class InstallOptions
        {
            [Option('d', "database", Required = true, HelpText = "Database code.")]
            public string Database { get; set; }

            [Option('f', "folder", Required = true, HelpText = "Source directory.")]
            public string Folder { get; set; }

            /// <summary>
            /// Passed as the third argument to DatabaseInstallManager.Install.
            /// </summary>
            [Option('s', "shutdown", Default = false, HelpText = "Disconnect users.")]
            public bool Shutdown { get; set; }
            
            /// <summary>
            /// When this is empty or absent, Install stores the database code as the description.
            /// </summary>
            [Option('e', "explanation", HelpText = "Database description.")]
            public string Description { get; set; }
        }


        static void Main(string[] args)
        {
            // Stays empty if parsing fails, but Main exits before reading it in that case.
            string invokedVerb = "";
            object invokedVerbInstance = null;

            // Parsing prints help and reports invalid on unknown verbs or bad options; the
            // callback captures which verb ran and its bound options object.
            var isValid = Parser.Default.ParseArguments<ExportOptions, ImportOptions, InstallOptions>(args).WithParsed(subOptions =>
            {
                // Takes the Name from the Verb attribute on the bound options class, for example
                // "import" for ImportOptions, so the dispatch below goes by the attribute text
                // rather than by the type.
                invokedVerb = ((VerbAttribute)Attribute.GetCustomAttribute(subOptions.GetType(), typeof(VerbAttribute))).Name;
                invokedVerbInstance = subOptions;
            }).Tag == ParserResultType.Parsed;

            if (!isValid)
            {
                // A failed parse, which covers help output and bad arguments, ends the process
                // with exit code 1.
                Environment.Exit(1);
            }

            // Stays 0 if the verb name matches none of the three branches below.
            int exitCode = 0;

            if (invokedVerb.ToLower() == "export")
            {
                exitCode = Export(invokedVerbInstance as ExportOptions);
            }
            else if (invokedVerb.ToLower() == "import")
            {
                exitCode = Import(invokedVerbInstance as ImportOptions);
            }
            else if (invokedVerb.ToLower() == "install")
            {
                exitCode = Install(invokedVerbInstance as InstallOptions);
            }

            Environment.Exit(exitCode);
        }

        private static int Export(ExportOptions options)
        {
            try
            {
                // A Type value outside the two cases matches no branch, and the method still
                // returns 0.
                switch (options.Type)
                {
                    case UserDataType.Vehicle:
                        UserDefinedVehicleManager.Export(
                            options.Database,
                            options.File);
                        break;

                    case UserDataType.SegmentQuery:
                        UserQuerySegmentManager.Export(
                            options.Database,
                            options.File);
                        break;
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to export user data from database {0}. {1}", options.Database, ex.ToString());
                // Main passes this value to Environment.Exit, so the exception's HResult becomes
                // the process exit code.
                return ex.HResult;
            }
        }

        private static int Import(ImportOptions options)
        {
            try
            {
                switch (options.Type)
                {
                    case UserDataType.Vehicle:
                        UserDefinedVehicleManager.Import(
                            options.Database,
                            options.File);
                        break;

                    case UserDataType.SegmentQuery:
                        // Only this branch passes the Overwrite flag to its manager.
                        UserQuerySegmentManager.Import(
                           options.Database,
                           options.File,
                           options.Overwrite);
                        break;
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to import user data into database {0}. {1}", options.Database, ex.ToString());
                return ex.HResult;
            }
        }

        private static int Install(InstallOptions options)
        {
            try
            {
                // The returned object supplies the Date, SubjectGroupId and Server values copied
                // into the settings entry below; if Install throws, the settings are left
                // unchanged.
                var vi = DatabaseInstallManager.Install(
                    options.Database,
                    options.Folder,
                    options.Shutdown);

                var cmgr = new CountryManager();
                var dbs = DatabaseSettings.Get(cmgr);
                // Matches codes ignoring case, so "abc" finds an entry coded "ABC".
                var dbcfg = dbs.FirstOrDefault(db => db.Code.Equals(options.Database, StringComparison.OrdinalIgnoreCase));
                if (dbcfg == null)
                {
                    // With no matching entry, a new config is parsed from the code and appended,
                    // so that the Set call below saves it.
                    dbcfg = DatabaseInfo.Parse<DatabaseConfig>(options.Database, cmgr);
                    dbs.Add(dbcfg);
                }
                dbcfg.Description = string.IsNullOrEmpty(options.Description) ? options.Database : options.Description;
                dbcfg.Date = vi.Date;
                dbcfg.SubjectGroupId = vi.SubjectGroupId;
                dbcfg.Server = vi.Server;
                // Writes back the whole list, including every other entry as it was read.
                DatabaseSettings.Set(dbs);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to install database {0}. {1}", options.Database, ex.ToString());
                return ex.HResult;
            }
        }
    }
}
