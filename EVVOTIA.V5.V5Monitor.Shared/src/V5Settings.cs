/*
 * Exposes installation and monitor settings as static read-only properties backed by one shared
 * settings provider, created once for the type. Most properties forward a single query or path;
 * the version properties build a "V"-prefixed string from the stored build text or, failing that,
 * from an executable's file version.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using EVVOTIA.V5.Shared.Settings;

// ReSharper disable once CheckNamespace
namespace EVVOTIA.V5.V5Monitor.Shared
{
    public class V5Settings
    {
        private static readonly IJATOSettingsProvider _settings = new EVVOTIASettingsProvider();

        public static int EVVOTIALicence
        {
            get
            {
                // Read from the user's settings, with 0 passed as the value to use when none is
                // stored.
                return _settings.Query(SourceSettings.User, "Licence Control", "LicenceNo", 0);
            }
        }

        public static string V5Version
        {
            get
            {
                var replaceGUID = new Regex(@"(\d+\.)(\d+\.)(\d+\.)(\d+)(?!.*(\d+\.)(\d+\.)(\d+\.)(\d+))");
                var replaceGUID2 = replaceGUID.Match(EVVOTIABuild);
                var version = replaceGUID2.Value;
                if (string.IsNullOrEmpty(version))
                {
                    // Used only when the build text holds no such number; the client path is
                    // joined by concatenation, so it must end with a separator, and a missing
                    // executable makes GetVersionInfo throw.
                    if (!string.IsNullOrEmpty(_settings.V5ClientPath))
                    {
                        var v5Path = _settings.V5ClientPath + "EVVOTIA.V5.exe";
                        var info = FileVersionInfo.GetVersionInfo(v5Path);
                        version = info.FileVersion;
                    }
                }

                // Always prefixed, so with neither source available the result is just "V".
                return "V" + version;
            }
        }

        public static string DUVersion
        {
            get
            {
                // Unlike V5Version, an unset path gives an empty string with no prefix.
                var version = string.Empty;
                if (!string.IsNullOrEmpty(_settings.DUPath))
                {
                    var duPath = _settings.DUPath + "EVVOTIA.V5.DataUpdate.UI.exe";
                    var info = FileVersionInfo.GetVersionInfo(duPath);
                    version = "V" + info.FileVersion;
                }
                return version;
            }
        }

        public static string EVVOTIABuild
        {
            get
            {
                return _settings.Query(SourceSettings.System, "Configuration", "Build", "");
            }
        }

        public static string PreviousBuild
        {
            get
            {
                return _settings.Query(SourceSettings.System, "Configuration", "PreviousBuild", "");
            }
        }

        public static string InstalledByUser
        {
            get
            {
                return _settings.Query(SourceSettings.System, "Configuration", "InstalledByUser", "");
            }
        }
        public static string V5Path
        {
            get
            {
                return _settings.EvvotiaPath;
            }
        }

        public static string V5ClientPath
        {
            get
            {
                return _settings.V5ClientPath;
            }
        }

        public static SortedList<string, string> ProceduresCount
        {
            get
            {
                return _settings.QueryList(SourceSettings.EVVOTIASettingsProvider, "Procedures Count");
            }
        }

        public static string DUPath
        {
            get
            {
                return _settings.DUPath;
            }
        }

        private const string v5MonitorSection = "V5Monitor";

        public static int ListenNotificationPort
        {
            get
            {
                // 10218 here and 10217 below are passed as the defaults for when the V5Monitor
                // section has no stored port.
                return _settings.Query(SourceSettings.System, v5MonitorSection, "ListenNotificationPort", 10218);
            }
        }

        public static int ListenV5MonitorServicePort
        {
            get
            {
                return _settings.Query(SourceSettings.System, v5MonitorSection, "ListenV5MonitorServicePort", 10217);
            }
        }
    }
}
