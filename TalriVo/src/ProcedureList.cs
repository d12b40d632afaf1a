/*
 * Builds a sorted list of procedures from the user's "Procedures" settings. Each entry is filtered
 * by a visibility code and by whether its backing file exists. Entries are deduplicated by their
 * file and function pair, and a usage count is attached to each. Names can be translated through a
 * ProcedureManager that all instances share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Shared.Configuration.System.Procedure;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Styles;

namespace TalriVo
{
    internal class ProcedureList
    {
        private List<Procedure> procedures;
        /// <summary>
        /// Created by the first constructor call and then reused by every later instance.
        /// </summary>
        private static ProcedureManager _procedureManager = null;
        private static readonly IJATOSettingsProvider _evvotiaSettings = new EVVOTIASettingsProvider();

        public ProcedureList(bool dataInSheet, bool specsDB, string dbName)
        {
            if (_procedureManager == null)
                _procedureManager = new ProcedureManager();

            this.procedures = GetProcedures(dataInSheet, specsDB, dbName);
            // The order comes from Procedure's own comparison.
            this.procedures.Sort();
        }

        public List<Procedure> Procedures => this.procedures;
        public int Count => this.procedures.Count;
        public Procedure this[int idx] => this.procedures[idx];

        /// <summary>
        /// Linear scan that returns the first procedure whose Id matches exactly, or null when none
        /// does.
        /// </summary>
        public Procedure this[string id]
        {
            get
            {
                for (int c = 0; c < Count; c++)
                {
                    if (this[c].Id == id)
                        return this[c];
                }
                return null;
            }
        }

        private static List<Procedure> GetProcedures(bool dataInSheet, bool specsDB, string dbName)
        {
            List<Procedure> result = new List<Procedure>();
            List<string> lists = new List<string>();
            List<string> dbNames = new List<string>();
            // Comma-separated database names, which default to "HSCMT,SSCMT" when the setting is
            // absent.
            string dbNameList = _evvotiaSettings.Query<string>(SourceSettings.System, "Global Summary", "Databases", "HSCMT,SSCMT");
            if (dbNameList != null && dbNameList != "")
                dbNames = dbNameList.Split(',').ToList<string>();
            string dbPath = _evvotiaSettings.EvvotiaPath;
            if (!dbPath.EndsWith(@"\"))
                dbPath += @"\";
            dbPath += @"PROCS\";

            // Each character is an allowed visibility code for item[0]. For example, with data in
            // sheet, no specs DB and dbName "HSCMT" under the default list, the result is "3025".
            string visibility = "3";

            if (dataInSheet)
            {
                visibility += "0" + (specsDB ? "1" : "2") + (dbNames.Contains(dbName) ? "5" : "");
            }

            SortedList<string, string> procedures = _evvotiaSettings.QueryList(SourceSettings.User, "Procedures");
            SortedList<string, string> procsCount = _evvotiaSettings.QueryList(SourceSettings.System, "Procedures Count");

            System.Text.Encoding iso1252Encoding = System.Text.Encoding.GetEncoding(1252);
            System.Text.Encoding defaultEncoding = System.Text.Encoding.Default;

            foreach (string st in procedures.Keys)
            {
                string[] item = procedures[st].Split(',');
                // Code "4" entries apply only to databases whose name starts with "X", and those
                // entries are then handled as code "2".
                if (item[0] == "4")
                {
                    if (!dbName.StartsWith("X"))
                        continue;
                    item[0] = "2";
                }

                if (item[3] == "g_fnShowBuildToolbar" || item[3] == "g_fnShowUDVToolbar" || !visibility.Contains(item[0]))
                    continue;

                // An entry is kept if it has no file and its function starts with "G_FN", or if
                // its file exists under the PROCS folder. The Substring call runs only when the
                // file field is empty.
                if (!((item[2].Trim().Length == 0 && item[3].Trim().Substring(0, 4).ToUpper() == "G_FN") || System.IO.File.Exists(dbPath + item[2].Trim())))
                    continue;

                string desc = item[1].Trim();
                string src = item[2].Trim() + "," + item[3].Trim();
                // The "file,function" key keeps only the first entry for each source. Later
                // duplicates are deleted from the user settings.
                if (!lists.Contains(src))
                {
                    lists.Add(src);

                    // Encodes the text as code page 1252 and decodes the bytes with the system
                    // default encoding.
                    byte[] stBytes = iso1252Encoding.GetBytes(st);
                    char[] asciiChars = defaultEncoding.GetChars(stBytes);
                    string shownName = new string(asciiChars);

                    byte[] descBytes = iso1252Encoding.GetBytes(desc);
                    char[] otherchars = defaultEncoding.GetChars(descBytes);
                    string descr = new string(otherchars);

                    int count = 0;
                    // A missing or unparsable count leaves the value at 0.
                    if (procsCount.ContainsKey(src))
                        Int32.TryParse(procsCount[src], out count);

                    if (_procedureManager != null)
                        _procedureManager.GetProcedureTranslation(item[2].Trim(), item[3].Trim(), UISettings.ISOLanguage, ref shownName, ref descr);

                    result.Add(new Procedure(src, shownName, descr, count));
                }
                else
                {
                    // Eliminates from cache if already in procedure list
                    _evvotiaSettings.Set<string>(SourceSettings.User, "Procedures", st, null);
                }
            }
            return result;
        }

    }
}
