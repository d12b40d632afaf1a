/*
 * Parses a licence file's text into a typed record. ReadSections splits the lines into named
 * sections of key/value pairs, and Read maps the Licence, Databases and Countries sections onto
 * the properties. Missing optional keys fall back to zero or empty lists, while a missing required
 * key or a bad number, date or database type makes Read throw. IsWellFormed and HasExpired are
 * worked out on each access from the parsed values.
 */
using EVVOTIA.V5.Shared.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVVOTIA.V5.Shared.Licencing
{
    /// <summary>
    /// A licence file as LicenceManager describes it, read from its "key=value" lines.
    /// </summary>
    internal class LicenceFile
    {
        /// <summary>
        /// Anchored at both ends, so lowercase hex, extra characters or a different length fail.
        /// </summary>
        private static readonly Regex CodeFormat = new Regex("^[0-9A-F]{32}[0-9]{6}$");

        public int LicenceNo { get; private set; }

        public string LicenceCode { get; private set; }

        public DateTime ExpiryDate { get; private set; }

        public int Functionality { get; private set; }

        public List<DateTime> AccessDates { get; private set; }

        public Dictionary<string, DBLicenceSettings> Databases { get; private set; }

        public Dictionary<DatabaseType, string[]> Countries { get; private set; }

        /// <summary>
        /// The code is 32 uppercase hex characters followed by the licence number in 6 digits.
        /// </summary>
        public bool IsWellFormed
        {
            // Example: LicenceNo 1234 formats as "001234", so the code must end with those six
            // digits; zero or a negative number is rejected before the pattern is tried.
            get { return LicenceNo > 0 && LicenceCode != null && CodeFormat.IsMatch(LicenceCode) && LicenceCode.EndsWith(LicenceNo.ToString("D6")); }
        }

        public bool HasExpired
        {
            // Dates are parsed without a time part, so a licence whose expiry date is today is not
            // yet expired.
            get { return ExpiryDate < DateTime.Today; }
        }

        /// <summary>
        /// Reads the file; throws when it cannot be read or a value is missing or malformed.
        /// </summary>
        public static LicenceFile Read(string path)
        {
            var sections = ReadSections(File.ReadAllLines(path));
            // A repeated key in [Licence] makes ToDictionary throw; keys are looked up without
            // regard to case.
            var licence = Section(sections, "Licence").ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
            string value;
            // Indexing throws when LicenceNo, LicenceCode or ExpiryDate is absent; repeated
            // database codes or database types throw as well, and Enum.Parse rejects a type name
            // it does not know.
            return new LicenceFile
            {
                LicenceNo = int.Parse(licence["LicenceNo"], CultureInfo.InvariantCulture),
                LicenceCode = licence["LicenceCode"],
                ExpiryDate = ParseDate(licence["ExpiryDate"]),
                Functionality = licence.TryGetValue("Functionality", out value) ? int.Parse(value, CultureInfo.InvariantCulture) : 0,
                AccessDates = licence.TryGetValue("AccessDates", out value) ? List(value).Select(ParseDate).ToList() : new List<DateTime>(),
                Databases = Section(sections, "Databases").ToDictionary(p => p.Key, p => ParseDatabase(p.Key, List(p.Value)), StringComparer.OrdinalIgnoreCase),
                Countries = Section(sections, "Countries").ToDictionary(p => (DatabaseType)Enum.Parse(typeof(DatabaseType), p.Key, true), p => List(p.Value))
            };
        }

        /// <summary>
        /// The "key=value" lines of each "[section]"; lines before the first section belong to "".
        /// Blank lines and lines starting with ";" are skipped.
        /// </summary>
        public static Dictionary<string, List<KeyValuePair<string, string>>> ReadSections(IEnumerable<string> lines)
        {
            // Section names compare without case, so [licence] and [Licence] are one section.
            var sections = new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);
            // The unnamed section always exists, which lets LicenceManager's Answer index it
            // directly for a server reply that has no headers.
            var current = sections[string.Empty] = new List<KeyValuePair<string, string>>();
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // A repeated header starts a fresh list that replaces the earlier one, so only
                    // the last section of that name is kept.
                    current = sections[line.Substring(1, line.Length - 2).Trim()] = new List<KeyValuePair<string, string>>();
                    continue;
                }
                int equals = line.IndexOf('=');
                // Lines with no "=" or beginning with "=" have no key and are dropped; the value
                // keeps any further "=", e.g. "a=b=c" gives key a and value b=c.
                if (equals > 0)
                {
                    current.Add(new KeyValuePair<string, string>(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim()));
                }
            }
            return sections;
        }

        public static List<KeyValuePair<string, string>> Section(Dictionary<string, List<KeyValuePair<string, string>>> sections, string name)
        {
            List<KeyValuePair<string, string>> section;
            // An absent section reads as empty instead of failing.
            return sections.TryGetValue(name, out section) ? section : new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// The first list entry must be the expiry date; flags count wherever they appear, in any
        /// case. An empty value leaves no entry, and values[0] then throws.
        /// </summary>
        private static DBLicenceSettings ParseDatabase(string code, string[] values)
        {
            return new DBLicenceSettings
            {
                DBCode = code,
                ExpiryDate = ParseDate(values[0]),
                PublicIncentives = values.Contains("PublicIncentives", StringComparer.OrdinalIgnoreCase),
                DealerIncentives = values.Contains("DealerIncentives", StringComparer.OrdinalIgnoreCase),
                ColourAndTrim = values.Contains("ColourAndTrim", StringComparer.OrdinalIgnoreCase)
            };
        }

        private static DateTime ParseDate(string value)
        {
            // Only the exact form yyyy-MM-dd is accepted, whatever the machine's culture.
            return DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static string[] List(string value)
        {
            // Empty entries are removed before trimming, so "GB,,DE" gives GB and DE, while an
            // entry of only spaces becomes an empty string.
            return value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).ToArray();
        }
    }
}
