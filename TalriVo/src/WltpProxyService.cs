/*
 * Brings vehicles in a query result up to date with WLTP data through a plug-in data provider, and
 * records a text note for each vehicle or for the grid as a whole. RefreshWLTPData is the entry
 * point. It first checks access (ValidateWltpAccess), then downloads or replaces the plug-in
 * assembly if the remote copy is newer (UpdateWLTPComponent, DownloadAndInstallWLTP). It then
 * loads the provider and runs RefreshData, which fetches the data, applies it and turns the
 * outcome into notes. Errors raised by the provider flow through ProcessWLTPResponseCode into the
 * same note dictionary. Several fields are static, so the licence service, the loaded provider and
 * the update check are shared by every instance in the process.
 */
using EVVOTIA.Shared.DataProvider;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.Messaging;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.Styles.ViewModel;
using EVVOTIA.V5.V5Monitor.Shared;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using static EVVOTIA.V5.Core.Api.NativeMethods;

namespace TalriVo
{
    /// <summary>
    /// WLTP proxy service that allow to integrate WLTP data extensionDataProvider
    /// </summary>
    public class WltpProxyService
    {
        /// <summary>
        /// log4net system logging instance
        /// </summary>
        static readonly ILog _Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so each new instance replaces the service used by all instances; the constructor
        /// assigns it.
        /// </summary>
        static ILicenceService _licensedProcedureService = null;
        /// <summary>
        /// EVVOTIA Settings
        /// </summary>
        static readonly IJATOSettingsProvider _settings = new EVVOTIASettingsProvider();
        /// <summary>
        /// Loaded once from the plug-in assembly and reused for later calls; it stays null until
        /// the assembly exists and RefreshWLTPData loads it.
        /// </summary>
        static IDataProvider _wltpDataProvider = null;
        /// <summary>
        /// WLTP client assembly file name
        /// </summary>
        const string _wltpAssembly = "EVVOTIA.WLTP.Client.UI.dll";
        /// <summary>
        /// Once set, UpdateWLTPComponent skips every later update check for the rest of the
        /// process, whether the update succeeded, failed or was skipped because the file was
        /// locked.
        /// </summary>
        static bool _checkWLTPForDownloadAndInstall = false;
        /// <summary>
        /// Key in _vehicleComments for the note that belongs to no vehicle; vehicle notes are keyed
        /// by vehicle index.
        /// </summary>
        const int GENERALNOTIFICATIONID = 0;

        /// <summary>
        /// Notification text identifiers, resolved through NotificationManager and sent to the
        /// monitor client; their meaning lives in the notification texts, not here.
        /// </summary>
        private const int KeyWLTPLicenceLookupFailed = 61071;
        private const int KeyWLTPAccessTokenFail = 61075;
        private const int KeyWLTPComponentMissing = 61076;
        private const int KeyWLTPDownloadFail = 61077;
        private const int KeyWLTPInstallFail = 61078;
        private const int KeyWLTPDownloadStart = 61079;
        private const int KeyWLTPInstallStart = 61080;
        private const int KeyDataUnchanged = 61081;
        private const int KeyWLTPNoResult = 61082;
        private const int KeyErrorRetrievingWLTP = 61083;
        private const int KeyWLTPInUse = 61084;
        private const int KeyBuildDataUnchanged = 61112;
        private const int KeyWLTPUpdated = 61114;
        private const int KeyWLTPMissingLicence = 61116;
        private const int KeyWLTPConfirmationMessage = 61117;
        private const int KeyDocServiceCannotConnect = 61119;
        private const int KeyUpdatedTrimandColour = 61130;

        /// <summary>
        /// Controls waiting dialogs, the progress window and notification pop-ups; RefreshWLTPData
        /// may override it for each call.
        /// </summary>
        private bool _showUi;
        private Microsoft.Office.Interop.Excel.Application _applicationObject;
        private EVVOTIA.V5.Shared.Model.AccessInfo _accessWltp;
        private DocService.RemoteFile _remoteWltp;
        /// <summary>
        /// Vehicle indexes that got a 401 from the provider in the current RefreshData pass; filled
        /// by CheckForUnlicensedVehicle.
        /// </summary>
        private List<int> _unlicensedVehicle;
        /// <summary>
        /// Notes gathered during one refresh, keyed by vehicle index or GENERALNOTIFICATIONID;
        /// AddVehicleNote keeps the first note per key, while AddGeneralNote overwrites.
        /// </summary>
        private Dictionary<int, string> _vehicleComments;

        /// <summary>
        /// V5 Version
        /// </summary>
        string _v5Version = String.Empty;

        /// <summary>
        /// Initialises a new instance of the <see cref="WltpProxyService"/> class
        /// </summary>
        /// <param name="licensedProcedureService">Licensed service</param>
        /// <param name="applicationObject">The application object</param>
        /// <param name="v5Version">V5 version</param>
        /// <param name="showUi">If user interface should be displayed during processing</param>
        public WltpProxyService(ILicenceService licensedProcedureService, Microsoft.Office.Interop.Excel.Application applicationObject, string v5Version = null,  bool showUi = false)
        {
            // The licence service goes into a static field, so constructing another instance
            // changes the service for this one too.
            _showUi = showUi;
            _applicationObject = applicationObject;
            _licensedProcedureService = licensedProcedureService;
            _v5Version = v5Version;
            _unlicensedVehicle = new List<int>();
            _vehicleComments = new Dictionary<int, string>();
        }

        /// <summary>
        /// Check if WLTP Client ( UI ) component is present and running it for each vehicle within queryResult and vehicles
        /// </summary>
        /// <param name="queryResult">This contains resultant vehicles in a grid</param>
        /// <param name="vehicles">List of vehicles for this WLTP operation</param>
        /// <param name="showUi">Sepecify if the wltp client is shown to the user, if a value is parsed here this supersedes the value passed in the constructor</param>
        /// <returns>Return value indicates whether any vehicle as been updated by the WLTP software</returns>
        public bool RefreshWLTPData(IQueryResult queryResult, IEnumerable<IVehicle> vehicles, bool? showUi = null)
        {
            // Stays false when the inputs are empty or access validation fails; in that case only
            // the collected notes decide the return value.
            bool updated = false;

            // A null or empty input skips all work and returns false, because no notes can have
            // been gathered.
            if (queryResult != null && vehicles != null && vehicles.Any())
            {
                // A value passed here replaces the constructor's setting for this call and for
                // later calls on this instance.
                if (showUi.HasValue) { _showUi = (bool)showUi; }

                //reset container
                g_fnAddNote(GENERALNOTIFICATIONID, "");
                // The empty note sent under GENERALNOTIFICATIONID resets the container; clearing
                // the dictionary stops notes from an earlier call from being sent again.
                _vehicleComments.Clear();

                // On failure ValidateWltpAccess has already stored a general note, and that note
                // is still flushed by the loop below.
                if (ValidateWltpAccess())
                {
                    //Set WLTP data provider
                    var wltpAssemblyPath = Path.Combine(_settings.WLTPPath, _wltpAssembly);

                    //Update WLTP component and return if error iccurs (no need to proceed further)
                    if (!UpdateWLTPComponent(wltpAssemblyPath))
                        return false;

                    //it was null and the file now exist.
                    if (_wltpDataProvider == null)
                        _wltpDataProvider = ServiceLocator.GetInstance<IDataProvider>(wltpAssemblyPath);

                    // Only reached when the component is usable; RefreshData clears the notes
                    // again and rebuilds them from this run.
                    updated = RefreshData(queryResult, vehicles);
                }
                // Add vehicle notes to the container string
                foreach (var vehicleComment in _vehicleComments)
                {
                    // Each note goes out under its key, so the general note uses key 0 and vehicle
                    // notes use their vehicle index.
                    g_fnAddNote(vehicleComment.Key, vehicleComment.Value);
                }
            }
            // A run that changed no data but left notes still reports true, so the caller can
            // react to the notes.
            return (updated || _vehicleComments.Any());
        }

        public bool HasWLTPAccess
        {
            get
            {
                // Reflects the last ValidateWltpAccess call; it is false before any refresh and
                // after a failed access lookup.
                return (_remoteWltp != null);
            }
        }

        /// <summary>
        /// This adds a note not linked to a V5 vehicle.
        /// This is displayed in D7 of the grid
        /// </summary>
        /// <param name="textID">Notification text identifier</param>
        /// <param name="txtParams">Notification text parameters</param>
        private void AddGeneralNote(int textID, object[] txtParams)
        {
            // Formats the text in the current UI language and replaces any general note already
            // stored, so only the latest general message survives.
            NotificationManager nm = new NotificationManager();
            var txt = nm.GetNotificationText(textID, UISettings.ISOLanguage, txtParams);
            _vehicleComments[GENERALNOTIFICATIONID] = txt;
        }

        /// <summary>
        /// This adds text to a specific vehicle.
        /// </summary>
        /// <param name="index">Vehicle index</param>
        /// <param name="message">Note text</param>
        private void AddVehicleNote(int index, string message)
        {
            // First note wins: later notes for the same index are dropped. This order decides
            // which message a vehicle shows, for example an error from ProcessWLTPResponseCode
            // before the "updated" confirmation.
            if (!_vehicleComments.ContainsKey(index))
                _vehicleComments.Add(index, message);
        }

        /// <summary>
        /// Validates weather the wltp component can be accessed for wltp operation
        /// </summary>
        /// <returns>Return a value indicating validation result, true indicate wltp access is validated otherwise false</returns>
        private bool ValidateWltpAccess()
        {
            _Log.Info("Validating WLTP access...");

            // The dialog opened here must be closed on every path below, which is why each failure
            // branch that shows UI calls WaitingDialogHandler.Close.
            if (_showUi)
            {
                string waitingWindowTitle = LanguageManager.GetLanguageString("KeyPleaseWait_2");
                string waitingWindowText = LanguageManager.GetLanguageString("KeyConnectWLTP");
                WaitingDialogOptions opt = WaitingDialogOptions.GetForSimpleWaiting(waitingWindowTitle, waitingWindowText);
                WaitingDialogHandler.DisplaySimpleMessage(opt);
            }

            // Runs the access lookup on the thread pool and blocks until it finishes; the
            // RemoteFile it returns carries the Modified time that UpdateWLTPComponent compares
            // against the local assembly.
            _remoteWltp = Task.Run<DocService.RemoteFile>(() => _licensedProcedureService.CanAccessWLTP(_v5Version)).Result;


            // Checked after the access call. A failed connection is reported as a connection
            // problem rather than a licence problem, even though _remoteWltp is also null then.
            if (!_licensedProcedureService.ConnectedToDocService)
            {
                _Log.ErrorFormat("Unable to connect to doc service.");
                // Shows only the host of the endpoint in the note; if the endpoint string cannot
                // be parsed as a Uri, the raw string is shown instead.
                string url = string.Empty;
                try
                {
                    url = new Uri(_licensedProcedureService.ServiceEndPoint).Host;
                }
                catch
                {
                    url = _licensedProcedureService.ServiceEndPoint;
                }

                AddGeneralNote(KeyDocServiceCannotConnect, new[] { url });

                if (_showUi && _applicationObject != null)
                {
                    WaitingDialogHandler.Close();
                    StylesManager.ShowNotification<IntPtr>((IntPtr)_applicationObject.Hwnd, KeyDocServiceCannotConnect, new[] { url });
                    EVVOTIA.V5.V5Monitor.Shared.Client.Send(KeyDocServiceCannotConnect, new[] { url}, NotificationType.Info, NotificationSource.V5AddIn, "", _licensedProcedureService.LicenceNo);
                }

                return false;
            }

            // A connected service that returned no file means the licence lookup failed; the note
            // names the licence number.
            if (_remoteWltp == null)
            {
                _Log.ErrorFormat("The WLTP service could not be accessed.");

                AddGeneralNote(KeyWLTPLicenceLookupFailed, new object[] { _licensedProcedureService.LicenceNo });

                if (_showUi && _applicationObject != null)
                {
                    WaitingDialogHandler.Close();
                    StylesManager.ShowNotification<IntPtr>((IntPtr)_applicationObject.Hwnd, KeyWLTPLicenceLookupFailed, new object[] { _licensedProcedureService.LicenceNo });
                }

                return false;
            }

            // The token supplies the subscription key and contract id that RefreshData gives to
            // the provider; without it no request can be made.
            _accessWltp = _licensedProcedureService.GetWLTPToken(_v5Version).Result;
            if (_accessWltp == null)
            {
                _Log.Error("Failed to retrieve WLTP access token token.");
                AddGeneralNote(KeyWLTPAccessTokenFail, null);
                if (_showUi && _applicationObject != null)
                {
                    WaitingDialogHandler.Close();
                    StylesManager.ShowNotification<IntPtr>((IntPtr)_applicationObject.Hwnd, KeyWLTPAccessTokenFail);
                }
                return false;
            }

            // Success path: closes the waiting dialog opened at the top.
            if (_showUi)
            {
                WaitingDialogHandler.Close();
            }

            return true;
        }

        private bool UpdateWLTPComponent(string wltpAssemblyPath)
        {
            // The static flag limits the check to the first successful update attempt in the
            // process; later calls use whatever assembly is on disk.
            if (!_checkWLTPForDownloadAndInstall)
            {
                // Tests whether the assembly can be opened for writing; a locked file cannot be
                // replaced while the plug-in is loaded.
                bool keepExisting = FileIsLocked(wltpAssemblyPath, FileAccess.Write);

                //check if component need to be downloaded if non exist or if it's a newer version
                if (!File.Exists(wltpAssemblyPath) || (_remoteWltp.Modified > new FileInfo(wltpAssemblyPath).LastWriteTime && !keepExisting))
                {
                    // Set before the attempt, so a failed download or install is not retried on
                    // later calls.
                    _checkWLTPForDownloadAndInstall = true;
                    // A null result (cancelled, or no newer file) is treated as success. Only an
                    // explicit false stops the refresh, because a half-installed component may be
                    // corrupt.
                    var success = DownloadAndInstallWLTP(_remoteWltp, wltpAssemblyPath);

                    //if there is a issue after attempting to update wltp component the file may get corrupted
                    //so stop next operation (no need to proceed further)
                    if (!success.GetValueOrDefault() && success.HasValue)
                        return false;

                }
                //notify if wltp component is in use (locked/won't allow installation)
                else if (_remoteWltp.Modified > new FileInfo(wltpAssemblyPath).LastWriteTime) //check if a newer version than what we have installed
                {
                    // Example: the remote file is newer but the local file is locked, so the first
                    // branch is skipped; the update is logged as skipped and not tried again.
                    if (keepExisting)
                    {
                        _checkWLTPForDownloadAndInstall = true;
                        _Log.Error("New WLTP component installation skipped as the current WLTP component is in use.");
                        EVVOTIA.V5.V5Monitor.Shared.Client.Send(KeyWLTPInUse, null, NotificationType.Error, NotificationSource.V5AddIn);
                    }
                }
            }
            // True also covers a locked file that was left as it is, so the refresh goes on with
            // the installed version.
            return true;
        }

        private bool RefreshData(IQueryResult queryResult, IEnumerable<IVehicle> vehiclesForWLTP)
        {
            bool vehicleUpdated = false;
            // Both collections are rebuilt for this pass; CheckForUnlicensedVehicle fills
            // _unlicensedVehicle while GetDataAsync runs.
            _unlicensedVehicle.Clear();
            _vehicleComments.Clear();

            if (_wltpDataProvider != null)
            {
                // The same source is given to the progress window, so the user can cancel it, and
                // to GetDataAsync.
                var cancelTokenSource = new CancellationTokenSource();

                if (_showUi)
                {
                    string clientWindowTitle = LanguageManager.GetLanguageString("KeyRetrievingWLTPTaxData");
                    string clientWindowText = LanguageManager.GetLanguageString("KeyPrepRetrievingWLTPData");
                    WaitingDialogOptions opt = WaitingDialogOptions.GetForSimpleWaiting(clientWindowTitle, clientWindowText);
                    opt.Icon = WaitingIcon.ATIP;
                    StylesManager.StartProgressWindow(this, opt, cancelTokenSource);
                }
                // Credentials come from the token fetched in ValidateWltpAccess, so
                // ValidateWltpAccess must succeed before this method runs.
                _wltpDataProvider.SubscriptionKey = _accessWltp.SubscriptionKey;
                _wltpDataProvider.ContractId = _accessWltp.ContractID;

                // Read from the application settings under section WLTP; the defaults 10000 and 3
                // apply when the keys are absent, and both values go to GetDataAsync unchanged.
                int timeout = _settings.Query(SourceSettings.Application, "WLTP", "Timeout", 10000);
                int retry = _settings.Query(SourceSettings.Application, "WLTP", "Retry", 3);

                //Only WLTP built vehicles will be processed when specified in the address.ini
                bool builtOnly = _settings.Query(SourceSettings.Application, "WLTP", "ProcessBuiltVehiclesOnly", false);
                // When enabled, the input is reduced to the vehicles that pass the test below, and
                // each vehicle left out gets a note and a monitor message.
                if (builtOnly)
                {
                    List<IVehicle> buildNotChanged = new List<IVehicle>();
                    _Log.InfoFormat("Processing Built Vehicles Only due to [WLTP] ProcessBuiltVehiclesOnly flag");

                    foreach (IVehicle v in vehiclesForWLTP)
                    {
                        // A vehicle is kept if any option has the StandardEquipment build state or
                        // its status carries VeryHighExtractDataChanged.
                        if (v.GetOptions().Any(o => o.BuildState == OptionBuildState.StandardEquipment) || v.Status.HasFlag(VehicleStatus.VeryHighExtractDataChanged))
                        {
                            buildNotChanged.Add(v);
                        }
                        else
                        {
                            _Log.InfoFormat("Skipping unbuilt vehicle UID {0} for WLTP.", v.UID);

                            EVVOTIA.V5.V5Monitor.Shared.Client.Send(KeyBuildDataUnchanged, new object[] { v.UID }, NotificationType.Info, NotificationSource.V5AddIn);
                            NotificationManager nm = new NotificationManager();
                            string comment = nm.GetNotificationText(KeyBuildDataUnchanged, UISettings.ISOLanguage, new object[] { v.UID, DateTime.Now });
                            AddVehicleNote(v.Index, comment);
                        }
                    }

                    // Every later step, including the notes and the clearing of edits, sees only
                    // the filtered list.
                    vehiclesForWLTP = buildNotChanged;
                }

                // Errors raised while data is fetched go through ProcessWLTPResponseCode, which
                // records 401 vehicles and per-vehicle notes.
                Action<ErrorInfo, int> onError = (e, i) => ProcessWLTPResponseCode(e, i);
                Action<ProgressInfo> onChanged = null;
                // The provider is static and shared, so handlers are removed at the end; otherwise
                // each call would stack another handler on it.
                _wltpDataProvider.OnError += onError;

                if (_showUi)
                {
                    // Progress text is a language key; its localized format gets the processed
                    // count and the total, for example "{0} of {1}" with 3 and 10 gives "3 of 10".
                    _wltpDataProvider.OnChanged += onChanged = (e) =>
                    {
                        if (e != null && e.ProgressState is string)
                        {
                            var msg = LanguageManager.GetLanguageString(e.ProgressState.ToString());
                            StylesManager.UpdateProgress(string.Format(msg, e.VehicleProcessed, e.TotalVehicleToProcess));
                            _Log.DebugFormat("Update WLTP component status state={0}  message={1}", e.ProgressState, msg);
                        }
                    };
                }

                // An empty list, for example after the built-only filter, skips the fetch and only
                // closes the progress window.
                if (vehiclesForWLTP.Any())
                {
                    try
                    {
                        NotificationManager nm = new NotificationManager();
                        // Blocks until the provider finishes, times out after the retries or is
                        // cancelled from the progress window; the provider fills its Data and
                        // Error properties as it goes.
                        var success = _wltpDataProvider.GetDataAsync(queryResult.ParentQuery.SubjectGroup, vehiclesForWLTP, cancelTokenSource, timeout, retry).Result;
                        if (success)
                        {
                            // Writes the fetched data into the vehicles; the status flags checked
                            // below are read afterwards.
                            _wltpDataProvider.UpdateVehicles(queryResult.ParentQuery.SubjectGroup, vehiclesForWLTP);

                            _Log.Info("Successfully updated vehicle with WLTP data");
                            vehicleUpdated = true;
                            foreach (IVehicle vehicle in vehiclesForWLTP)
                            {
                                // A vehicle without VeryHighExtractDataChanged after the update
                                // received no change and is noted as unchanged.
                                if (!vehicle.Status.HasFlag(VehicleStatus.VeryHighExtractDataChanged))
                                {
                                    var msgParams = new object[] { vehicle.UID };
                                    EVVOTIA.V5.V5Monitor.Shared.Client.Send(KeyDataUnchanged, msgParams, NotificationType.Error, NotificationSource.V5AddIn);
                                    string comment = nm.GetNotificationText(KeyDataUnchanged, UISettings.ISOLanguage, msgParams);
                                    AddVehicleNote(vehicle.Index, comment);
                                }
                                else if (!_unlicensedVehicle.Contains(vehicle.Index) && !_vehicleComments.ContainsKey(vehicle.Index)) // No comment has been recorded for this vehicle and no Error 401
                                {

                                    // Confirmation only for changed vehicles that had no 401 and
                                    // no earlier note, such as an error note written during the
                                    // fetch.
                                    var updateConfirmationParams = new object[] { vehicle.UID, DateTime.Now };
                                    EVVOTIA.V5.V5Monitor.Shared.Client.Send(KeyWLTPUpdated, updateConfirmationParams, NotificationType.Info, NotificationSource.V5AddIn);
                                    string comment = nm.GetNotificationText(KeyWLTPUpdated, UISettings.ISOLanguage, updateConfirmationParams);
                                    string colourOption = "";
                                    string trimOption = "";
                                    // Adds a colour and trim sentence when the provider's data for
                                    // this vehicle yields chosen option codes; their descriptions
                                    // come from the vehicle's own options.
                                    if (GetChosenColourAndTrim(vehicle.Index, vehicle.UID, ref colourOption, ref trimOption))
                                    {
                                        var options = vehicle.GetOptions();
                                        string colourDescription = options.FirstOrDefault(o => o.Code == colourOption).Description;
                                        string trimDescription = options.FirstOrDefault(o => o.Code == trimOption).Description;

                                        var colourTrimParams = new object[] { colourOption, colourDescription, trimOption, trimDescription };
                                        comment += " " + nm.GetNotificationText(KeyUpdatedTrimandColour, UISettings.ISOLanguage, colourTrimParams);
                                    }

                                    AddVehicleNote(vehicle.Index, comment);
                                }
                            }
                        }
                        else
                        {
                            // Failure path: the provider's last error decides between a mapped
                            // message and a generic "no result" note.
                            var err = _wltpDataProvider.Error;

                            //this is the case where RESPONSE code is defined and used 
                            if (err != null && err.ErrorCode != null && (err.ErrorCode.StartsWith("WLTP")|| err.ErrorCode == "JE1004"))
                            {
                                // Only error codes that start with "WLTP" or equal "JE1004" go
                                // through the response-code mapping, here with a pop-up allowed.
                                ProcessWLTPResponseCode(err, _wltpDataProvider.EVVOTIANotificationID, true);
                                // A non-zero Index is used as a notification text id here: the
                                // error's parameters are joined with ", " into one parameter for a
                                // general note, and each vehicle is then marked unchanged.
                                if (err.Index.HasValue && err.Index != 0)
                                {
                                    var numParams = new object[] { string.Join(", ", err.Parameters) };

                                    EVVOTIA.V5.V5Monitor.Shared.Client.Send((int)err.Index, numParams, NotificationType.Error, NotificationSource.V5AddIn);
                                    AddGeneralNote((int)err.Index, numParams);

                                    foreach (IVehicle vehicle in vehiclesForWLTP)
                                    {
                                        var msgParams = new object[] { vehicle.UID };
                                        string comment = nm.GetNotificationText(KeyDataUnchanged, UISettings.ISOLanguage, msgParams);
                                        AddVehicleNote(vehicle.Index, comment);
                                    }
                                }
                            }
                            else
                            {
                                // Any other failure gets one general note with the licence number;
                                // vehicles get no per-vehicle note here.
                                EVVOTIA.V5.V5Monitor.Shared.Client.Send(KeyWLTPNoResult, new object[] { _licensedProcedureService.LicenceNo }, NotificationType.Error, NotificationSource.V5AddIn);
                                AddGeneralNote(KeyWLTPNoResult, new object[] { _licensedProcedureService.LicenceNo });
                            }
                        }

                        // Runs after success and after failure alike, and sorts out vehicles whose
                        // data changed but that got no WLTP result.
                        foreach (IVehicle v1 in vehiclesForWLTP)
                        {
                            //Next, check the data dictionary for the index, If the vehicle exist and cleardata is specified
                            //then Set the colour option on the vehicle
                            if (v1.Status.HasFlag(VehicleStatus.VeryHighExtractDataChanged))
                            {
                                // A 401 vehicle has its edits cleared with true and a
                                // missing-licence note; this counts as an update because the
                                // vehicle was changed.
                                if (_unlicensedVehicle.Contains(v1.Index))
                                {
                                    v1.ClearWLTPEdits(true);
                                    EVVOTIA.V5.V5Monitor.Shared.Client.Send(KeyWLTPMissingLicence, new object[] { v1.UID }, NotificationType.Info, NotificationSource.V5AddIn);
                                    string comment = nm.GetNotificationText(KeyWLTPMissingLicence, UISettings.ISOLanguage, new object[] { v1.UID });
                                    AddVehicleNote(v1.Index, comment);
                                    vehicleUpdated = true;
                                }
                                else if (!_wltpDataProvider.Data.Any(d => ((Tuple<int, int>)d.Key).Item1 == v1.Index))
                                {
                                    // Changed vehicle with no entry keyed by its index in the
                                    // provider's Data: its edits are cleared with false and a
                                    // confirmation note is added. Because of first-note-wins, the
                                    // note appears only if the vehicle has none yet.
                                    v1.ClearWLTPEdits(false);
                                    EVVOTIA.V5.V5Monitor.Shared.Client.Send(KeyWLTPConfirmationMessage, new object[] { v1.UID, DateTime.Now }, NotificationType.Info, NotificationSource.V5AddIn);
                                    string comment = nm.GetNotificationText(KeyWLTPConfirmationMessage, UISettings.ISOLanguage, new object[] { v1.UID, DateTime.Now });
                                    AddVehicleNote(v1.Index, comment);
                                    vehicleUpdated = true;
                                }
                            }
                        }
                        //turn off waiting form
                        if (_showUi)
                        {
                            // Closes the progress window that was opened at the top when UI is on.
                            StylesManager.HideProgressWindow();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception during the fetch or the note building ends the run here;
                        // notes already added are kept, and vehicleUpdated keeps whatever value it
                        // had reached.
                        _Log.Error("WLTP component failed.", ex);
                        if (_showUi && _applicationObject != null)
                        {
                            StylesManager.HideProgressWindow();
                            StylesManager.ShowNotification<IntPtr>((IntPtr)_applicationObject.Hwnd, KeyErrorRetrievingWLTP);
                        }
                        EVVOTIA.V5.V5Monitor.Shared.Client.Send(KeyErrorRetrievingWLTP, null, NotificationType.Error, NotificationSource.V5AddIn);
                    }
                }
                else if (_showUi)
                {
                    StylesManager.HideProgressWindow();
                }

                // Removes both handlers so the shared provider holds no reference to this
                // instance.
                _wltpDataProvider.OnError -= onError;
                _wltpDataProvider.OnChanged -= onChanged;
            }
            else
            {
                // Reached when the provider could not be created from the assembly path, for
                // example when the file is missing.
                string wltpAssemblyPath = Path.Combine(_settings.WLTPPath, _wltpAssembly);
                _Log.ErrorFormat("Failed to load WLTP API Client plug-in {0}", wltpAssemblyPath);
                AddGeneralNote(KeyWLTPComponentMissing, new[] { wltpAssemblyPath });
                if (_showUi && _applicationObject != null)
                {
                    StylesManager.ShowNotification<IntPtr>((IntPtr)_applicationObject.Hwnd, KeyWLTPComponentMissing, new[] { wltpAssemblyPath });
                }
                EVVOTIA.V5.V5Monitor.Shared.Client.Send(KeyWLTPComponentMissing, new[] { wltpAssemblyPath }, NotificationType.Error, NotificationSource.V5AddIn);
            }

            return vehicleUpdated;
        }

        /// <summary>
        /// Returns true and fills both refs only when the provider has data for the index and the
        /// plug-in's helper can read colour and trim from it; otherwise the refs keep their values.
        /// </summary>
        private static bool GetChosenColourAndTrim(int index, int uid, ref string colourOption, ref string trimOption)
        {
            // Data keys are Tuple(index, uid); this test looks only at the index part.
            if (!_wltpDataProvider.Data.Any(d => ((Tuple<int, int>)d.Key).Item1 == index))
            {
                return false;
            }

            // Exact lookup with both parts of the key. The stored value is passed to the helper as
            // a string.
            object data = _wltpDataProvider.Data[new Tuple<int, int>(index, uid)];
            string wltpAssemblyPath = Path.Combine(_settings.WLTPPath, _wltpAssembly);
            var helper = ServiceLocator.GetInstance<IWLTPDataHelper>(wltpAssemblyPath);

            bool result = false;

            if (helper != null)
            {
                // The helper is resolved from the same plug-in assembly as the provider.
                var colourTrim = helper.GetColourAndTrimDetails(data.ToString());

                if (colourTrim != null)
                {
                    colourOption = colourTrim.ChosenColour;
                    trimOption = colourTrim.ChosenTrim;
                    result = true;
                }
            }

            return result;
        }

        private bool? DownloadAndInstallWLTP(DocService.RemoteFile wltp, string destinationPath)
        {
            // Returns a tri-state result: null means nothing was done or the download was
            // cancelled, false means the download or install failed, and true means it succeeded.
            if (wltp == null)
                return false;

            // Stays null when the local file is already up to date, which callers treat as "no
            // change".
            bool? success = null;
            string wltpWindowTitle = "";

            // Checks the same newer-or-missing condition again, so a direct call still skips an
            // up-to-date file.
            if (!File.Exists(destinationPath) || wltp.Modified > new FileInfo(destinationPath).LastWriteTime)
            {
                EVVOTIA.V5.V5Monitor.Shared.Client.Send(KeyWLTPDownloadStart, null, NotificationType.Info, NotificationSource.V5AddIn);
                NotificationManager nm = new NotificationManager();
                //Set WLTP windows content
                if (_showUi && _applicationObject != null)
                {
                    wltpWindowTitle = LanguageManager.GetLanguageString("KeyWLTP");
                    string downloadText = nm.GetNotificationText(KeyWLTPDownloadStart, UISettings.ISOLanguage);
                    WaitingDialogOptions optDownload = WaitingDialogOptions.GetForSimpleWaiting(wltpWindowTitle, downloadText);
                    // The waiting dialog runs DownloadWLTP and passes back its result, which is
                    // null if the user cancels.
                    success = StylesManager.ShowWaitingDialog((IntPtr)_applicationObject.Hwnd, optDownload, DownloadWLTP);
                }
                else
                {
                    // No dialog: the default token never signals cancellation, so the result here
                    // is true or false.
                    success = DownloadWLTP(null, default(CancellationToken), null);
                }
                
                // Matches false only; a cancelled download (null) shows no failure message and
                // also skips the install below.
                if (!success.GetValueOrDefault() && success.HasValue)
                {
                    EVVOTIA.V5.V5Monitor.Shared.Client.Send(KeyWLTPDownloadFail, null, NotificationType.Info, NotificationSource.V5AddIn);
                    if (_applicationObject != null)
                    {
                        StylesManager.ShowNotification<IntPtr>((IntPtr)_applicationObject.Hwnd, KeyWLTPDownloadFail, null);
                    }
                    AddGeneralNote(KeyWLTPDownloadFail, null);
                }

                //Install WLTP
                if (success.GetValueOrDefault() && success.HasValue)
                {
                    // Runs only after a download that succeeded.
                    EVVOTIA.V5.V5Monitor.Shared.Client.Send(KeyWLTPInstallStart, null, NotificationType.Info, NotificationSource.V5AddIn);
                    if (_showUi)
                    {
                        string installText = nm.GetNotificationText(KeyWLTPInstallStart, UISettings.ISOLanguage);
                        WaitingDialogHandler.DisplaySimpleMessage(WaitingDialogOptions.GetForSimpleWaiting(wltpWindowTitle, installText));
                    }

                    // Must match the temp-folder file name DownloadWLTP writes, since the install
                    // reads the archive from there.
                    string downloadedComponent = Path.Combine(Path.GetTempPath(), "WLTP.zip");
                    _Log.InfoFormat("Installing WLTP component {0} to {1} ...", downloadedComponent, _settings.WLTPPath);
                    // The install result replaces the download result, so the value returned
                    // reflects the last step that ran.
                    success = _licensedProcedureService.InstallComponent(downloadedComponent, _settings.WLTPPath);
                    if (_showUi)
                    {
                        WaitingDialogHandler.Close();
                    }

                    // A failed install adds a general note; UpdateWLTPComponent then returns false
                    // and the refresh stops.
                    if (!success.GetValueOrDefault() && success.HasValue)
                    {
                        EVVOTIA.V5.V5Monitor.Shared.Client.Send(KeyWLTPInstallFail, null, NotificationType.Info, NotificationSource.V5AddIn);
                        AddGeneralNote(KeyWLTPInstallFail, null);

                        if (_showUi && _applicationObject != null)
                        {
                            StylesManager.ShowNotification<IntPtr>((IntPtr)_applicationObject.Hwnd, KeyWLTPInstallFail, null);
                        }
                    }
                }
            }

            // Logs the three outcomes: true gives "succeed", false gives "failed" and null gives
            // "skipped".
            _Log.InfoFormat("WLTP component installed {0}", success.HasValue ? ((bool)success ? "succeed" : "failed") : "skipped");
            return success;
        }

        /// <summary>
        /// Its signature fits the waiting-dialog callback; obj and progress are not used.
        /// </summary>
        private bool? DownloadWLTP(object obj, CancellationToken cancellationtoken, IProgress<KeyValuePair<int, string>> progress)
        {
            _Log.Info("Downloading WLTP component...");
            // Saves the archive as WLTP.zip in the temp folder and blocks until the download
            // finishes.
            var success = Task.Run<bool>(() => _licensedProcedureService.DownloadWLTPComponent(Path.GetTempPath(), "WLTP.zip", cancellationtoken, _v5Version)).Result;

            // Cancellation beats the download result, so a cancelled run returns null even if some
            // data arrived.
            if (cancellationtoken.IsCancellationRequested)
                return null;

            _Log.InfoFormat("WLTP component download {0}", success ? "succeed" : "failed");
            return success;
        }


        /// <summary>
        /// Called from ProcessWLTPResponseCode for every provider error; only status 401 with a
        /// vehicle index records anything.
        /// </summary>
        public void CheckForUnlicensedVehicle(ErrorInfo err)
        {
            //If we have a 401 bit that actually means that we simply do not have a valid licence to access the WLTP data 
            //even if we do have a valid token. 
            if (err.StatusCode == 401)
            {
                // A 401 without an index names no vehicle and is ignored here.
                if (err.Index != null)
                {
                    if (!_unlicensedVehicle.Contains((int)err.Index))
                    { 
                        _unlicensedVehicle.Add((int)err.Index);
                    }
                }
            }


        }

        /// <summary>
        /// Turns a provider error into monitor messages and notes; EVVOTIANotificationID is the
        /// mapped text id, and 0 or less means no mapping was found.
        /// </summary>
        private void ProcessWLTPResponseCode(ErrorInfo err, int EVVOTIANotificationID, bool showToUser = false)
        {
            // Runs first, so the 401 list is up to date before RefreshData checks it.
            CheckForUnlicensedVehicle(err);
           
            // Mapped path: the localized text plus any specific errors becomes the vehicle's note,
            // but only if the vehicle has no note yet.
            if (EVVOTIANotificationID > 0)
            {
                _Log.DebugFormat("WLTP ResponseCode processed: {0}", err.Message);
                EVVOTIA.V5.V5Monitor.Shared.Client.Send(EVVOTIANotificationID, err.Parameters, NotificationType.Error, NotificationSource.V5AddIn);

                if (err.Index != null)
                {
                    NotificationManager nm = new NotificationManager();
                    // Example: with specific errors from source "S" holding "a" and "b", the note
                    // ends with " S:a b".
                    string dialogText = nm.GetNotificationText(EVVOTIANotificationID, UISettings.ISOLanguage, err.Parameters) + GetSpecificErrors(err.SpecificErrors);
                    // Check if this vehicle does not already have notes from the WLTP component
                    if (!_vehicleComments.ContainsKey((int)err.Index))
                        AddVehicleNote((int)err.Index, dialogText);
                }

                // Pop-ups appear only when UI is on, the caller asks for them and an application
                // window exists; the provider's OnError events never ask.
                if (_showUi)
                {
                    if (showToUser && _applicationObject != null)
                    {
                        StylesManager.ShowNotification<IntPtr>((IntPtr)_applicationObject.Hwnd, EVVOTIANotificationID, err.Parameters);
                    }
                }
            }
            else
            {
                // Unmapped path: the provider's own message is used as it is, and an empty message
                // adds no note.
                _Log.WarnFormat("Processing WLTP ResponseCode : No Error Mapping Found in the config file : Status code {0}. {1}", err.StatusCode, err.Message);
                if (err.Message.Length > 0)
                {
                    // Without a vehicle index the message goes to the general slot through
                    // AddVehicleNote, so it does not replace an existing general note.
                    string msg = err.Message + GetSpecificErrors(err.SpecificErrors);
                    if (err.Index != null)
                    {
                        if (!_vehicleComments.ContainsKey((int)err.Index))
                            AddVehicleNote((int)err.Index, msg);
                    }
                    else
                        AddVehicleNote(GENERALNOTIFICATIONID, msg);
                }
            }
        }

        /// <summary>
        /// Returns an empty string when there is nothing to add, so callers can always append the
        /// result.
        /// </summary>
        private string GetSpecificErrors(SpecificErrors specificErrors)
        {
            string result = "";
            // Example: ErrorSource "S" with Errors ["a", "b"] gives " S:a b"; the leading space
            // separates it from the main text.
            if (specificErrors != null && specificErrors.Errors.Any())
            {
                result += " " + specificErrors.ErrorSource + ":" + string.Join(" ", specificErrors.Errors);
            }

            return result;
        }

        /// <summary> 
        /// Works out if a file is locked, for use in determining if the file
        /// is opened by another process
        /// </summary> 
        private bool FileIsLocked(string filename, FileAccess file_access)
        {
            // A missing file counts as not locked, which lets UpdateWLTPComponent go on to
            // download it.
            try
            {
                // Does the file exist? 
                if (!File.Exists(filename))
                {
                    return false;
                }

                // Try to get its exclusive lock... 
                System.IO.FileStream fs = new System.IO.FileStream(
                    filename, System.IO.FileMode.Open, file_access);
                // Closes at once; opening the file was only a test of whether the requested access
                // would be granted.
                fs.Close();

                // Success! 
                return false;
            }

            // File is locked 
            catch (System.IO.IOException)
            {
                // An IOException while opening is read as the file being in use by another
                // process.
                return true;
            }

            // Some other error 
            catch (Exception)
            {
                // Other failures, such as access denied, are thrown again to the caller and are
                // not reported as locked.
                throw;
            }
        }
    }
}
