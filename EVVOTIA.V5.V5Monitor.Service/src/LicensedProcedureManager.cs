/*
 * Queries a licence service for the procedures licensed to a licence number and code, stores the
 * resulting Procedure list in the static ProcedureManager.LicensedProcedures, and then walks that
 * list to download, install or remove each procedure through LicensedProcedureService. For each
 * non-null procedure it decides whether the zip must be fetched again by comparing the remote file
 * date with the local zip. It picks a display title from a translated INI entry and rewrites the
 * matching entries in the Procedures section of the LLPLicense settings. The shared list must be
 * set before LicensedProcedureService.DownloadAndInstallProcedure runs, because that method looks
 * procedures up there by Id.
 */
using EVVOTIA.V5.Shared.Configuration.System.Procedure;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.V5Monitor.Shared;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.XPath;

namespace EVVOTIA.V5.V5Monitor.Service
{
    public class LicensedProcedureManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Fallback endpoint used when the EVVOTIADocService app setting is missing or empty.
        /// </summary>
        private const string EVVOTIADocService = "https://clientdocuments.example/DocService/DocService.svc";
        /// <summary>
        /// Reads the static ProcedureManager.LicensedProcedures, which
        /// DownloadAndInstallLicensedProcedure replaces on each run that reaches the service.
        /// </summary>
        public IEnumerable<Procedure> Procedures
        {
            get => ProcedureManager.LicensedProcedures;
        }

        /// <summary>
        /// Created anew on each run that passes the input checks, and the same instance is handed
        /// to LicensedProcedureService.
        /// </summary>
        private ILicenceService _licenceService;
        // Connected until the doc service is asked and fails: without a V5 client nothing is asked.
        private bool _connectedToDocService = true;
        public bool ConnectedToDocService
        {
            get => _connectedToDocService;
        }

        /// <summary>
        /// Method to download  procedure(s) for the given license number.
        /// </summary>
        /// <param name="licenceNumber"></param>
        /// <param name="licenceCode"></param>
        public void DownloadAndInstallLicensedProcedure(string licenceNumber, string licenceCode)
        {
            Log.Info($"{nameof(LicensedProcedureManager)}::{nameof(DownloadAndInstallLicensedProcedure)} started.");
            string v5Version = V5Settings.V5Version;  //v5Version - ex. v22.02
            // Removes every "v" after lowercasing, so "V22.02" becomes "22.02". This string is
            // later given to LicensedProcedureService.V5Version for downloads, and an empty result
            // ends the method without contacting anything.
            v5Version = v5Version.ToLower().Replace("v", string.Empty);  // removing v from v22.02
            if (!string.IsNullOrEmpty(v5Version))
            {
                string evvotiaDocService = string.IsNullOrEmpty(ConfigurationManager.AppSettings["EVVOTIADocService"]) ?
                    EVVOTIADocService : ConfigurationManager.AppSettings["EVVOTIADocService"];
                // Keeps only the digits of the licence number, so "AB-0123" gives 123 and leading
                // zeros are lost.
                int licenceNo = int.Parse(string.Join("", licenceNumber.ToCharArray().Where(Char.IsDigit)));
                Log.DebugFormat($"{nameof(LicensedProcedureManager)}::{nameof(licenceNo)} - {licenceNo.ToString()}.");
                // When any of the three values is unusable, the method ends without changing
                // ProcedureManager.LicensedProcedures or ConnectedToDocService.
                if (licenceNo > 0 && !String.IsNullOrEmpty(licenceCode) && !String.IsNullOrEmpty(evvotiaDocService))
                {
                    _licenceService = new LicenceService(licenceNo, licenceCode, evvotiaDocService);
                    if (_licenceService != null)
                    {
                        Log.Info($"{nameof(LicensedProcedureManager)}::{nameof(_licenceService.GetLicensedProcedures)} started.");
                        // Blocks on the async call. ConnectedToDocService is copied only after it
                        // completes, so it reflects this query.
                        var licensedProcedures = _licenceService.GetLicensedProcedures().Result;
                        _connectedToDocService = _licenceService.ConnectedToDocService;
                        Log.Info($"{nameof(LicensedProcedureManager)}::{nameof(_licenceService.GetLicensedProcedures)} completed.");

                        //updating procedures with files dates
                        if (licensedProcedures != null)
                        {
                            
                            //get file dates and manufacturer for each licensed procedure
                            List<Tuple<string, DateTime?, DateTime?>> procInfo = new List<Tuple<string, DateTime?, DateTime?>>();
                            // Only licensed entries get dates, and entries whose info comes back
                            // null are skipped. Each tuple holds the file name and then the two
                            // dates, and LicensedProcedureService.GetLicensedProcedures matches
                            // them back by FileName.
                            foreach (var proc in licensedProcedures.Where(p => p.Licensed))
                            {
                                var result=_licenceService.GetProcedureInfo(proc.Name).Result;
                                if (result != null)
                                {
                                    var pair = new Tuple<string, DateTime?, DateTime?>(proc.FileName, result.Item1, result.Item2);
                                    procInfo.Add(pair);
                                }
                            }
                           
                            // Replacing the shared list makes both Procedures and
                            // LicensedProcedureService.DownloadAndInstallProcedure see the new
                            // set.
                            ProcedureManager.LicensedProcedures = LicensedProcedureService.GetLicensedProcedures(licensedProcedures, procInfo);
                        }
                        else
                        {
                            // A null list makes the Procedures check below end the run.
                            ProcedureManager.LicensedProcedures = null;
                        }

                        

                        //get service to download licensed procedures
                        LicensedProcedureService licProcedureService = new LicensedProcedureService(_licenceService);
                        //iterate through each procedure and install/uninstall it.
                        if (Procedures == null || !Procedures.Any())
                        {
                            Log.Error("No licensed procedures");
                            return;
                        }

                        // Uses the same setting name and default folder as
                        // LicensedProcedureService.DownloadAndInstallProcedure, so both work on
                        // the same zips.
                        string downloadPath = LicenceService.DownloadPath("licensedProceduresPath", @"%ALLUSERSPROFILE%\EVVOTIA\V5\LicensedProcedures");
                        //get the destination path for licensedProcedures. 
                        if (String.IsNullOrEmpty(downloadPath))
                        {
                            Log.Error("Unable to get licensed procedures download path.");
                            return;
                        }
                        // Read once per run. It is empty when no user name or USER.INI is found.
                        var userUILanguage = LicensedProcedureService.GetUserUILanguage();
                        foreach (var proc in Procedures)
                        {
                            if (proc != null)
                            {                            
                                Log.InfoFormat("LicensedProcedureManager::DownloadAndInstallLicensedProcedure for procedure {0} started.", proc.Title);
                                //setting v5 version in the service
                                LicensedProcedureService.V5Version = v5Version;
                                // Stays true unless the comparison below runs. A null remote date,
                                // a missing local zip or an unlicensed procedure all keep it true.
                                bool downLoad = true;
                                //if file is not there or lower. get the proc modified
                                DateTime? procModified = _licenceService.GetProcedureFileDate($"{proc.Procname}.zip").Result;
                                if (procModified != null)
                                {
                                    var destLocalProcCompressed = Path.Combine(downloadPath, $"{proc.Procname}.zip");
                                        // Example: a remote date later than the zip's
                                        // LastWriteTime with no write lock gives true. An equal or
                                        // older remote date, or a locked zip, gives false and
                                        // keeps the current zip.
                                        if (File.Exists(destLocalProcCompressed) && proc.Licensed)
                                        {
                                            //compare  downloaded procedures date and installed procedure
                                            var localProcFI = new FileInfo(destLocalProcCompressed);
                                            //v5 may be reading zip file. so cannot read
                                            var isFileLocked = licProcedureService.IsFileLocked(destLocalProcCompressed, FileAccess.Write);
                                            Log.InfoFormat("Procedure {0}: installed file date: {1}; download file date {2}; {3}.", $"{proc.Procname}.zip", localProcFI.ToString(), procModified.ToString(), isFileLocked ? "file is locked" : "file is not locked");
                                            
                                            //newer version in server.
                                            downLoad = procModified > localProcFI.LastWriteTime && !isFileLocked;
                                        }
                                     
                                }
                                 // Used as the title when no translated entry is returned.
                                 string translation = proc.Title;
                                    string evvotiaInitEntryTranslation = string.Empty;
                                if (proc.Licensed)
                                {
                                    evvotiaInitEntryTranslation = _licenceService.GetProcedureINITranslation(proc.File, proc.Function, userUILanguage).Result;
                                    if (!string.IsNullOrEmpty(evvotiaInitEntryTranslation))
                                    {
                                        // The entry has the form key=value, and its key becomes
                                        // the title: "Title=x" gives "Title". The whole entry is
                                        // kept for the INI update below.
                                        var Split = evvotiaInitEntryTranslation.Split('=');
                                        translation = Split[0];
                                    }
                                    else
                                    {
                                        // Falls back to the entry sent with the procedure list, so
                                        // the settings are still rewritten.
                                        evvotiaInitEntryTranslation = proc.evvotiaINIEntry;
                                    }
                                    
                                }
                                // The download flag only takes effect inside the call when the
                                // stored Procedure is licensed.
                                licProcedureService.DownloadAndInstallProcedure(proc.Id, translation, proc.Licensed, downLoad);

                                // Removing the zip of an unlicensed procedure means a later
                                // licence finds no local zip and downloads it again. A delete
                                // error is logged and the loop continues.
                                if (!proc.Licensed)
                                {
                                    try
                                    {
                                        if (File.Exists(Path.Combine(downloadPath, $"{proc.Procname}.zip")))
                                        {
                                            File.Delete(Path.Combine(downloadPath, $"{proc.Procname}.zip"));
                                            Log.InfoFormat("Deleted the file {0}.", Path.Combine(downloadPath, $"{proc.Procname}.zip"));
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Log.ErrorFormat("Unable to delete the file {0}.", Path.Combine(downloadPath, $"{proc.Procname}.zip"), e);
                                    }
                                }

                                // Stays empty for unlicensed procedures, so their settings entries
                                // are left untouched.
                                if (!string.IsNullOrEmpty(evvotiaInitEntryTranslation))
                                {
                                    // Clears every entry whose value ends in ",File,Function"
                                    // before adding the fresh one, so a renamed key does not leave
                                    // a second entry.
                                    RemoveJATOINIEntry(proc.File + "," + proc.Function);

                                    if (proc.Licensed)
                                    {
                                        AddJATOINIEntry(evvotiaInitEntryTranslation);
                                    }
                                }

                                Log.InfoFormat("LicensedProcedureManager::DownloadAndInstallLicensedProcedure for procedure {0} completed.", proc.Title);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits at '=' and writes the second part under the first in the Procedures section, so
        /// "a=b=c" stores "b" under "a". An entry without '=' fails on the index, and the catch
        /// only logs it.
        /// </summary>
        private void AddJATOINIEntry(string evvotiaINIEntry)
        {
            try
            {
                if (!string.IsNullOrEmpty(evvotiaINIEntry))
                {
                    var evvotiaINIEntrySplit = evvotiaINIEntry.Split('=');
                    EVVOTIASettingsProvider evvotiaSettingsProvider = new EVVOTIASettingsProvider();
                    evvotiaSettingsProvider.Set(SourceSettings.LLPLicense, "Procedures", evvotiaINIEntrySplit[0], evvotiaINIEntrySplit[1]);
                    Log.InfoFormat("Added JATOINIEntry: {0}", evvotiaINIEntry);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error in AddJATOINIEntry", ex);
            }
        }

        /// <summary>
        /// Matches by value suffix, not by key. Every Procedures entry whose value ends with "," +
        /// procId is set to null, so "f.dll,Run" matches a value "x,f.dll,Run". Errors are logged,
        /// not thrown.
        /// </summary>
        private void RemoveJATOINIEntry(string procId)
        {
            try
            {
                if (!string.IsNullOrEmpty(procId))
                {
                    EVVOTIASettingsProvider evvotiaSettingsProvider = new EVVOTIASettingsProvider();
                    var list = evvotiaSettingsProvider.QueryList(SourceSettings.LLPLicense, "Procedures");
                    var keys = list.Where(p => p.Value.EndsWith("," + procId)).ToList();
                    foreach (var item in keys)
                    {
                        evvotiaSettingsProvider.Set<string>(SourceSettings.LLPLicense, "Procedures", item.Key, null);
                        Log.InfoFormat("Removed JATOINIEntry: {0}", item.Key);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error in RemoveJATOINIEntry", ex);
            }
        }
    }
}
