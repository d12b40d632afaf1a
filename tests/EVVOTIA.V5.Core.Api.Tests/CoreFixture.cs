/*
 * Sets up, once for every test class in the Core collection, the state the Core API reads: a
 * temporary folder with a main configuration pointing at a system configuration of three
 * countries, a database list written into the user settings, and one SessionManager. Tests open
 * sessions through Open, and Dispose restores the earlier database list and removes the folder.
 * Test parallelization is off for the whole assembly, so no two tests touch this process-wide
 * configuration and these user settings at once. The CoreQueries extensions build queries and read
 * vehicle values in short form.
 */
using System;
using System.IO;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.Shared.Settings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVVOTIA.V5.Core.Api.Tests
{
    /// <summary>
    /// What the program has before it uses the Core API: its configuration naming the system file
    /// with the countries (loaded into ConfigurationSystem), the user's database list in user.ini
    /// (build.sh gives the run a new HOME, where the profile is), and the core's session.
    /// </summary>
    public sealed class CoreFixture : IDisposable
    {
        /// <summary>
        /// A new GUID in "N" form (32 hex digits, no hyphens) gives each fixture its own folder, so
        /// separate runs never share files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "evvotia-coreapi-" + Guid.NewGuid().ToString("N"));
        private readonly IJATOSettingsProvider _settings = new EVVOTIASettingsProvider();
        /// <summary>
        /// Holds the user's DatabaseList as it was before the fixture, so Dispose can write it
        /// back.
        /// </summary>
        private readonly string _databaseList;

        public SessionManager Sessions { get; }

        public CoreFixture()
        {
            Directory.CreateDirectory(_folder);
            // The interpolated paths put both configuration files inside _folder; main.config must
            // exist before ConfigurationSystem.Load reads it.
            File.WriteAllText(Path.Combine(_folder, "main.config"),
$@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <appSettings>
    <add key=""EVVOTIA.System.Config"" value=""{Path.Combine(_folder, "system.config")}"" />
    <add key=""EVVOTIA.User.Config"" value=""{Path.Combine(_folder, "user.config")}"" />
  </appSettings>
</configuration>");
            // The configSections entry names the type that parses <countries>; the three countries
            // keep this order, which QueryTests expects as UK, DE, FR.
            File.WriteAllText(Path.Combine(_folder, "system.config"),
@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <section name=""countries"" type=""EVVOTIA.V5.Shared.Configuration.System.Country.CountriesConfigurationSection, EVVOTIA.V5.Shared.Configuration"" />
  </configSections>
  <countries>
    <country id=""1"" name=""United Kingdom"" evvotiaCode=""UK"" isoCode=""GB"" />
    <country id=""2"" name=""Germany"" evvotiaCode=""DE"" isoCode=""DE"" />
    <country id=""3"" name=""France"" evvotiaCode=""FR"" isoCode=""FR"" />
  </countries>
</configuration>");
            // Load runs after both files are written and before any database is listed, since
            // databases are matched to these countries.
            ConfigurationSystem.Load(Path.Combine(_folder, "main.config"));

            // Read before the Set below, or the original value would be lost.
            _databaseList = _settings.Query<string>(SourceSettings.User, "User", "DatabaseList");
            // The list is flat, four fields per database; here three groups of four give the codes
            // Cars_Current_UK, Cars_Current_DE and JMS_UK.
            _settings.Set(SourceSettings.User, "User", "DatabaseList",
                "Cars_Current_UK,1,UK current cars,local,Cars_Current_DE,1,Germany current cars,local,JMS_UK,1,UK specifications,local");

            // One manager serves every test of the collection; each test disposes its own
            // sessions.
            Sessions = new SessionManager();
        }

        public ISession Open(string databaseCode)
        {
            // Single throws when the code is absent or listed twice, so a mistyped code fails the
            // test at once.
            IDatabase database = new DatabaseManager().GetDatabases().Single(d => d.Code == databaseCode);
            return Sessions.CreateSession(database, database.DefaultSubjectGroupId);
        }

        public void Dispose()
        {
            // Sessions close first, then the setting is restored, then the folder is deleted
            // recursively with everything in it.
            Sessions.Dispose();
            _settings.Set(SourceSettings.User, "User", "DatabaseList", _databaseList);
            Directory.Delete(_folder, true);
        }
    }

    /// <summary>
    /// Every class marked [Collection("Core")] receives this one CoreFixture instance, created
    /// before its first test and disposed after its last.
    /// </summary>
    [CollectionDefinition("Core")]
    public class CoreCollection : ICollectionFixture<CoreFixture>
    {
    }
}

namespace EVVOTIA.V5.Core.Api.Tests
{
    using System.Collections.Generic;

    /// <summary>
    /// Builds queries as the dialogs do: selections and conditions on schema elements by id.
    /// </summary>
    public static class CoreQueries
    {
        /// <summary>
        /// Looks up each id in the session's subject group and adds a fresh selection for it, in
        /// the order given; Search(id) must find the element or the Add gets nothing to key on.
        /// </summary>
        public static IQuery Query(this ISession session, bool optionsAndIncentives, params int[] selected)
        {
            IQuery query = session.CreateQuery();
            query.EnableOptionsIncentives = optionsAndIncentives;
            foreach (int id in selected)
            {
                query.Selections.Add(session.GetSubjectGroup().Search(id), query.CreateSelection());
            }
            return query;
        }

        /// <summary>
        /// Adds one condition holding all the criteria and returns the same query, so calls chain;
        /// two calls on different elements give two conditions.
        /// </summary>
        public static IQuery Where(this IQuery query, int element, OperatorType operatorType, params string[] criteria)
        {
            ICondition condition = query.CreateCondition();
            condition.OperatorType = operatorType;
            condition.Criteria.AddRange(criteria);
            query.Conditions.Add(query.SubjectGroup.Search(element), condition);
            return query;
        }

        /// <summary>
        /// First throws when the vehicle carries no value for the element, for example when the
        /// query did not select it.
        /// </summary>
        public static IValue Value(this IVehicle vehicle, int element)
        {
            return vehicle.SchemaValues.First(v => v.SchemaElement.Id == element);
        }

        /// <summary>
        /// Lazily yields the codes of options whose BuildState is BUILT, in the order GetOptions
        /// returns them.
        /// </summary>
        public static IEnumerable<string> Built(this IVehicle vehicle)
        {
            return vehicle.GetOptions().Where(o => o.BuildState == OptionBuildState.BUILT).Select(o => o.Code);
        }
    }
}
