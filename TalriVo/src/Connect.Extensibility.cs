using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Extensibility;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI;
using EVVOTIA.V5.Core.UI.ExcelHelper;
using EVVOTIA.V5.Shared.Configuration.System.Procedure;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.Styles.UtiHelper;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace TalriVo
{
    /// <summary>
    /// The add-in's start. Excel creates it by its ProgId, connects it (OnConnection), asks it for
    /// its ribbon (GetCustomUI) and calls the callbacks the ribbon names; EvvotiaAddInCommand runs
    /// the function that _evvotiaCommands maps each control to: a method of the add-in or a macro
    /// of the native XLL.
    /// </summary>
    [ComVisible(true)]
    [Guid("3C8F2B6D-1E4A-4F7C-9B2E-6D5A8C0F1E23")]
    [ProgId("TalriVo.Connect")]
    public partial class Connect : IDTExtensibility2
    {
        // Control ids of the dynamic menus' items: a procedure ("file,function" with the comma
        // replaced), the same in the most-used list, and a Volume Forecast report (spaces replaced).
        private const string _procPrefix = "EvvotiaProc_";
        private const string _topProcPrefix = "EvvotiaTopProc_";
        private const string _procSeparator = "__";
        private const string _vfrPrefix = "EvvotiaVFR_";

        /// <summary>g_fnCurrentTask's answer when the active workbook is not a task.</summary>
        private const ushort NotEvvotiaTask = WorkbookContext.NotATask;

        /// <summary>
        /// The bit of g_fnGetButtonState set while the output is vertical (8: the task's database is
        /// a specs database, 16: its sheet holds data).
        /// </summary>
        private const int VerticalOutputState = 4;

        private Excel.Application _applicationObject;
        private Office.IRibbonUI _ribbon;
        private readonly EvvotiaCommands _evvotiaCommands = new EvvotiaCommands();

        /// <summary>Nothing licensed runs while this is false: the XLL is not initialised and the licensed controls are disabled.</summary>
        private bool _licenceIsValid;
        private int _licenceNr;
        private IUserLicenceProvider _userLicenceProvider;
        private VFReportManager _vfReportManager;
        private WltpProxyService _wltpProxyService;

        private ProcedureList _procedures;
        private List<Tuple<string, DateTime?, DateTime?>> _licensedProcedures;
        private int _fButtonState;

        // The items chosen in the mode, output and basket menus, which label those menus.
        private string _selectedModeControlID = "EvvotiaNormalMode";
        private string _selectedOutputControlID = "EvvotiaHorizontal";
        private string _selectedBasketControlID = "EvvotiaKeepHighlighted";

        private ColumnWidth ColWidth { get; set; }

        /// <summary>The append mode of the query before Choose or Organise changed it, which the next Query restores.</summary>
        private bool? PreOrganiseChooseAppendMode { get; set; }

        // The option viewer's toggles.
        private bool GroupOptions { get; set; }
        private bool ShowAttributes { get; set; }
        private bool UseAdditionalOptionNames { get; set; }
        private bool ShowCTOptions { get; set; }
        private bool WorksheetOptionsOnly { get; set; }

        public Connect()
        {
            // Control id, function, caption, screen tip. Entries without a function are the
            // groups, menus and separators, which only take a label.
            _evvotiaCommands.Add("EvvotiaQueryGroup", null, "Query", "");
            _evvotiaCommands.Add("EvvotiaNew", "g_fnNewWizard", "New", "Start a new query with the query wizard.");
            _evvotiaCommands.Add("EvvotiaDatabase", "g_fnDatabaseSelect", "Database", "Choose the database and subject group of the workbook.");
            _evvotiaCommands.Add("EvvotiaQuery", "g_fnQuery", "Query", "Query the vehicles by their conditions.");
            _evvotiaCommands.Add("EvvotiaChoose", "g_fnChoose", "Choose", "Choose vehicles by make and model or by registration.");
            _evvotiaCommands.Add("EvvotiaOrganise", "g_fnOrganise", "Organise", "Reorder or remove the vehicles of the query.");
            _evvotiaCommands.Add("EvvotiaRefresh2", "g_fnRefreshData", "Refresh", "Run the query again and refresh the workbook.");
            _evvotiaCommands.Add("EvvotiaSave", "g_fnSaveSomething", "Save", "Save the workbook with its query.");
            _evvotiaCommands.Add("EvvotiaControlPanel", "g_fnControlPanel", "Control Panel", "Set the options of the queries and the workbooks.");
            _evvotiaCommands.Add("EvvotiaVolumes", "g_fnControlPanel", "Volumes", "Set the volumes in the control panel.");

            _evvotiaCommands.Add("EvvotiaOutputGroup", null, "Output", "");
            _evvotiaCommands.Add("EvvotiaModesMenu", null, "Mode", "Choose how the vehicles are shown.");
            _evvotiaCommands.Add("EvvotiaNormalMode", "g_fnNormalMode", "Normal", "Show the values of each vehicle.");
            _evvotiaCommands.Add("EvvotiaCompareMode", "g_fnCompareMode", "Compare", "Show the differences from the benchmark vehicle.");
            _evvotiaCommands.Add("EvvotiaExceptionMode", "g_fnExceptionMode", "Exception", "Show only the values that differ between the vehicles.");
            _evvotiaCommands.Add("EvvotiaOutputMenu", null, "Layout", "Lay the vehicles out across or down the sheet.");
            _evvotiaCommands.Add("EvvotiaHorizontal", "g_fnHorizontal", "Horizontal", "A vehicle a column.");
            _evvotiaCommands.Add("EvvotiaVertical", "g_fnVertical", "Vertical", "A vehicle a row.");
            _evvotiaCommands.Add("EvvotiaOutlineMenu", null, "Outline", "Show or hide the outline of the sheet.");
            _evvotiaCommands.Add("EvvotiaShowOutline", null, "Show outline", "Show the outline symbols.");
            _evvotiaCommands.Add("EvvotiaHideOutline", null, "Hide outline", "Hide the outline symbols.");
            _evvotiaCommands.Add("EvvotiaCreateBasketMenu", null, "Basket", "Keep or remove the highlighted vehicles.");
            _evvotiaCommands.Add("EvvotiaKeepHighlighted", "g_fnKeepHighlighted", "Keep highlighted", "Keep only the highlighted vehicles.");
            _evvotiaCommands.Add("EvvotiaRemoveHighlighted", "g_fnRemoveHighlighted", "Remove highlighted", "Remove the highlighted vehicles.");
            _evvotiaCommands.Add("EvvotiaSelectBenchmark", "g_fnSelectBenchmark", "Benchmark", "Make the selected vehicle the benchmark.");
            _evvotiaCommands.Add("EvvotiaColWidthAuto", "g_fnColWidthAuto", "Fit width", "Fit the columns to their values.");
            _evvotiaCommands.Add("EvvotiaColWidthLarger", "g_fnColWidthIncrease", "Wider", "Widen the columns.");
            _evvotiaCommands.Add("EvvotiaColWidthSmaller", "g_fnColWidthReduce", "Narrower", "Narrow the columns.");

            _evvotiaCommands.Add("EvvotiaBuildGroup", null, "Build", "");
            _evvotiaCommands.Add("EvvotiaControlPanelBox", "g_fnControlPanel", "Build settings", "Set how options are built in the control panel.");
            _evvotiaCommands.Add("EvvotiaOptionViewer", "g_fnViewer", "Option Viewer", "Show the options of the selected vehicle.");
            _evvotiaCommands.Add("BuildAdd", "g_fnOptionsForAdd", "Build", "Build the selected options.");
            _evvotiaCommands.Add("BuildDel", "g_fnOptionsForRemove", "Unbuild", "Unbuild the selected options.");
            _evvotiaCommands.Add("BuildAuto", "g_fnAutoBuild", "Automatic build", "Build the options the control panel names on every vehicle.");
            _evvotiaCommands.Add("BuildRetr", "g_fnRetrieveUnbuilt", "Retrieve unbuilt", "Bring back the selected vehicles as they were before building.");
            _evvotiaCommands.Add("EvvotiaDuplicateVehicle", "g_fnDuplicateVehicle", "Duplicate", "Copy the selected vehicle into a user-defined vehicle.");

            _evvotiaCommands.Add("EvvotiaUdvGroup", null, "User-defined vehicles", "");
            _evvotiaCommands.Add("UdvAdd", "g_fnAddStandardEquipment", "Add equipment", "Add equipment to the selected vehicle.");
            _evvotiaCommands.Add("UdvEdit", "g_fnEditEquipment", "Edit equipment", "Edit the selected equipment.");
            _evvotiaCommands.Add("UdvDel", "g_fnDeleteEquipment", "Delete equipment", "Delete the selected equipment.");
            _evvotiaCommands.Add("UdvRetr", "g_fnRemoveEdited", "Retrieve unedited", "Bring back the selected vehicles as they were before editing.");
            _evvotiaCommands.Add("UdvDeleteVehicle", "g_fnDeleteVehicle", "Delete vehicle", "Delete the selected user-defined vehicle.");
            _evvotiaCommands.Add("UdvCommit", "g_fnSaveUDV", "Commit", "Save the selected user-defined vehicle in the database.");

            _evvotiaCommands.Add("EvvotiaWLTPGroup", null, "WLTP", "");
            _evvotiaCommands.Add("EvvotiaWLTP", "RefreshWLTPData", "Retrieve WLTP", "Retrieve the WLTP data of the selected vehicles.");
            _evvotiaCommands.Add("EvvotiaWLTPRemove", "RemoveWLTPData", "Remove WLTP", "Remove the WLTP data of the selected vehicles.");
            _evvotiaCommands.Add("EvvotiaWLTPV5Monitor", "ShowWLTPV5Monitor", "WLTP notifications", "Show the notifications of the WLTP data.");
            _evvotiaCommands.Add("EvvotiaWLTPHelp", "ShowWLTPHelp", "WLTP help", "Show the tutorial of the WLTP data.");

            _evvotiaCommands.Add("EvvotiaManageGroup", null, "Manage", "");
            _evvotiaCommands.Add("EvvotiaManageMenu", null, "Managers", "Open a manager of the query.");
            _evvotiaCommands.Add("EvvotiaSegmentMenu", null, "Segments", "Manage the segments and report on them.");
            _evvotiaCommands.Add("EvvotiaRefreshManager", "g_fnRefMan", "Refresh manager", "Choose the procedures run when the workbook is refreshed.");
            _evvotiaCommands.Add("EvvotiaValueManager", "g_fnValMain", "Value manager", "Validate the values of the vehicles.");
            _evvotiaCommands.Add("EvvotiaCurrencyManager", "g_fnCurrMan", "Currency manager", "Set the currencies of the prices.");
            _evvotiaCommands.Add("EvvotiaSegmentManager", "g_fnSegments", "Segment manager", "Create, change and delete segments.");
            _evvotiaCommands.Add("EvvotiaSegmentReport", "g_fnSegRep", "Segment report", "Report on the segments of the vehicles.");
            _evvotiaCommands.Add("EvvotiaTabSegmentReport", "g_fnTabSegRep", "Tabular segment report", "Report on the segments in a table.");

            // The procedures and reports are listed by their menus; their help entries show their
            // tutorial (EvvotiaAddInCommand) and then only refresh the display.
            _evvotiaCommands.Add("EvvotiaProceduresMenu", null, "Procedures", "Run a procedure on the workbook.");
            _evvotiaCommands.Add("EvvotiaTop10Separator", null, "Most used", "");
            _evvotiaCommands.Add("EvvotiaAllProceduresSeparator", null, "All procedures", "");
            _evvotiaCommands.Add("EvvotiaProceduresHelp", "g_fnShowDisplay", "Procedures help", "Show the tutorial of the procedures.");
            _evvotiaCommands.Add("EvvotiaVFReportMenu", null, "Volume Forecast", "Open a Volume Forecast report.");
            _evvotiaCommands.Add("EvvotiaVFReportHelp", "g_fnShowDisplay", "Volume Forecast help", "Show the tutorial of the Volume Forecast reports.");

            _evvotiaCommands.Add("EvvotiaSupportGroup", null, "Support", "");
            _evvotiaCommands.Add("EvvotiaV5MonitorMenu", null, "V5 Monitor", "The notifications of the V5 Monitor.");
            _evvotiaCommands.Add("EvvotiaShowNotification", "g_fnShowNotification", "Show notifications", "Show the notifications of the V5 Monitor.");
            _evvotiaCommands.Add("EvvotiaExportNotification", "g_fnExportNotification", "Export notifications", "Save the notifications in a CSV file.");
            _evvotiaCommands.Add("EvvotiaLicensingMenu", null, "Licence", "Install, validate or request a licence.");
            _evvotiaCommands.Add("EvvotiaInstallLicence", "g_fnInstallLicence", "Install licence", "Install and validate a licence file.");
            _evvotiaCommands.Add("EvvotiaManualValidateLicence", "g_fnManualValidateLicence", "Validate licence", "Validate the licence on the licence web site.");
            _evvotiaCommands.Add("EvvotiaRequestLicence", "g_fnRequestLicence", "Request licence", "Request a licence on the licence web site.");
            _evvotiaCommands.Add("EvvotiaHelpMenu", null, "Help", "Help and support.");
            _evvotiaCommands.Add("EvvotiaUserManual", "ShowHelp", "Help", "Show the help.");
            _evvotiaCommands.Add("EvvotiaSearchKnowledge", "SearchForKnowledgeArticle", "Knowledge base", "Search the knowledge base.");
            _evvotiaCommands.Add("EvvotiaOpenSupportCase", "OpenSupportCase", "Support case", "Open a support case.");
            _evvotiaCommands.Add("EvvotiaAbout", "ShowAboutV5", "About", "The versions of V5 and of its databases.");
            _evvotiaCommands.Add("EvvotiaSystemDiag", "RunSystemDiag", "Diagnostics", "Collect the diagnostic files for support.");
        }

        #region IDTExtensibility2

        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            _applicationObject = (Excel.Application)application;
            UserNotification.ApplicationObject = _applicationObject;
            UserNotification.LicenceManager = _licenceManager;
            UserNotification.V5Version = GetV5Version();

            _userLicenceProvider = new UserLicenceProvider();
            _licenceNr = _licenceManager.GetLicenceNumber();
            _licenceIsValid = _licenceManager.IsLicenceValid();
            if (_licenceIsValid)
            {
                InitialiseXll();
            }
            else
            {
                _Log.ErrorFormat("Licence {0} is not valid; the licensed functions stay disabled.", _licenceNr);
            }

            _vfReportManager = new VFReportManager(_userLicenceProvider, _applicationObject);
            string endpoint = _EVVOTIASettings.Query(SourceSettings.EVVOTIAApplicationAppConfig, "EVVOTIADocService", "Address", "https://clientdocuments.example/DocService/DocService.svc");
            var licenceService = new LicenceService(endpoint, _userLicenceProvider, () => ProxyHelper.ValidateUrl(endpoint, true));
            _wltpProxyService = new WltpProxyService(licenceService, _applicationObject, UserNotification.V5Version, true);
        }

        public void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
        {
            _ribbon = null;
            _applicationObject = null;
            UserNotification.ApplicationObject = null;
            ForceGarbageCollection();
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
        }

        #endregion

        /// <summary>
        /// Tells the XLL that the add-in is licensed: it takes the licence number and starts its
        /// tasks.
        /// </summary>
        private void InitialiseXll()
        {
            _licenceNr = _licenceManager.GetLicenceNumber();
            Execute("g_fnInitialise", _licenceNr);
        }

        #region Ribbon

        /// <summary>
        /// Excel 2013 on (15 and later) and Excel 2010 (14) read the 2009 ribbon schema, in which
        /// the dynamic menus ask for their content each time they open; older Excel reads the 2006
        /// schema, whose menus are refreshed by invalidating the ribbon after each command.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            double version;
            double.TryParse(_applicationObject?.Version, NumberStyles.Float, CultureInfo.InvariantCulture, out version);
            if (version >= 15)
                return Properties.Resources.EvvotiaUI_15;
            if (version >= 14)
                return Properties.Resources.EvvotiaUI_14;
            return Properties.Resources.EvvotiaUI;
        }

        public void EvvotiaAddInOnLoad(Office.IRibbonUI ribbonUI)
        {
            _ribbon = ribbonUI;
        }

        private void InvalidateRibbon()
        {
            _ribbon?.Invalidate();
        }

        private void InvalidateRibbonControl(string controlId)
        {
            _ribbon?.InvalidateControl(controlId);
        }

        public string EvvotiaAddInGetLabel(Office.IRibbonControl control)
        {
            if (control.Id.StartsWith(_vfrPrefix))
                return control.Id.Substring(_vfrPrefix.Length).Replace("_", " ");

            var procedure = GetProcedure(control.Id);
            if (procedure != null)
                return procedure.Title;

            return _evvotiaCommands.GetCaption(GetSelectedItem(control.Id));
        }

        public string EvvotiaAddInGetSupertip(Office.IRibbonControl control)
        {
            if (control.Id.StartsWith(_vfrPrefix))
                return string.Empty;

            var procedure = GetProcedure(control.Id);
            if (procedure != null)
                return procedure.Description;

            return _evvotiaCommands.GetScreenTip(GetSelectedItem(control.Id));
        }

        /// <summary>
        /// A licence can be requested while none is valid; every other control that asks needs a
        /// valid licence.
        /// </summary>
        public bool EvvotiaAddInGetEnabled(Office.IRibbonControl control)
        {
            if (control.Id == "EvvotiaRequestLicence")
                return !_licenceIsValid;

            return _licenceIsValid;
        }

        public bool EvvotiaAddInGetPressed(Office.IRibbonControl control)
        {
            return control.Id == _selectedModeControlID || control.Id == _selectedOutputControlID;
        }

        /// <summary>The picture of an image attribute of the ribbon: Images\{imageId}.png beside the add-in; none when there is no such file.</summary>
        public stdole.IPictureDisp EvvotiaAddInLoadImage(string imageId)
        {
            var folder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            var file = Path.Combine(folder, "Images", imageId + ".png");
            if (!File.Exists(file))
                return null;

            using (var image = Image.FromFile(file))
            {
                return PictureConverter.ImageToPictureDisp(image);
            }
        }

        /// <summary>The mode, output and basket menus show the picture of the item chosen in them (Images\{control id}.png).</summary>
        public stdole.IPictureDisp EvvotiaAddInGetImage(Office.IRibbonControl control)
        {
            return EvvotiaAddInLoadImage(GetSelectedItem(control.Id));
        }

        public void EvvotiaShowOutlineCommand(Office.IRibbonControl control)
        {
            if (_applicationObject.ActiveWindow != null)
                _applicationObject.ActiveWindow.DisplayOutline = true;
        }

        public void EvvotiaHideOutlineCommand(Office.IRibbonControl control)
        {
            if (_applicationObject.ActiveWindow != null)
                _applicationObject.ActiveWindow.DisplayOutline = false;
        }

        /// <summary>The item chosen in the mode, output or basket menu; any other control itself.</summary>
        private string GetSelectedItem(string controlId)
        {
            switch (controlId)
            {
                case "EvvotiaModesMenu": return _selectedModeControlID;
                case "EvvotiaOutputMenu": return _selectedOutputControlID;
                case "EvvotiaCreateBasketMenu": return _selectedBasketControlID;
                default: return controlId;
            }
        }

        /// <summary>The procedure of a procedures menu item; null for other controls.</summary>
        private Procedure GetProcedure(string controlId)
        {
            string prefix = controlId.StartsWith(_procPrefix) ? _procPrefix : controlId.StartsWith(_topProcPrefix) ? _topProcPrefix : null;
            if (prefix == null || _procedures == null)
                return null;

            return _procedures[controlId.Substring(prefix.Length).Replace(_procSeparator, ",")];
        }

        private partial class EvvotiaCommands
        {
            /// <summary>
            /// The XLL's menu text ids of the modes menu and of its items, by which a click on a
            /// mode is told from the menu.
            /// </summary>
            static EvvotiaCommands()
            {
                MapOfCommandsToMenuID.Add("EvvotiaModesMenu", MenuStrings.XLL_EVVOTIA_MODE_TXT);
                MapOfCommandsToMenuID.Add("EvvotiaNormalMode", MenuStrings.XLL_EVVOTIA_NORM_TIP);
                MapOfCommandsToMenuID.Add("EvvotiaCompareMode", MenuStrings.XLL_EVVOTIA_COMP_TIP);
                MapOfCommandsToMenuID.Add("EvvotiaExceptionMode", MenuStrings.XLL_EVVOTIA_EXCP_TIP);
            }
        }

        #endregion

        #region State kept for the commands

        /// <summary>
        /// COM objects of Excel that a command no longer holds are released only when their
        /// wrappers are collected, so each command collects before and after it runs.
        /// </summary>
        private static void ForceGarbageCollection()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>The XLL keeps the active sheet's row height and wrap mode, which its layout commands restore.</summary>
        private void SetCurrentRowHeightAndWrapMode()
        {
            Execute("g_fnSetCurrentRowHeightAndWrapMode");
        }

        private OutputDirection GetEvvotiaOutputMode(int buttonState)
        {
            return (buttonState & VerticalOutputState) != 0 ? OutputDirection.Vertical : OutputDirection.Horizontal;
        }

        /// <summary>Chooses the output menu's item from the XLL's button state.</summary>
        private void SetEvvotiaOutputModeString()
        {
            _selectedOutputControlID = GetEvvotiaOutputMode(GetButtonState()) == OutputDirection.Vertical ? "EvvotiaVertical" : "EvvotiaHorizontal";
        }

        /// <summary>
        /// The option of the selected cell ("id|code|type" from the XLL) among the current
        /// vehicle's options of the item: matched by type and code, else by id; null when none.
        /// </summary>
        private IOption GetCurrentOption(IItemValue itemValue)
        {
            int optionId;
            string optionCode;
            OptionType optionType;
            var vehicle = GetCurrentVehicle(false);
            if (itemValue == null || vehicle == null || !GetCurrentOptionPackCode(out optionId, out optionCode, out optionType))
                return null;

            var options = vehicle.GetOptions(itemValue.Item);
            if (options == null)
                return null;

            return options.FirstOrDefault(o => o.Type == optionType && o.Code == optionCode) ?? options.FirstOrDefault(o => o.Id == optionId);
        }

        /// <summary>
        /// Edits the selected equipment: the cell decides whether its value (ManageSegment) or its
        /// option (ManageOption) is edited, and a built option is edited in its place.
        /// </summary>
        private void Open_UDVManager()
        {
            IVehicle vehicle = null;
            IItemValue itemValue = null;
            IOption theOption = null;
            var optionNotFound = false;
            var builtOption = false;
            var openMode = OpenMode.ManageSegment;

            SetContextAndPrepareDialog(() => SetVehicleAndOption(ref vehicle, ref itemValue, ref theOption, ref optionNotFound, ref builtOption, ref openMode));

            if (!IsCurrentDatabaseAvailable() || vehicle == null || itemValue == null)
                return;

            // The cell named an option the vehicle does not have, and no built option stands in.
            if (optionNotFound && theOption == null)
            {
                StylesManager.ShowNotification((IntPtr)_applicationObject.Hwnd, 61050);
                return;
            }

            var schemaElement = GetSelectedSchemaElement(vehicle);
            new CoreDialogsHelper().ShowUDVManager(new UDVParameters
            {
                Owner = (IntPtr)_applicationObject.Hwnd,
                Vehicle = vehicle,
                ItemValue = itemValue,
                OpenMode = openMode,
                Option = theOption,
                RefreshData = () =>
                {
                    RefreshUDV();
                    ExcelUtils.SetFocus(_applicationObject);
                },
                SelectedId = schemaElement == null ? 0 : schemaElement.Id
            });
        }

        #endregion
    }
}
