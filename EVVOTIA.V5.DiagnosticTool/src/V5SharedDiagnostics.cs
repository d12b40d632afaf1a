/*
 * Collects shared V5 files into a V5_Shared folder under the output root. It takes .ini and
 * .config files from the V5 Monitor folder under the 32-bit common program files, shared .ini
 * files from the all-users profile, and log files. CreateSupportFolder has to run before
 * ProcessDiagnosticFiles, since it sets the target folder; the dictionary passed to
 * ProcessDiagnosticFiles is left untouched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using log4net;

namespace EVVOTIA.V5.DiagnosticTool
{
    public class V5SharedDiagnostics
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string _v5MonitorDir;
        private string _v5SharedSupportDir;

        public string V5SharedSupportDir
        {
            get { return _v5SharedSupportDir; }
            set { _v5SharedSupportDir = value; }
        }

        private string _v5SupportDir = string.Empty;

        public V5SharedDiagnostics(string outputDir)
        {
            _v5SupportDir = outputDir;
            // CommonProgramFiles(x86) is defined only on 64-bit Windows; elsewhere the variable
            // text stays unexpanded and the path will not exist.
            _v5MonitorDir = Environment.ExpandEnvironmentVariables(@"%COMMONPROGRAMFILES(x86)%") + @"\EVVOTIA\V5 Monitor";

        }

        /// <summary>
        /// This is common among all, but added here just to specify the ONLY need of this is to create a directory.
        /// </summary>
        public bool CreateSupportFolder()
        {
            bool returnValue = false;
            // Returns true unless an exception escapes; existing output is passed to
            // Utility.EmptyFolder first.
            _v5SharedSupportDir = _v5SupportDir + "\\V5_Shared\\";

            if (Directory.Exists(_v5SharedSupportDir))
            {
                Utility.EmptyFolder(_v5SharedSupportDir);
            }

            Directory.CreateDirectory(_v5SharedSupportDir);
            returnValue = true;
            return returnValue;
        }

        /// <summary>
        /// Helper function to process v5 monitor info.
        /// </summary>
        /// <param name="diagnosticInfo"></param>
        public void ProcessDiagnosticFiles(IDictionary<string, object> diagnosticInfo)
        {
            this.GetDiagnosticsFiles();
            this.GetLogFilesListing();
        }

        private void GetDiagnosticsFiles()
        {
            try
            {
                // One try block covers all three copies, so a failure in the monitor folder skips
                // the shared V5 ini files.
                Utility.CopyFilesWithSpecificFormat(_v5MonitorDir, _v5SharedSupportDir, "*.ini");
                Utility.CopyFilesWithSpecificFormat(_v5MonitorDir, _v5SharedSupportDir, "*.config");

                //copy the shared V5 ini files.
                Directory.CreateDirectory(_v5SharedSupportDir + "\\V5");
                Utility.CopyFilesWithSpecificFormat(Environment.ExpandEnvironmentVariables(@"%ALLUSERSPROFILE%") + "\\EVVOTIA\\V5\\", _v5SharedSupportDir + "\\V5\\", "*.ini");
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get - V5 Shared diagnostics Files", ex);
            }
        }

        private void GetLogFilesListing()
        {
            try
            {
                Directory.CreateDirectory(_v5SharedSupportDir + "\\LOGS");
                Utility.CopyFilesWithSpecificFormat(Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + "\\EVVOTIA\\V5 Shared\\Logs", _v5SharedSupportDir + "\\LOGS\\", "*.*");
                // Only .log files are taken from the all-users folder, while the local app data
                // folder gives every file.
                Utility.CopyFilesWithSpecificFormat(Environment.ExpandEnvironmentVariables("%ALLUSERSPROFILE%") + "\\EVVOTIA\\LOGS", _v5SharedSupportDir + "\\LOGS\\", "*.log");
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Directory Listing - V5 Shared Log Files", ex);
            }
        }
    }
}
