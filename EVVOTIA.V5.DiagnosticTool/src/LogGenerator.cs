using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;

namespace EVVOTIA.V5.DiagnosticTool
{
    /// <summary>
    /// Writes the reports of a run into the root of the output directory from the finished
    /// diagnostics dictionary.
    /// </summary>
    public class LogGenerator
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string _v5SupportDir = string.Empty;

        public LogGenerator(string outputDir)
        {
            _v5SupportDir = outputDir;
        }

        /// <summary>
        /// Writes fileName + extension. "FileList" holds every directory listing, a line with the
        /// key and then one tab-separated row per file (name, date, size, version). Any other
        /// report holds the single values in dictionary order, as "key: value" lines, or as
        /// "Key,Value" rows when the extension is ".csv". Lists of names are joined with ", ".
        /// </summary>
        public void WriteLog(string fileName, IDictionary<string, object> diagnosticInfo, string extension)
        {
            try
            {
                bool isCsv = extension == ".csv";
                StringBuilder report = new StringBuilder();
                report.AppendLine(isCsv ? "Key,Value" : fileName + " " + DateTime.Now.ToString());

                foreach (KeyValuePair<string, object> item in diagnosticInfo)
                {
                    List<FileInfo> files = item.Value as List<FileInfo>;

                    if (fileName == "FileList")
                    {
                        if (files == null)
                        {
                            continue;
                        }

                        report.AppendLine(item.Key);
                        foreach (FileInfo file in files)
                        {
                            report.AppendLine("\t" + file.name + "\t" + file.datelastmodified + "\t" + file.size + "\t" + file.version);
                        }
                    }
                    else if (files == null)
                    {
                        string value = item.Value is IEnumerable<string> ? string.Join(", ", (IEnumerable<string>)item.Value) : Utility.IsDataNull(item.Value);
                        // CSV fields are quoted, with inner quotes doubled, since values hold
                        // commas and line breaks.
                        report.AppendLine(isCsv ? "\"" + item.Key + "\",\"" + value.Replace("\"", "\"\"") + "\"" : item.Key + ": " + value);
                    }
                }

                File.WriteAllText(_v5SupportDir + "\\" + fileName + extension, report.ToString());
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failed to write {0}{1}", fileName, extension), ex);
            }
        }
    }
}
