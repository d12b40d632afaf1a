using System.Collections.Generic;

namespace EVVOTIA.V5.Shared.Settings
{
    /// <summary>
    /// Reads and writes the EVVOTIA settings and tells where the EVVOTIA folders are.
    /// </summary>
    public interface IJATOSettingsProvider
    {
        T Query<T>(SourceSettings source, string section, string key, T defaultValue = default(T));

        /// <summary>The section's "key=value" lines.</summary>
        string[] Query(SourceSettings source, string section);

        SortedList<string, string> QueryList(SourceSettings source, string section);

        /// <summary>Writes the value; null removes the key.</summary>
        bool Set<T>(SourceSettings source, string section, string key, T value);

        string EvvotiaPath { get; }

        string UserPath { get; }

        string V5ClientPath { get; }

        string DUPath { get; }

        string SupportFilesPath { get; set; }

        string DefaultSupportFilesPath { get; }

        string WorkbookPath { get; }

        string VFReportsPath { get; set; }

        string LicencePath { get; }

        string WLTPPath { get; }

        string V5ClientVersion { get; }

        string DUVersion { get; }

        string GetLicencePath();

        string GetDUUserPath();

        string GetConfigSetting(string configFile, string xpath, string attribute);
    }
}
