using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EVVOTIA.V5.Shared.Settings
{
    /// <summary>
    /// An INI file read and written as Windows does it: sections and keys match without regard to
    /// case, keys and values are trimmed, and the lines a write does not touch (comments, other
    /// entries) stay as they are.
    /// </summary>
    internal class IniFile
    {
        private readonly string _path;
        private readonly List<string> _lines;

        public IniFile(string path)
        {
            _path = path;
            _lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
        }

        /// <summary>
        /// The file of that name in the folder, matched without regard to case; the name as given
        /// when there is none.
        /// </summary>
        public static string Find(string folder, string fileName)
        {
            string path = Path.Combine(folder, fileName);
            if (!File.Exists(path) && Directory.Exists(folder))
            {
                path = Directory.GetFiles(folder).FirstOrDefault(
                    f => string.Equals(Path.GetFileName(f), fileName, StringComparison.OrdinalIgnoreCase)) ?? path;
            }
            return path;
        }

        /// <summary>
        /// The section's entries in file order; empty when the section or the file is missing.
        /// </summary>
        public List<KeyValuePair<string, string>> Section(string section)
        {
            var entries = new List<KeyValuePair<string, string>>();
            int start = FindSection(section);
            for (int i = start + 1; start >= 0 && i < _lines.Count && !IsHeader(_lines[i]); i++)
            {
                string key = KeyOf(_lines[i]);
                if (key != null)
                {
                    entries.Add(new KeyValuePair<string, string>(key, _lines[i].Substring(_lines[i].IndexOf('=') + 1).Trim()));
                }
            }
            return entries;
        }

        /// <summary>
        /// The key's value in the section; null when it is missing.
        /// </summary>
        public string Get(string section, string key)
        {
            return Section(section).Where(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase))
                .Select(e => e.Value).FirstOrDefault();
        }

        /// <summary>
        /// Writes the value, or removes the key when the value is null, and saves the file,
        /// creating its folder. A new key goes after the section's last entry, a new section at
        /// the end.
        /// </summary>
        public void Set(string section, string key, string value)
        {
            int start = FindSection(section);
            if (start < 0)
            {
                if (value == null)
                {
                    return;
                }
                _lines.Add("[" + section + "]");
                start = _lines.Count - 1;
            }
            int end = start + 1;
            int found = -1;
            for (int i = start + 1; i < _lines.Count && !IsHeader(_lines[i]); i++)
            {
                if (_lines[i].Trim().Length > 0)
                {
                    end = i + 1;
                }
                if (found < 0 && string.Equals(KeyOf(_lines[i]), key, StringComparison.OrdinalIgnoreCase))
                {
                    found = i;
                }
            }
            if (found < 0 && value == null)
            {
                return;
            }
            if (found < 0)
            {
                _lines.Insert(end, key + "=" + value);
            }
            else if (value == null)
            {
                _lines.RemoveAt(found);
            }
            else
            {
                _lines[found] = key + "=" + value;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllLines(_path, _lines);
        }

        private int FindSection(string section)
        {
            return _lines.FindIndex(l => string.Equals(l.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsHeader(string line)
        {
            return line.TrimStart().StartsWith("[");
        }

        /// <summary>
        /// The key of a "key=value" line; null for comments and other lines.
        /// </summary>
        private static string KeyOf(string line)
        {
            int equals = line.IndexOf('=');
            return equals > 0 && !line.TrimStart().StartsWith(";") ? line.Substring(0, equals).Trim() : null;
        }
    }
}
