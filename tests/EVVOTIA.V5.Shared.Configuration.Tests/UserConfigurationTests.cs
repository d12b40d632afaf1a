/*
 * Tests user-level configuration sections saved to the user file named by ConfigurationFiles: the
 * recent database list, proxy settings and the usage statistics date. Each test saves, calls
 * ConfigurationSystem.Refresh or the section's Refresh so that the next read comes from the file,
 * and then reads through a fresh object.
 */
using System;
using System.IO;
using System.Linq;
using EVVOTIA.V5.Shared.Configuration.User.DatabaseList;
using EVVOTIA.V5.Shared.Configuration.User.Proxy;
using EVVOTIA.V5.Shared.Configuration.User.UsageStats;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Model.Proxy;
using Xunit;

namespace EVVOTIA.V5.Shared.Configuration.Tests
{
    public class UserConfigurationTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder and freshly
        /// loaded configuration.
        /// </summary>
        private readonly ConfigurationFiles _files = new ConfigurationFiles();

        [Fact]
        public void DatabaseListKeepsTheNewestTenAndSavesThem()
        {
            var list = new UserDatabaseList();
            // Twelve items are dated 1 to 12 January; with ten kept, the two oldest, DB1 and DB2,
            // are dropped.
            for (int day = 1; day <= 12; day++)
            {
                list.Add(new UserDatabaseItem
                {
                    DatabaseInfo = DatabaseInfo.Parse("DB" + day, list.CountryManager),
                    SubjectGroup = 1,
                    LastAccessed = new DateTime(2024, 1, day)
                });
            }
            list.Save();

            // Forces a reread from disk, so the assertions see what was saved rather than the
            // in-memory list.
            ConfigurationSystem.Refresh(true);
            var saved = new UserDatabaseList().Get().ToList();

            Assert.True(File.Exists(_files.UserFile));
            Assert.Equal(10, saved.Count);
            Assert.DoesNotContain(saved, item => item.DatabaseInfo.Code == "DB1" || item.DatabaseInfo.Code == "DB2");
            Assert.Contains(saved, item => item.DatabaseInfo.Code == "DB12" && item.LastAccessed == new DateTime(2024, 1, 12));
        }

        [Fact]
        public void ProxySettingsAreSavedWithTheCredentialsEncrypted()
        {
            var proxy = UserProxyConfigurationSection.GetConfig();
            proxy.ProxyType = ProxyType.CustomSetting;
            proxy.ProxyHost = "proxy.local";
            proxy.ProxyPort = 8080;
            proxy.ProxyUserName = "user";
            proxy.ProxyPassword = "secret-password";
            proxy.Save();

            proxy.Refresh();
            var read = UserProxyConfigurationSection.GetConfig();

            // The password is absent from the file in plain text yet is read back, so it is stored
            // encrypted and decrypted on read.
            Assert.DoesNotContain("secret-password", File.ReadAllText(_files.UserFile));
            Assert.Equal("secret-password", read.ProxyPassword);
            Assert.Equal(ProxyType.CustomSetting, read.ProxyType);
            Assert.Equal(new Uri("http://proxy.local:8080/"), read.GetProxy().GetProxy(new Uri("http://example.org/")));
        }

        [Fact]
        public void SectionReadBeforeARefreshIsStillSavedToItsFile()
        {
            var proxy = UserProxyConfigurationSection.GetConfig();
            // The section object is obtained before the refresh, and saving it afterwards must
            // still reach the file.
            proxy.Refresh();

            proxy.ProxyHost = "after.refresh";
            proxy.Save();
            proxy.Refresh();

            Assert.Equal("after.refresh", UserProxyConfigurationSection.GetConfig().ProxyHost);
        }

        [Fact]
        public void UsageStatsLastSentIsSavedAndCountsForTheCalendarMonth()
        {
            var stats = new UsageStatsConfig("usageStats", () => new DateTime(2024, 2, 1));
            // Nothing has been sent yet, so nothing counts.
            Assert.False(stats.AlreadySentThisMonth());

            stats.LastSent = new DateTime(2024, 1, 31);
            // 31 January is one day before the clock's 1 February but falls in another month, so
            // it does not count.
            Assert.False(stats.AlreadySentThisMonth());
            stats.LastSent = new DateTime(2024, 2, 1);

            // No Save call is made, so setting LastSent must itself store the date for the fresh
            // object to see it.
            ConfigurationSystem.Refresh(true);
            // 29 February 2024 is in the same calendar month as the saved 1 February.
            Assert.True(new UsageStatsConfig("usageStats", () => new DateTime(2024, 2, 29)).AlreadySentThisMonth());
        }
    }
}
