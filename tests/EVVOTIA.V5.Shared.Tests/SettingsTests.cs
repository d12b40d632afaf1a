/*
 * Tests the settings provider and the helpers around it over a fresh temp folder, the file-backed
 * registry, and the HKCU and HKLM keys that Dispose deletes. It covers where each source stores a
 * value, how user queries fall back on the installation and options files, and reading config
 * files by XPath. It also covers installation facts from the machine registry, the saved database
 * list, creating a profile from a template, and sending usage statistics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.Settings.Manager;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVVOTIA.V5.Shared.Tests
{
    /// <summary>
    /// Settings in a new folder: the installation (evvotia.ini, address.ini) in Root, the user's
    /// profile in Root/Profile. The registry is Mono's file-backed one; build.sh points HOME and
    /// MONO_REGISTRY_PATH at a new folder for the test run.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        private readonly string Root = Path.Combine(Path.GetTempPath(), "evvotia-settings-" + Guid.NewGuid().ToString("N"));

        private string UserPath => Path.Combine(Root, "Profile");

        public SettingsTests()
        {
            Directory.CreateDirectory(Root);
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
            // The false argument keeps the delete quiet when a test never created the key.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\EVVOTIA\V5", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\EVVOTIA\V5", false);
        }

        [Theory]
        [InlineData(SourceSettings.User, "user.ini")]
        [InlineData(SourceSettings.System, "evvotia.ini")]
        [InlineData(SourceSettings.Xml, "address.ini")]
        [InlineData(SourceSettings.Registry, null)]
        public void ASettingIsReadBackFromTheStoreOfItsSource(SourceSettings source, string file)
        {
            var settings = new EVVOTIASettingsProvider(Root, UserPath);

            // Set returns true on success.
            Assert.True(settings.Set(source, "Licence Control", "LicenceNo", 1234));

            // A second provider reads the value back, so it was written out. Section and key names
            // match regardless of case.
            Assert.Equal(1234, new EVVOTIASettingsProvider(Root, UserPath).Query(source, "licence control", "LICENCENO", 0));
            if (file == null)
            {
                // The registry source writes to the current user's key and stores the number as
                // the string "1234".
                Assert.Equal("1234", Registry.GetValue(@"HKEY_CURRENT_USER\Software\EVVOTIA\V5\Licence Control", "LicenceNo", null));
            }
            else
            {
                // user.ini sits in the profile folder, and the other files sit in the installation
                // folder.
                Assert.Contains("LicenceNo=1234", File.ReadAllText(Path.Combine(file == "user.ini" ? UserPath : Root, file)));
            }
            // Setting null removes the value, so the nullable query comes back null.
            Assert.True(settings.Set<int?>(source, "Licence Control", "LicenceNo", null));
            Assert.Null(settings.Query<int?>(source, "Licence Control", "LicenceNo"));
        }

        [Fact]
        public void UserSettingsFallBackOnTheInstallationsAndTheOptionsFile()
        {
            // The file is named EVVOTIA.ini and starts with a comment line; the last assertion
            // checks that the comment is still there.
            File.WriteAllText(Path.Combine(Root, "EVVOTIA.ini"), "; installation\n[User]\nDatabaseOutOfDateDays=30\nLanguage=DE\n");
            File.WriteAllText(Path.Combine(Root, "address.ini"), "[User]\nLanguage=FR\nUrl=http://a\n");
            var settings = new EVVOTIASettingsProvider(Root, UserPath);

            // The user file now has Language=EN and no DatabaseOutOfDateDays.
            settings.Set(SourceSettings.User, "User", "Language", "EN");

            // The user file lacks the key, so 30 comes from the installation file and the default
            // 43 goes unused.
            Assert.Equal(30, settings.Query(SourceSettings.User, "User", "DatabaseOutOfDateDays", 43));
            // The sources are merged in the order user, installation, options file, and a key
            // already present wins. EN hides DE and FR, 30 comes from the installation file, and
            // Url comes from address.ini.
            Assert.Equal(new[] { "Language=EN", "DatabaseOutOfDateDays=30", "Url=http://a" }, settings.Query(SourceSettings.User, "User"));
            // Keys of the returned dictionary match regardless of case.
            Assert.Equal("DE", settings.QueryList(SourceSettings.System, "User")["language"]);
            // No registry value exists, so the options file answers.
            Assert.Equal("http://a", settings.Query<string>(SourceSettings.RegAndThenOptFile, "User", "Url"));
            // No template is configured, so the default comes back.
            Assert.Equal(43, settings.Query(SourceSettings.Template, "User", "DatabaseOutOfDateDays", 43));
            Assert.StartsWith("; installation", File.ReadAllText(Path.Combine(Root, "EVVOTIA.ini")));
        }

        [Fact]
        public void AConfigFileSettingIsReadByXPath()
        {
            string config = Path.Combine(Root, "EVVOTIA.V5.DataUpdate.Service.config");
            File.WriteAllText(config, "<configuration><systemSettings databaseUserDataDirectory=\"D:\\Data\" /></configuration>");

            var settings = new EVVOTIASettingsProvider(Root, UserPath);

            Assert.Equal("D:\\Data", settings.GetConfigSetting(config, "//configuration/systemSettings", "databaseUserDataDirectory"));
            // A missing attribute gives null.
            Assert.Null(settings.GetConfigSetting(config, "//configuration/systemSettings", "other"));
        }

        [Fact]
        public void InstallationFactsComeFromTheMachineRegistry()
        {
            // The client version is taken from Build in the installation's evvotia.ini.
            File.WriteAllText(Path.Combine(Root, "evvotia.ini"), "[Configuration]\nBuild=5.2.1 (V5.2)\n");
            using (RegistryKey install = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\EVVOTIA\V5"))
            {
                // The parameterless provider finds the installation only through this value.
                install.SetValue("V5ClientPath", Root);
                install.SetValue("IsV5x64", "True");
                Patch(install, "V5", "{a1}", "Update 1", "20230105");
                Patch(install, "V5", "{b2}", "Update 2", "20230301");
                Patch(install, "DS", "{c3}", "Service update", "20230201");
            }

            var settings = new EVVOTIASettingsProvider();

            // The installation path gains a trailing separator.
            Assert.Equal(Root + Path.DirectorySeparatorChar, settings.EvvotiaPath);
            Assert.Equal("5.2.1 (V5.2)", settings.V5ClientVersion);
            // Nothing sets a data update version, so it is null.
            Assert.Null(settings.DUVersion);
            Assert.True(settings.IsV5x64);
            // Of the two V5 patches, {b2} has the later InstallDate: 20230301 against 20230105.
            Assert.Equal("{b2}", settings.GetLatestV5PatchCode);
            // The only other patch sits under DS, so there is no latest patch for DU.
            Assert.Null(settings.GetLatestDUPatchCode);
            // Updates from every product are listed. They are sorted because their order is not
            // asserted.
            Assert.Equal(new[] { "Service update", "Update 1", "Update 2" }, UsageStatsManager.GetV5Updates().Select(p => p.Name).OrderBy(n => n));
        }

        [Fact]
        public void TheDatabaseListIsSavedAndReadBack()
        {
            // DatabaseSettings is static, so the provider set here serves every later call.
            DatabaseSettings.SettingsProvider = new EVVOTIASettingsProvider(Root, UserPath);
            Assert.False(DatabaseSettings.SettingsFileExists);

            DatabaseSettings.Set(new List<DatabaseConfig>
            {
                new DatabaseConfig { Code = "Cars_Current_UK", Description = "UK cars", SubjectGroupId = 3, Server = "srv", Date = new DateTime(2023, 1, 15) },
                new DatabaseConfig { Code = "DE", Description = "", SubjectGroupId = 0, Server = "" }
            });
            // Reads the list back and saves it again, so a round trip must not change any value.
            DatabaseSettings.Set(DatabaseSettings.Get(null));

            List<DatabaseConfig> databases = DatabaseSettings.Get(null);
            Assert.True(DatabaseSettings.SettingsFileExists);
            // Type comes out as Cars_Current for the first code and Unknown for DE. DE's empty
            // description and server and its missing date stay empty.
            Assert.Equal(new[] { "Cars_Current_UK|UK cars|3|srv|20230115|Cars_Current", "DE||0|||Unknown" },
                databases.Select(d => string.Join("|", d.Code, d.Description, d.SubjectGroupId, d.Server, d.Date?.ToString("yyyyMMdd"), d.Type)));
        }

        [Fact]
        public void ANewUserProfileIsCopiedFromTheTemplate()
        {
            // Username below uses this variable, so the profile path is right only if the variable
            // is expanded.
            Environment.SetEnvironmentVariable("EVVOTIA_TEST_ROOT", Root);
            File.WriteAllText(Path.Combine(Root, "evvotia.ini"),
                "[User]\nUsername=1,%EVVOTIA_TEST_ROOT%\\Profile\\USER.INI\nUserTemplate=" + Path.Combine(Root, "Template") + "\n");
            Directory.CreateDirectory(Path.Combine(Root, "Template", "UserProfileFolder", "LICENCE"));
            File.WriteAllText(Path.Combine(Root, "Template", "UserProfileFolder", "USER.ini"), "[User]\nUILanguage=en\n");
            using (RegistryKey install = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\EVVOTIA\V5"))
            {
                install.SetValue("V5ClientPath", Root);
            }

            UserProfileManager.CreateUserProfile();

            // The profile path is the folder of the USER.INI named in Username, with the variable
            // expanded.
            Assert.Equal(UserPath, UserProfileManager.GetUserProfilePath());
            Assert.True(Directory.Exists(Path.Combine(UserPath, "LICENCE")));
            // The value is read through the parameterless provider, which reaches the new profile
            // via the registry and evvotia.ini.
            Assert.Equal("en", new EVVOTIASettingsProvider().Query<string>(SourceSettings.User, "User", "UILanguage"));
        }

        [Fact]
        public void AStatisticIsNotSentWhenTheServerIsUnreachable()
        {
            // Binding to port 0 yields a free port, and stopping the listener leaves nothing
            // listening on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var settings = new EVVOTIASettingsProvider(Root, UserPath);
            settings.Set(SourceSettings.Application, "EVVOTIAStatsService", "Address", "http://127.0.0.1:" + port + "/Statistics");
            settings.Set(SourceSettings.User, "Licence Control", "LicenceNo", 1234);

            var stats = UsageStatsManager.Collect(settings, "Licence installation");

            // The statistic takes the licence number from the user settings.
            Assert.Equal(1234, stats.LicenceNumber);
            // An unreachable server makes the send return false rather than throw.
            Assert.False(UsageStatsManager.SendStatistic(stats, settings));
        }

        /// <summary>
        /// Each patch is a subkey Patches\product\code holding its Name and InstallDate.
        /// </summary>
        private static void Patch(RegistryKey install, string product, string code, string name, string installDate)
        {
            using (RegistryKey patch = install.CreateSubKey(@"Patches\" + product + @"\" + code))
            {
                patch.SetValue("Name", name);
                patch.SetValue("InstallDate", installDate);
            }
        }
    }
}
