/*
 * Checks the shared configuration readers against the test configuration files: country lookup by
 * code, procedure translations that fall back to English, and the procedures section as read after
 * system.config changes on disk.
 */
using System.IO;
using System.Linq;
using EVVOTIA.V5.Shared.Configuration.System.Country;
using EVVOTIA.V5.Shared.Configuration.System.Procedure;
using Xunit;

namespace EVVOTIA.V5.Shared.Configuration.Tests
{
    public class SystemConfigurationTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own ConfigurationFiles.
        /// </summary>
        private readonly ConfigurationFiles _files = new ConfigurationFiles();

        [Fact]
        public void CountryIsReadFromTheCountriesSectionIgnoringCase()
        {
            var manager = new CountryManager();

            var country = manager.GetCountry("r0");

            Assert.Equal(2, country.Id);
            Assert.Equal("Europe", country.Name);
            Assert.True(country.MultiCountry);
            Assert.Equal("GB", manager.GetCountry("UK").IsoCode);
            // An unknown code gives null rather than an exception.
            Assert.Null(manager.GetCountry("XX"));
        }

        [Fact]
        public void ProcedureTranslationFallsBackToEnglish()
        {
            var manager = new ProcedureManager();
            string name = null, description = null;

            Assert.True(manager.GetProcedureTranslation("Reports.xla", "PriceList", "de-DE", ref name, ref description));
            Assert.Equal("Preisliste", name);
            // The French request still succeeds, taking the English description.
            Assert.True(manager.GetProcedureTranslation("Reports.xla", "PriceList", "fr-FR", ref name, ref description));
            Assert.Equal("Prices of the vehicles", description);
            // An unknown procedure returns false whatever the culture.
            Assert.False(manager.GetProcedureTranslation("Reports.xla", "Other", "en-IN", ref name, ref description));
        }

        [Fact]
        public void SystemSectionIsReadFromItsFileWhenTheFileChangedOnDisk()
        {
            string systemFile = Path.Combine(_files.Folder, "system.config");
            string written = File.ReadAllText(systemFile);
            // A non-numeric type is loaded by Refresh, then the file is rewritten with type 2 and
            // no further Refresh, so the read below must reflect the file now on disk.
            File.WriteAllText(systemFile, written.Replace("type=\"1\"", "type=\"one\""));
            ConfigurationSystem.Refresh(false);
            File.WriteAllText(systemFile, written.Replace("type=\"1\"", "type=\"2\""));

            var section = ConfigurationSystem.GetSystemConfiguration().GetSection<ProceduresConfigurationSection>("procedures");

            Assert.Equal(2, section.Procedures.Cast<ProcedureConfigurationElement>().Single().Type);
        }
    }
}
