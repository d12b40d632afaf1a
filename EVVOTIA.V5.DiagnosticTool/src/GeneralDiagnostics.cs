using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using log4net;
using Microsoft.Win32;

namespace EVVOTIA.V5.DiagnosticTool
{
    /// <summary>
    /// Gathers machine-wide details into a "General" subfolder of the output directory and into the
    /// shared dictionary: memory, disks, page file, .NET, regional settings, Excel, the database
    /// server connection and this tool's own build. Call CreateDiagnosticFiles first, because it sets
    /// the target folder. WMI values that cannot be read are logged and left out.
    /// </summary>
    public class GeneralDiagnostics
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string _v5SupportDir = string.Empty;
        private string _generalSupportDir;

        public GeneralDiagnostics(string outputDir)
        {
            _v5SupportDir = outputDir;
        }

        /// <summary>
        /// Creates the "General" support folder and writes the names of the running processes into
        /// RunningProcesses.txt. Returns false when the list could not be read.
        /// </summary>
        public bool CreateDiagnosticFiles()
        {
            try
            {
                _generalSupportDir = _v5SupportDir + "\\General\\";

                if (Directory.Exists(_generalSupportDir))
                {
                    Utility.EmptyFolder(_generalSupportDir);
                }

                Directory.CreateDirectory(_generalSupportDir);
                File.WriteAllLines(_generalSupportDir + "RunningProcesses.txt", Utility.GetRunningProcess("SELECT Name FROM Win32_Process"));
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Running Processes - General", ex);
            }
            return false;
        }

        /// <summary>
        /// Helper function to collect the machine-wide values.
        /// </summary>
        /// <param name="diagnosticInfo"></param>
        public void ProcessDiagnosticFiles(IDictionary<string, object> diagnosticInfo)
        {
            // Each value is read on its own, so one failing query does not skip the others.
            AddValue(diagnosticInfo, "OSVersion", () => Environment.OSVersion.ToString() + (Environment.Is64BitOperatingSystem ? " x64" : " x86"));
            AddValue(diagnosticInfo, "PhysicalMemory", () => Utility.GetSystemPhysicalMemory("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem").ToString("0.00") + "GB");
            AddValue(diagnosticInfo, "DriveFreeSpace", () => Utility.GetPhysicalDriveFreeSpace("SELECT DeviceID, FreeSpace FROM Win32_LogicalDisk WHERE DriveType = 3"));
            AddValue(diagnosticInfo, "PageFile", () => Utility.GetSwapFileValues("SELECT * FROM Win32_PageFileUsage"));
            AddValue(diagnosticInfo, "DotNetVersions", () => Utility.GetdotNetVersions("SELECT Version FROM Win32_Product WHERE Name LIKE 'Microsoft .NET Framework%'"));
            GetRegionalSettings(diagnosticInfo);
            GetExcelDetails(diagnosticInfo);
            GetDBServerConnection(diagnosticInfo);
            AddValue(diagnosticInfo, "ToolVersion", () => Utility.GetMajorVersion(Assembly.GetExecutingAssembly().Location));
            AddValue(diagnosticInfo, "ToolBuildDate", () => Utility.GetLinkerTimestampUtc(Assembly.GetExecutingAssembly()).ToString());
        }

        private static void AddValue(IDictionary<string, object> diagnostic, string key, Func<object> getValue)
        {
            try
            {
                diagnostic.Add(key, getValue());
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failed to collect {0} - General", key), ex);
            }
        }

        private void GetRegionalSettings(IDictionary<string, object> diagnostic)
        {
            try
            {
                foreach (KeyValuePair<string, string> setting in Utility.GetRegionalsettings("SELECT * FROM Win32_OperatingSystem"))
                {
                    diagnostic.Add(setting.Key, setting.Value);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to collect Regional Settings - General", ex);
            }
        }

        private void GetExcelDetails(IDictionary<string, object> diagnostic)
        {
            try
            {
                // Excel registers its full path as the default value of its App Paths key. With
                // no Excel the value is null, and only the name is recorded, as "Not found".
                string excelPath = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\excel.exe", string.Empty, null);

                if (!File.Exists(excelPath))
                {
                    diagnostic.Add("ExcelName", "Not found");
                    return;
                }

                diagnostic.Add("ExcelName", Utility.GetExcelName(excelPath));
                diagnostic.Add("ExcelVersion", Utility.GetMajorVersion(excelPath));
                diagnostic.Add("ExcelBitness", Utility.GetFileBitnessFromPath(excelPath));
            }
            catch (Exception ex)
            {
                Log.Error("Failed to collect Excel details - General", ex);
            }
        }

        /// <summary>
        /// SERVERPATH reads "name,host,port/databases". The Data Update setting is tried first, then
        /// the Data Service one; without either nothing is recorded.
        /// </summary>
        private void GetDBServerConnection(IDictionary<string, object> diagnostic)
        {
            try
            {
                string serverPath = diagnostic.ContainsKey("DUDBServerPath") ? Utility.IsDataNull(diagnostic["DUDBServerPath"]) : string.Empty;

                if (serverPath.Length == 0 && diagnostic.ContainsKey("DBServerPath"))
                {
                    serverPath = Utility.IsDataNull(diagnostic["DBServerPath"]);
                }

                string[] server = serverPath.Split('/')[0].Split(',');

                if (server.Length > 2)
                {
                    diagnostic.Add("DBServerConnection", server[1].Trim() + ":" + server[2].Trim() + " " + Utility.GetTCPPing(server[1].Trim(), int.Parse(server[2])));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check the Database Server connection - General", ex);
            }
        }
    }
}
