/*
 * Tests installing and validating a licence file against a validation address that points at a
 * local port, written into a settings provider in a fresh folder. One test starts the local
 * servers, which refuse the licence. The others leave the port unserved or stop before validation,
 * covering unreachable, mismatched and expired licences. Each test checks both the validation
 * result and what the manager reports afterwards.
 */
using System;
using System.IO;
using EVVOTIA.V5.Shared.Licencing;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using Xunit;
using static EVVOTIA.Tests.TestPorts;

namespace EVVOTIA.V5.Shared.Tests
{
    public sealed class LicenceManagerTests : IDisposable
    {
        /// <summary>
        /// The code ends in 1234, the licence number the helper writes; a code ending otherwise is
        /// rejected.
        /// </summary>
        private const string Code = "0123456789ABCDEF0123456789ABCDEF001234";

        private readonly string _root = Path.Combine(Path.GetTempPath(), "evvotia-licence-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Each test instance takes its own port, so the validation address reaches a server only
        /// while one is started on it.
        /// </summary>
        private readonly int _port = FreePort();
        private readonly EVVOTIASettingsProvider _settings;

        public LicenceManagerTests()
        {
            Directory.CreateDirectory(_root);
            // The installation and user folders are both the temp root, so installed files and
            // user settings land there.
            _settings = new EVVOTIASettingsProvider(_root, _root);
            _settings.Set(SourceSettings.Application, LicenceManager.LicenceServerSection, LicenceManager.ValidationUrlKey, "http://127.0.0.1:" + _port + "/Licence/Validate");
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void InstalledLicenceThatTheServerRefusesLicensesNothing()
        {
            using (var servers = new RemoteServers.RemoteServers(_port))
            {
                servers.Start();
                var manager = new LicenceManager(_settings);

                LicenceValidationResult result = manager.InstallAndValidate(LicenceFile(Code, "2099-12-31"));

                Assert.False(result.IsValid);
                Assert.Equal(LicenceManager.LicenceRefusedCode, result.MessageCode);
                // The refusal carries the licence number as its message information.
                Assert.Equal(new[] { "1234" }, result.MessageInformation);
                // The file is installed in the licence folder as LC plus the number, and the
                // number is stored in the user settings, even though validation failed.
                Assert.True(File.Exists(Path.Combine(_settings.LicencePath, "LC1234.enc")));
                Assert.Equal(1234, _settings.Query(SourceSettings.User, "Licence Control", "LicenceNo", 0));
                Assert.Equal(Code, manager.GetLicence().LicenceCode);
                Assert.True(manager.IsLicenceNumberValid());
                // Facts read from the file itself still hold. Everything below that depends on a
                // valid licence is false, empty or zero, including the functionality the file sets
                // to 3.
                Assert.True(manager.HasLicencedDatabases());

                Assert.False(manager.IsLicenceValid());
                Assert.False(manager.IsDatabaseLicensed("Cars_Current_UK"));
                Assert.Empty(manager.GetLicensedDatabases());
                Assert.Empty(manager.GetDatabaseLicencedDetails());
                Assert.False(manager.IsLicencedCountry(DatabaseType.Volumes, "GB"));
                Assert.Equal(0, manager.GetLicenceFunctionality());
            }
        }

        [Fact]
        public void WithoutTheLicenceServerTheLicenceIsInvalid()
        {
            // Nothing listens on the port here, so validation cannot reach the server.
            var manager = new LicenceManager(_settings);

            LicenceValidationResult result = manager.InstallAndValidate(LicenceFile(Code, "2099-12-31"));

            Assert.False(result.IsValid);
            Assert.Equal(LicenceManager.LicenceServerUnreachableCode, result.MessageCode);
            // A new manager over the same settings also sees the licence as invalid, so the
            // failure is not held only by the first manager.
            Assert.False(new LicenceManager(_settings).IsLicenceValid());
        }

        [Fact]
        public void CodeThatDoesNotEndInTheLicenceNumberIsNeitherInstalledNorSent()
        {
            var manager = new LicenceManager(_settings);

            LicenceValidationResult result = manager.InstallAndValidate(LicenceFile("0123456789ABCDEF0123456789ABCDEF001235", "2099-12-31"));

            Assert.Equal(LicenceManager.LicenceFileInvalidCode, result.MessageCode);
            // The licence folder is never created, so nothing was installed.
            Assert.False(Directory.Exists(_settings.LicencePath));
            Assert.False(manager.IsLicenceNumberValid());
        }

        [Fact]
        public void ExpiredLicenceHasExpiredAndNoDatabases()
        {
            var manager = new LicenceManager(_settings);
            // The result is not checked here; only the expiry matters, and 31 January 2020 is in
            // the past.
            manager.InstallAndValidate(LicenceFile(Code, "2020-01-31"));

            Assert.True(manager.IsLicenceNumberValid());
            Assert.True(manager.HasLicenceExpired());
            // Databases expire on the same date as the licence, so none is licensed.
            Assert.False(manager.HasLicencedDatabases());
        }

        /// <summary>A licence file for number 1234 whose licence and databases end on the date.</summary>
        private string LicenceFile(string code, string expiry)
        {
            // The file is written as plain INI text, and the licence and its one database share
            // the expiry date.
            string path = Path.Combine(_root, "chosen.enc");
            File.WriteAllText(path, "[Licence]\nLicenceNo=1234\nLicenceCode=" + code + "\nExpiryDate=" + expiry + "\nFunctionality=3\nAccessDates=2024-01-01\n"
                + "[Databases]\nCars_Current_UK=" + expiry + ",PublicIncentives,ColourAndTrim\n[Countries]\nVolumes=GB,DE\n");
            return path;
        }
    }
}
