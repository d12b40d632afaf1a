/*
 * Tests the setup helpers against a fake installation built in a fresh temp folder. The
 * constructor writes evvotia.ini, a template holding a user profile and support files, and the
 * HKLM key naming the client folder, and Dispose removes all three. The tests copy the template
 * into the profile and support folders, migrate a V4 profile into the template, migrate and roll
 * back the database list, and map language codes.
 */
using System;
using System.IO;
using System.Linq;
using EVVOTIA.V5.Shared.Settings;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVVOTIA.V5.Setup.Utility.Tests
{
    /// <summary>
    /// A V5 installation in Root/V5 (registered as the V5 client's folder) whose evvotia.ini names
    /// the profile Root/Profile, the support files Root/Support and the template Root/Template;
    /// %APPDATA% (and so the V4 profile) is Root/AppData.
    /// </summary>
    public class SetupTests : IDisposable
    {
        private readonly string Root = Path.Combine(Path.GetTempPath(), "evvotia-setup-" + Guid.NewGuid().ToString("N"));

        private string V5 => Path.Combine(Root, "V5");

        private string Profile => Path.Combine(Root, "Profile");

        private string Template => Path.Combine(Root, "Template");

        private string V4Profile => Path.Combine(Root, "AppData", "EVVOTIA", "V4");

        public SetupTests()
        {
            Directory.CreateDirectory(V5);
            // Username names the profile's USER.INI after the comma, so the profile folder is
            // Root/Profile; its backslashes are written literally, not with Path.Combine.
            File.WriteAllText(Path.Combine(V5, "evvotia.ini"), "[User]\nUsername=1," + Root + "\\Profile\\USER.INI\nUserTemplate=" + Template
                + "\nSUPPORTFILESPATH=" + Path.Combine(Root, "Support") + "\n");
            Directory.CreateDirectory(Path.Combine(Template, "UserProfileFolder", "LICENCE"));
            File.WriteAllText(Path.Combine(Template, "UserProfileFolder", "USER.ini"), "[User]\nUILanguage=en-IN\n");
            Directory.CreateDirectory(Path.Combine(Template, "SupportFilesFolder", "Valsum"));
            File.WriteAllText(Path.Combine(Template, "SupportFilesFolder", "Valsum", "Val25cen.ini"), "template");
            File.WriteAllText(Path.Combine(Template, "SupportFilesFolder", "Valsum", "Val25cus.ini"), "template");
            // Registering V5ClientPath lets providers and helpers built without a path find this
            // installation.
            using (RegistryKey install = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\EVVOTIA\V5"))
            {
                install.SetValue("V5ClientPath", V5);
            }
            // On Mono the application data folder is read from XDG_CONFIG_HOME, which is how
            // %APPDATA% becomes Root/AppData here.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "AppData"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\EVVOTIA\V5", false);
            Directory.Delete(Root, true);
        }

        [Fact]
        public void ANewProfileIsFilledFromTheTemplateKeepingTheUsersSupportFiles()
        {
            // This support file already exists with the text "user's" before the copy, and the
            // last assertion shows that the copy leaves it alone.
            Directory.CreateDirectory(Path.Combine(Root, "Support", "Valsum"));
            File.WriteAllText(Path.Combine(Root, "Support", "Valsum", "Val25cus.ini"), "user's");

            Installer.CopyV5UserProfileFromTemplate();
            Installer.CopyV5SupportFilesFromTemplate();

            Assert.True(Directory.Exists(Path.Combine(Profile, "LICENCE")));
            // The value is read through a provider that finds the installation via the registry
            // key, so it proves the template's USER.ini landed in the profile named by
            // evvotia.ini.
            Assert.Equal("en-IN", new EVVOTIASettingsProvider().Query<string>(SourceSettings.User, "User", "UILanguage"));
            Assert.Equal("template", File.ReadAllText(Path.Combine(Root, "Support", "Valsum", "Val25cen.ini")));
            Assert.Equal("user's", File.ReadAllText(Path.Combine(Root, "Support", "Valsum", "Val25cus.ini")));
        }

        [Fact]
        public void TheV4ProfileReplacesTheTemplatesSettings()
        {
            // No V4 profile exists yet, so there is nothing to migrate.
            Assert.False(Installer.ShouldMigrateV4Settings());
            Directory.CreateDirectory(V4Profile);
            File.WriteAllText(Path.Combine(V4Profile, "USER.INI"), "[Modules32]\nLanguage=EVVOTIA.Lang.DEU.dll\n");

            Installer.CopyV4SettingsToTemplate();

            Assert.True(Installer.ShouldMigrateV4Settings());
            Assert.Equal(Environment.ExpandEnvironmentVariables("%USERPROFILE%\\EVVOTIA\\"), Installer.GetV4SupportFilesPath());
            Assert.Equal("EVVOTIA.Lang.DEU.dll", new EVVOTIASettingsProvider().Query<string>(SourceSettings.Template, "Modules32", "Language"));
            // The template's UILanguage=en-IN is gone, so the V4 USER.INI replaced the template's
            // file instead of being merged into it.
            Assert.Equal("", new EVVOTIASettingsProvider().Query<string>(SourceSettings.Template, "User", "UILanguage"));
        }

        [Fact]
        public void RollbackPutsBackTheDatabaseListAsItWasBeforeTheMigration()
        {
            Directory.CreateDirectory(Profile);
            // Only UK appears in both DatabaseList and Databases: FR is only in Databases and DE
            // only in DatabaseList. UK's date has six digits.
            File.WriteAllText(Path.Combine(Profile, "user.ini"), "[User]\nDatabaseList=UK,0,United Kingdom,,DE,3,Germany,srv\n[Databases]\nUK=202301\nFR=20220101\n");
            var settings = new EVVOTIASettingsProvider(V5);

            new DatabaseMigrator().Migrate(V5);

            // Migration keeps UK, widened from 202301 to 20230101, and drops FR, while
            // DatabaseList stays as written.
            Assert.Equal(new[] { "UK=20230101" }, settings.Query(SourceSettings.User, "Databases"));
            Assert.Equal("UK,0,United Kingdom,,DE,3,Germany,srv", settings.Query<string>(SourceSettings.User, "User", "DatabaseList"));

            new DatabaseMigrator().Rollback(V5);

            // The results are sorted because the order of the restored entries is not asserted.
            // Rollback also leaves no DatabaseBackup folder.
            Assert.Equal(new[] { "FR=20220101", "UK=202301" }, settings.Query(SourceSettings.User, "Databases").OrderBy(d => d));
            Assert.False(Directory.Exists(Path.Combine(Profile, "DatabaseBackup")));
        }

        [Theory]
        [InlineData("PTB", "pt-BR")]
        [InlineData("XYZ", "en-IN")]
        public void AnEVVOTIALanguageCodeGivesItsISOName(string code, string iso)
        {
            Assert.Equal(iso, LanguageHelper.ConvertEVVOTIALanguageToISO(code));
        }
    }
}
