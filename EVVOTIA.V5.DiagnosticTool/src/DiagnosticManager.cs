/*
 * Runs the whole V5 diagnostic collection. It prepares a fresh support folder, runs each
 * component's diagnostics in a fixed order into one shared dictionary, writes log files from that
 * dictionary, and zips the folder. For most components, the result of CreateSupportFolder decides
 * whether ProcessDiagnosticFiles runs, and that result is kept in the Is...Exists flags. The data
 * update step runs regardless. The zip is built one level above the support folder and then moved
 * into it. The method returns the zip's file name, or an empty string on any failure.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace EVVOTIA.V5.DiagnosticTool
{
    public class DiagnosticManager
    {
        private readonly string _v5SupportDir;
        private CancellationToken _cancellationToken;

        /// <summary>
        /// Shared by every component and by the log writers. Nothing in this class clears it, so a
        /// second run on one instance starts with the first run's entries.
        /// </summary>
        private Dictionary<string, object> _diagnosticInfoList = new Dictionary<string, object>();

        private bool _isV5DirExists;
        private bool _isV5DUClientExists;
        private bool _isV5DUServerExists;
        private bool _isV5DSExists;
        private bool _isV5SharedExists;
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Uses a caller-chosen support directory instead of the default under the user's documents
        /// folder.
        /// </summary>
        public DiagnosticManager(string v5SupportDir, CancellationToken token)
        {
            _v5SupportDir = v5SupportDir;
            _cancellationToken = token;
        }

        public DiagnosticManager()
        {
            // Default location: the user's documents folder, then EVVOTIA\V5Support.
            _v5SupportDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\EVVOTIA\\V5Support";
            _cancellationToken = default(CancellationToken);
        }

        public string V5SupportDir
        {
            get { return _v5SupportDir; }
        }

        public bool IsV5DirExists
        {
            get { return _isV5DirExists; }
            set { _isV5DirExists = value; }
        }

        public bool IsV5DUClientExists
        {
            get { return _isV5DUClientExists; }
            set { _isV5DUClientExists = value; }
        }

        public bool IsV5DUServerExists
        {
            get { return _isV5DUServerExists; }
            set { _isV5DUServerExists = value; }
        }

        public bool IsV5DSExists
        {
            get { return _isV5DSExists; }
            set { _isV5DSExists = value; }
        }

        public bool IsV5SharedExists
        {
            get { return _isV5SharedExists; }
            set { _isV5SharedExists = value; }
        }

        public string ProcessDiagnosticFiles()
        {
            Log.Info("V5 Diagnostics successfully initialised.");
            try
            {
                Log.Info("Deleting old V5 Support folders and creating new Folders.");
                // Must come first, because each component creates its own subfolder under this
                // root.
                CreateRootSupportFolder();
                V5SharedDiagnostics v5Shared = new V5SharedDiagnostics(_v5SupportDir);
                IsV5SharedExists = v5Shared.CreateSupportFolder();

                if (IsV5SharedExists)
                {
                    Log.Info("V5 Shared Diagnostics successfully initialised.");
                    v5Shared.ProcessDiagnosticFiles(_diagnosticInfoList);
                    Log.Info("V5 Shared Diagnostics successfully completed.");
                }

                V5ClientDiagnostics v5Client = new V5ClientDiagnostics(_v5SupportDir);
                // IsV5DirExists records the result of the client diagnostics folder step.
                _isV5DirExists = v5Client.CreateSupportFolder();
                if (_isV5DirExists)
                {
                    Log.Info("V5 Client Diagnostics successfully initialised.");
                    v5Client.ProcessDiagnosticFiles(_diagnosticInfoList);
                    Log.Info("V5 Client Diagnostics successfully completed.");
                }

                DataUpdateDiagnostics dataUpdate = new DataUpdateDiagnostics(_v5SupportDir);
                // The return value is not used. The two data update flags are read from its
                // properties instead.
                dataUpdate.CreateSupportFolder();
                _isV5DUClientExists = dataUpdate.IsV5DUClientExists;
                _isV5DUServerExists = dataUpdate.IsV5DUServerExists;
                Log.Info("V5 Data Update Diagnostics successfully initialised.");
                // Runs unconditionally, unlike the other components.
                dataUpdate.ProcessDiagnosticFiles(_diagnosticInfoList);
                Log.Info("V5 Data Update Diagnostics successfully completed.");

                DataServiceDiagnostics dataService = new DataServiceDiagnostics(_v5SupportDir);
                _isV5DSExists = dataService.CreateSupportFolder();
                if (_isV5DSExists)
                {
                    Log.Info("V5 Data Service Diagnostics successfully initialised.");
                    dataService.ProcessDiagnosticFiles(_diagnosticInfoList);
                    Log.Info("V5 Data Service Diagnostics successfully completed.");
                }

                Log.Info("V5 General Diagnostics successfully initialised.");
                GeneralDiagnostics generalDiag = new GeneralDiagnostics(_v5SupportDir);
                // The general files are created before they are processed.
                generalDiag.CreateDiagnosticFiles();
                generalDiag.ProcessDiagnosticFiles(_diagnosticInfoList);

                Log.Info("V5 Log Generator successfully completed.");
                Log.Info("V5 General Diagnostics successfully initialised.");

                LogGenerator logGen = new LogGenerator(_v5SupportDir);
                // The logs are written after every component has run, so they see every collected
                // key.
                logGen.WriteLog("FileList", _diagnosticInfoList, ".txt");
                logGen.WriteLog("V5QuickDiagFile", _diagnosticInfoList, ".txt");
                logGen.WriteLog("Audit", _diagnosticInfoList, ".csv");
                Log.Info("V5 Log Generator successfully completed.");

                Log.Info("V5 Diagnostics zip folder creation started.");
                // The zip name is derived from the collected dictionary contents.
                string zipFolderName = Utility.GenerateZipFilename(_diagnosticInfoList);

                // This is the parent of the support folder; for the default,
                // "<documents>\EVVOTIA\V5Support\..\" resolves to "<documents>\EVVOTIA\". Writing
                // the archive there keeps it out of the folder being archived.
                string desktopPath = _v5SupportDir + "\\..\\";
                // The move target is the support folder in use, the default one or the one passed
                // to the constructor.
                string finalpathofFoldername = _v5SupportDir + "\\";
                Utility.ArchiveFolder(_v5SupportDir, desktopPath + zipFolderName);
                Log.Info("V5 Diagnostics zip folder created.");

                // The archive is moved into the support folder only if it was actually created.
                if (File.Exists(desktopPath + zipFolderName))
                {
                    File.Move(desktopPath + zipFolderName, finalpathofFoldername + zipFolderName);
                }
                Log.Info("V5 Diagnostics successfully Completed.");

                // Only the file name is returned. The zip itself now sits inside V5SupportDir.
                return zipFolderName;
            }
            catch (Exception e)
            {
                Log.Error("Failed to Process V5 Diagnostic Files.", e);
                // Any failure gives an empty name. Folders and files created before the failure
                // are left in place.
                return "";
            }
        }

        /// <summary>
        /// An existing root is emptied rather than deleted. CreateDirectory then makes sure it and
        /// any missing parents exist.
        /// </summary>
        private void CreateRootSupportFolder()
        {
            if (Directory.Exists(_v5SupportDir))
            {
                Utility.EmptyFolder(_v5SupportDir);
            }

            System.IO.Directory.CreateDirectory(_v5SupportDir);
        }

        /// <summary>
        /// The recursive delete also removes the zip, because ProcessDiagnosticFiles moves it
        /// inside this folder.
        /// </summary>
        public void DeleteRootSupportFolder()
        {
            if (System.IO.Directory.Exists(_v5SupportDir))
            {
                System.IO.Directory.Delete(_v5SupportDir, true);
            }
        }
    }
}
