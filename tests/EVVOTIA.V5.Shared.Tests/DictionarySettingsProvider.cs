using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EVVOTIA.V5.Shared.Settings;

namespace EVVOTIA.V5.Shared.Tests
{
    /// <summary>
    /// Settings kept in a dictionary, with every EVVOTIA folder under one root. It stands in for
    /// EVVOTIASettingsProvider until that class comes into this branch; the tests then use it instead.
    /// </summary>
    public sealed class DictionarySettingsProvider : IJATOSettingsProvider
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public DictionarySettingsProvider(string root)
        {
            EvvotiaPath = UserPath = V5ClientPath = DUPath = SupportFilesPath = DefaultSupportFilesPath = WorkbookPath = VFReportsPath = WLTPPath = root;
            LicencePath = Path.Combine(root, "LICENCE");
        }

        public T Query<T>(SourceSettings source, string section, string key, T defaultValue = default(T))
        {
            string value;
            return _values.TryGetValue((int)source + "|" + section + "|" + key, out value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
        }

        public string[] Query(SourceSettings source, string section)
        {
            return QueryList(source, section).Select(p => p.Key + "=" + p.Value).ToArray();
        }

        public SortedList<string, string> QueryList(SourceSettings source, string section)
        {
            string prefix = (int)source + "|" + section + "|";
            var list = new SortedList<string, string>();
            foreach (var pair in _values.Where(p => p.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                list.Add(pair.Key.Substring(prefix.Length), pair.Value);
            }
            return list;
        }

        public bool Set<T>(SourceSettings source, string section, string key, T value)
        {
            if (value == null)
            {
                return _values.Remove((int)source + "|" + section + "|" + key);
            }
            _values[(int)source + "|" + section + "|" + key] = Convert.ToString(value, CultureInfo.InvariantCulture);
            return true;
        }

        public string EvvotiaPath { get; }

        public string UserPath { get; }

        public string V5ClientPath { get; }

        public string DUPath { get; }

        public string SupportFilesPath { get; set; }

        public string DefaultSupportFilesPath { get; }

        public string WorkbookPath { get; }

        public string VFReportsPath { get; set; }

        public string LicencePath { get; }

        public string WLTPPath { get; }

        public string GetDUUserPath()
        {
            return DUPath;
        }

        public string GetConfigSetting(string configFile, string xpath, string attribute)
        {
            return null;
        }
    }
}
