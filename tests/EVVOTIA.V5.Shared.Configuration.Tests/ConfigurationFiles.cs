/*
 * Builds the configuration files a test class needs and loads them. The main file's appSettings
 * name a system file and a user file, and the system file declares countries and procedures
 * sections. ConfigurationSystem is loaded last, after both files exist. Each instance gets a new
 * folder, so a test class that creates one per test starts from fresh files.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVVOTIA.V5.Shared.Configuration.Tests
{
    /// <summary>
    /// A main configuration in a new folder, naming a system file (countries, procedures) and a
    /// user file that does not exist yet, loaded into ConfigurationSystem as a program loads its own.
    /// </summary>
    public sealed class ConfigurationFiles
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "evvotia-config-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// This file is not written here; the first save creates it.
        /// </summary>
        public string UserFile => Path.Combine(Folder, "user.config");

        public ConfigurationFiles()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "main.config"),
$@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <appSettings>
    <add key=""EVVOTIA.System.Config"" value=""{Path.Combine(Folder, "system.config")}"" />
    <add key=""EVVOTIA.User.Config"" value=""{UserFile}"" />
  </appSettings>
</configuration>");
            File.WriteAllText(Path.Combine(Folder, "system.config"),
@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <section name=""countries"" type=""EVVOTIA.V5.Shared.Configuration.System.Country.CountriesConfigurationSection, EVVOTIA.V5.Shared.Configuration"" />
    <section name=""procedures"" type=""EVVOTIA.V5.Shared.Configuration.System.Procedure.ProceduresConfigurationSection, EVVOTIA.V5.Shared.Configuration"" />
  </configSections>
  <countries>
    <country id=""1"" name=""United Kingdom"" evvotiaCode=""UK"" isoCode=""GB"" />
    <country id=""2"" name=""Europe"" evvotiaCode=""R0"" multiCountry=""true"" />
  </countries>
  <procedures>
    <procedure file=""Reports.xla"" method=""PriceList"" type=""1"">
      <text language=""en-IN"" displayName=""Price list"" description=""Prices of the vehicles"" />
      <text language=""de-DE"" displayName=""Preisliste"" description=""Preise der Fahrzeuge"" />
    </procedure>
  </procedures>
</configuration>");
            ConfigurationSystem.Load(Path.Combine(Folder, "main.config"));
        }
    }
}
