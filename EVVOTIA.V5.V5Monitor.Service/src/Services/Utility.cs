/*
 * Reads the Windows process list through WMI to find the user who owns the first explorer.exe
 * process found, and to report whether any excel.exe process was started by something other than
 * the explorer.exe process it recorded. The two static methods run separate queries and share no
 * state. Under Mono both skip WMI and return an empty name or false.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace EVVOTIA.V5.V5Monitor.Service.Services
{
    public class Utility
    {
        #region Variable(s)
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
        #region Function(s)
        /// <summary>
        ///This function returns logged in user
        /// </summary>        
        internal static string GetUsername()
        {
            string username = string.Empty;
            // Mono has no WMI: no explorer.exe is found, so no user is logged in.
            if (Type.GetType("Mono.Runtime") != null) return username;
            SelectQuery query = new SelectQuery("Select * from Win32_Process");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementObject process in searcher.Get())
                {
                    if (process["ExecutablePath"] != null &&
                        string.Equals(Path.GetFileName(process["ExecutablePath"].ToString()), "explorer.exe",
                            StringComparison.OrdinalIgnoreCase))
                    {
                        // GetOwner fills this array in place, with the owner's user name at index
                        // 0 and the domain at index 1; only the user name is returned.
                        string[] argList = new string[2];
                        process.InvokeMethod("GetOwner", argList);

                        username = argList[0];
                        return username;
                    }
                }
            }
            // Reached when no process with a readable executable path is named explorer.exe, so
            // the name stays empty.
            return username;
        }

        /// <summary>
        ///This function returns whether V5 processes are running or not.
        /// </summary>        
        internal static bool CheckForV5Processes()
        {
            bool v5ProcessesAreRunning = false;
            string loggedInProcessId = string.Empty;
            // Maps parent process id to Excel process id, so several Excel processes with the same
            // parent keep only the last one seen.
            IDictionary<string, string> excelProcesses = new Dictionary<string, string>();
            if (Type.GetType("Mono.Runtime") != null) return v5ProcessesAreRunning; // no WMI, no explorer.exe

            SelectQuery query = new SelectQuery("Select * from Win32_Process");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            {

                foreach (ManagementObject process in searcher.Get())
                {
                    if (process["ExecutablePath"] != null)
                    {
                        string fileName = Path.GetFileName(process["ExecutablePath"].ToString());

                        // If several explorer.exe processes exist, each one overwrites the id, so
                        // the last one enumerated is the one compared.
                        if (string.Equals(fileName, "explorer.exe", StringComparison.OrdinalIgnoreCase))
                        {
                            // get process id
                            loggedInProcessId = process["ProcessId"].ToString();
                        }
                        else if (string.Equals(fileName, "excel.exe", StringComparison.OrdinalIgnoreCase))
                        {
                            excelProcesses[process["ParentProcessId"].ToString()] = process["ProcessId"].ToString();
                        }
                    }
                }
            }

            // With no explorer.exe found, Excel processes are ignored and the result stays false.
            if(!string.IsNullOrEmpty(loggedInProcessId))
            {
                foreach (var item in excelProcesses)
                {
                    // If the explorer id is 1200, an Excel process whose parent is 1200 is
                    // skipped, while one whose parent is 800 sets true and ends the loop.
                    if (item.Key != loggedInProcessId)
                    {
                        v5ProcessesAreRunning = true;
                        break;
                    }
                }
            }

            return v5ProcessesAreRunning;
        }

        #endregion
    }
}
