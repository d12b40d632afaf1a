/*
 * Handles the calls of a COM-visible IUserNotification: message boxes, notification text, the
 * Excel status bar, definition-of-specifications requests, the refresh-procedures dialog, WLTP
 * data refresh and usage statistics. Shared state lives in static fields. The static constructor
 * prepares assembly resolution, configuration and styles once, and Init, called from
 * RefreshWLTPData, lazily builds the licence service and WLTP proxy. ApplicationObject holds the
 * Excel application, assigned from outside this class. Every public method catches and logs its
 * own exceptions instead of throwing to the caller.
 */
using System;
using System.Linq;
using System.Reflection;

using Microsoft.Office.Interop.Excel;

using log4net;

using EVVOTIA.V5.Core.Api.Core;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.Licencing;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.Messaging;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.V5Monitor.Shared;
using EVVOTIA.V5.Core.UI;
using System.Runtime.InteropServices;
using EVVOTIA.V5.UI.DefOfSpecs;

using System.Text.RegularExpressions;
using System.Windows.Forms;
using Newtonsoft.Json;
using Excel = Microsoft.Office.Interop.Excel;

namespace TalriVo
{
    [ComVisible(true)]
    public class UserNotification : IUserNotification
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// These static service fields are shared by all instances and stay null until
        /// RefreshWLTPData first reaches Init.
        /// </summary>
        private static IUserLicenceProvider _userLicenceProvider = null;
        private static ILicenceService _licenceService = null;
        
        private static readonly IJATOSettingsProvider _settings = new EVVOTIASettingsProvider();

        private static WltpProxyService _wltpProxyService = null;
        private static Microsoft.Office.Interop.Excel.Application _applicationObject = null;
        private static string _v5version = string.Empty;
        private static ILicenceManager _licenceManager = null;

        /// <summary>
        /// Runs once, before the type is first used. The AssemblyResolve handler is attached first
        /// so that assemblies loaded by the later steps can be resolved through it. The
        /// configuration file is the executing assembly's local path plus ".config", so TalriVo.dll
        /// gives TalriVo.dll.config. Only a missing-file error from the style resources is
        /// tolerated; any other exception escapes the static constructor, and
        /// Client.SettingProvider is then never set.
        /// </summary>
        static UserNotification()
        {
            var domain = AppDomain.CurrentDomain;
            Log.DebugFormat("Current AppDomain id={0}, name={1}", domain.Id, domain.FriendlyName);
            domain.AssemblyResolve += AssemblyResolver.EventHandler;

            var assemblyPath = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            var configFile = assemblyPath + ".config";

            ConfigurationSystem.Load(configFile);

            try
            {
                StylesManager.EnsureApplicationResources();
            }
            catch (System.IO.FileNotFoundException ex)
            {
                // A host without WPF (Mono) shows no windows; the rest of the add-in runs.
                Log.Warn("No WPF application resources: " + ex.Message);
            }
            // Gives Client the same settings provider this class uses.
            Client.SettingProvider = _settings;
        }
        /// <summary>
        /// Creation order matters: the licence provider feeds the licence service, and the licence
        /// service and version string feed the WLTP proxy. The proxy receives the ApplicationObject
        /// value current at its creation, so a later assignment to ApplicationObject does not reach
        /// it. The version is read again on every call while it is null or empty.
        /// </summary>
        private void Init()
        {
            if (_userLicenceProvider == null)
                _userLicenceProvider = new UserLicenceProvider();
            if (_licenceService == null)
            {
                // The service address comes from the application configuration, with the given
                // default as the fallback. The lambda validates that same address through
                // ProxyHelper when the service invokes it.
                string endpoint = _settings.Query(SourceSettings.EVVOTIAApplicationAppConfig, "EVVOTIADocService", "Address", "https://clientdocuments.example/DocService/DocService.svc");
                _licenceService = new LicenceService(endpoint, _userLicenceProvider, () => EVVOTIA.V5.Shared.UI.Styles.UtiHelper.ProxyHelper.ValidateUrl(endpoint, true));
            }
            if (string.IsNullOrEmpty(_v5version))
            {
                _v5version = GetV5Version();
            }
            if (_wltpProxyService == null)
                _wltpProxyService = new WltpProxyService(_licenceService, UserNotification.ApplicationObject, _v5version);
        }

        #region IUserNotification Members

        /// <summary>
        /// Hides the waiting dialog while the notification is shown and shows it again afterwards,
        /// also when showing fails. The notification result is returned as an int, or 0 on any
        /// failure.
        /// </summary>
        public int ShowMessage(IntPtr parent, int messageId, string[] messageParameters)
        {
            try
            {
                WaitingDialogHandler.Hide();

                int answer = (int)StylesManager.ShowNotification(parent, messageId, messageParameters);

                WaitingDialogHandler.Show();

                return answer;
            }
            catch (Exception exc)
            {
                Log.Error("Failed to show notification", exc);
                WaitingDialogHandler.Show();
                return 0;
            }
        }
        internal static Microsoft.Office.Interop.Excel.Application ApplicationObject
        {
            get { return _applicationObject; }
            set { _applicationObject = value; }
        }
        /// <summary>
        /// Only positive ids are looked up, in the current UI language; zero, negative ids and
        /// failures all give an empty string.
        /// </summary>
        public string GetNotificationText(int messageId, string[] messageParameters)
        {
            try
            {
                if (messageId > 0)
                {
                    NotificationManager nm = new NotificationManager();

                    return nm.GetNotificationText(messageId, UISettings.ISOLanguage, messageParameters);
                }
            }
            catch (Exception exc)
            {
                Log.Error("Failed to get notification message", exc);
            }

            return "";
        }


        /// <summary>
        /// Does nothing until ApplicationObject is set. Id 0 clears the status bar; any other id is
        /// resolved as in GetNotificationText and written there.
        /// </summary>
        public void SetStatusMessage(int messageId, string[] messageParameters)
        {
            try
            {
                if (_applicationObject == null)
                    return;

                if (messageId == 0)
                {
                    _applicationObject.StatusBar = string.Empty;
                    return;
                }

                NotificationManager nm = new NotificationManager();
                _applicationObject.StatusBar = nm.GetNotificationText(messageId, UISettings.ISOLanguage, messageParameters);
            }
            catch (Exception exc)
            {
                Log.Error("Failed to set Excel Status message", exc);
            }
        }

        internal static string V5Version { get { return _v5version; } set { _v5version = value; } }
        
        /// <summary>
        /// Created on first read and then kept; the setter replaces the shared instance for all
        /// later calls.
        /// </summary>
        internal static ILicenceManager LicenceManager
        {
            get { return _licenceManager ?? (_licenceManager = new LicenceManager()); }
            set { _licenceManager = value; }
        }

        /// <summary>
        /// Records a "DefOfSpecs" statistic before sending the request, both inside one try, so a
        /// failing statistics call also stops the request.
        /// </summary>
        public void DisplayDefOfSpecsDetails(short sLangId, int iDataType, int iCatId, int iItemId, int iAttribId)
        {
            try
            {               
                Client.AddStatsWCF(LicenceManager.GetLicenceNumber(), "DefOfSpecs");
                DefOfSpecsManager.SendRequestToDoS(sLangId, iDataType, iCatId, iItemId, iAttribId, LicenceManager.GetLicenceNumber());
            }
            catch (Exception exc)
            {
                Log.Error("Failed to display Definition of Specification", exc);
            }
        }
        public bool ShowRefreshProcedures(bool disableSelection, ref bool runQuery, string[] procedures, ref bool[] selection)
        {
            try
            {
                WaitingDialogHandler.Hide();
                CoreDialogsHelper helper = new CoreDialogsHelper();
                // The dialog's owner is Excel's window handle, or 0 when no application is set.
                // runQuery and selection are passed by ref so the dialog can change them.
                bool runProcedures = helper.ShowRefreshProcedures((IntPtr)(_applicationObject == null ? 0 : _applicationObject.Hwnd), disableSelection, ref runQuery, procedures, ref selection);

                WaitingDialogHandler.Show();

                return runProcedures;
            }
            catch (Exception exc)
            {
                WaitingDialogHandler.Show();
                Log.Error("Failed to show refresh procedures", exc);
                return false;
            }
        }

        /// <summary>
        /// Acts only when the current workbook has a query whose result has vehicles; otherwise
        /// nothing happens.
        /// </summary>
        public void RefreshWLTPData(bool showUi)
        {
            try
            {
                WorkbookContext context = WorkbookContext.GetCurrent();

                if (context.Query != null)
                {
                    IQueryResult result = context.Query.GetQueryResult();

                    if (result != null && result.Vehicles != null)
                    {
                        Init();
                        if (showUi)
                            WaitingDialogHandler.Hide();


                        // Candidates are non-UDV vehicles that already have WLTP data or have had
                        // it requested. The query is lazy, so it is evaluated again when
                        // wltpVehicles is enumerated below.
                        var vehicles = result.Vehicles.Where(v => !v.IsUDV && (v.Status.HasFlag(VehicleStatus.WithWLTPData) || v.Status.HasFlag(VehicleStatus.RequestedWLTPData)));
                        bool refreshed = _wltpProxyService.RefreshWLTPData(result, vehicles, showUi);

                        // When the refresh fails and the proxy reports no WLTP access, WLTP edits
                        // are cleared, with a timestamp, from the vehicles that carry WLTP data.
                        if (!refreshed && !_wltpProxyService.HasWLTPAccess)
                        {
                            // Remove WLTP Data
                            var wltpVehicles = vehicles.Where(v => v.Status.HasFlag(VehicleStatus.WithWLTPData));
                            foreach (IVehicle vehicle in wltpVehicles)
                            {
                                Log.DebugFormat("Removing WLTP data for Vehicle Index={0}, UID={1}", vehicle.Index, vehicle.UID);
                                vehicle.ClearWLTPEdits(createTimeStamb: true);
                            }
                        }

                        if (showUi)
                            WaitingDialogHandler.Show();
                    }
                }
            }
            catch (Exception exc)
            {
                WaitingDialogHandler.Show();
                Log.Error("Failed to refresh WLTP data for current workbook", exc);
            }
        }

        /// <summary>
        /// Key strings are parsed case-sensitively into Stats.KEY; anything that does not parse
        /// becomes Undefined. The default branch sends the original string, so
        /// "SaveEVVOTIAWorkbook" or an unknown "Foo" is sent as given, and a numeric "3" parses as
        /// QueryFromOrganise yet is still sent as "3".
        /// </summary>
        public void AddStats(string key, string[] exData)
        {
            try
            {
                Stats.KEY k;
                Stats.KEY statsKey = Enum.TryParse(key, out k) ? k : Stats.KEY.Undefined;

                switch (statsKey)
                {
                    case Stats.KEY.QueryFromRefresh:
                        WorkbookContext context = WorkbookContext.GetCurrent();
                        if (context.Query != null)
                        {
                            IQuery query = context.Query;
                            QueryStats queryStats = Stats.GetQueryStats(query);

                            // exData[0] must read as a boolean, such as "True" or "false"; other
                            // text makes Convert.ToBoolean throw, which is logged, and nothing is
                            // sent.
                            if (exData != null && exData.Count() > 0)
                                queryStats.OrientationHorizontal = Convert.ToBoolean(exData[0]);

                            Stats.AddStats(statsKey, queryStats);
                        }
                        break;
                    case Stats.KEY.ProcedureRefresh:
                        // Expects exData to hold the file name and then the method; fewer than two
                        // entries throw and are only logged.
                        Stats.AddStats(statsKey, new ProcStats(exData[0], exData[1]));
                        break;
                    case Stats.KEY.ProcedureRun:
                    default:
                        // Sends the first extra value as the payload, or null when exData is null
                        // or empty.
                        Stats.AddStats(key, exData?.Count() > 0 ? exData[0] : null);
                        break;
                }
            }
            catch (Exception exc)
            {
                Log.ErrorFormat("Failed to AddStats for key {0}", key, exc);
            }
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Get V5 Version from app.settings like 3.0.0.0
        /// </summary>
        /// <returns></returns>
        private string GetV5Version()
        {
            try
            {
                //clientVersion : '3.0.55.25'
                string buildVersion = _settings.Query<string>(SourceSettings.EVVOTIAApplicationAppConfig, "Configuration", "Build", null);
                if (string.IsNullOrEmpty(buildVersion))
                    return string.Empty;
                Regex re = new Regex(@"(\d+\.)(\d+\.)(\d+\.)(\d+)(?!.*(\d+\.)(\d+\.)(\d+\.)(\d+))"); // to get the last 4 digits
                var match = re.Match(buildVersion);
                buildVersion = match.Value;
                return buildVersion;
            }
            catch (Exception exc)
            {
                Log.Error("Failed to get V5 Version", exc);
            }
            // Failure returns null, while a missing setting returns an empty string; Init treats
            // both as not yet read.
            return null;
        }
        #endregion
    }
}
