/*
 * Routes the Excel ribbon's button clicks to their handlers. EvvotiaAddInCommand resets the
 * workbook context and then chooses a path by control Id. Procedure-prefixed Ids run
 * g_fnCallProcedure. Report-prefixed Ids open a report file and turn error codes into
 * notifications. All other Ids update ribbon selection state, then dispatch on the function name
 * looked up for the control. Every path ends with g_fnShowDisplay, a forced collection and a full
 * ribbon invalidation. The helpers below clear or refresh WLTP data, open the control panel on a
 * chosen tab, loop the query wizard until its output succeeds or the dialog is dismissed, and
 * create a task for a chosen database with the matching orientation.
 */
namespace TalriVo
{
    using System;
    using System.Runtime.InteropServices;
    using Extensibility;
    using Microsoft.Win32;
    using Office = Microsoft.Office.Core;
    using System.Windows.Forms;
    using EVVOTIA.V5.Core.Api;
    using log4net;
    using EVVOTIA.V5.Shared.UI.Styles;
    using EVVOTIA.V5.Shared.UI.Languages;
    using Microsoft.Office.Interop.Excel;
    using Excel = Microsoft.Office.Interop.Excel;
    using EVVOTIA.V5.Core.UI;
    using System.Collections.Generic;
    using EVVOTIA.V5.Shared.Settings;
    using System.Linq;
    using EVVOTIA.V5.Core.Api.Interface;
    using EVVOTIA.V5.Shared.Configuration;
    using EVVOTIA.V5.V5Monitor.Shared;
    using EVVOTIA.V5.Shared.Messaging;
    using EVVOTIA.V5.Shared.Licencing;
    using static EVVOTIA.V5.Core.Api.NativeMethods;
    using EVVOTIA.V5.Shared.Model;
    using EVVOTIA.V5.UI.DefOfSpecs;

    /// <summary>
    ///   The object for implementing an Add-in.
    /// </summary>
    public partial class Connect : Office.IRibbonExtensibility
    {
        public void EvvotiaAddInCommand(Microsoft.Office.Core.IRibbonControl control)
        {
            // A forced collection runs here and again at the end, so each command runs between two
            // collections.
            ForceGarbageCollection();

            Connect._Log.DebugFormat("EvvotiaAddInCommand Control = {0} Addin ", control.Id);

            // The reset runs before any branch, so every command starts from a reset workbook
            // context instead of one left by the previous click.
            TalriVo.WorkbookContext.Reset();

            // A procedure button carries its procedure name in the control Id after the prefix.
            // Each separator is replaced by a comma, so a suffix "A<sep>B" becomes the argument
            // string "A,B" for g_fnCallProcedure.
            if (control.Id.StartsWith(_procPrefix))
            {
                var p = control.Id.Substring(_procPrefix.Length);
                p = p.Replace(_procSeparator, ",");
                Execute("g_fnCallProcedure", p);

                Stats.AddStats(Stats.KEY.ProcedureRun, new ProcStats { Procedure = p});
            }
            else if (control.Id.StartsWith(_topProcPrefix))
            {
                var p = control.Id.Substring(_topProcPrefix.Length);
                p = p.Replace(_procSeparator, ",");
                Execute("g_fnCallProcedure", p);

                Stats.AddStats(Stats.KEY.ProcedureRun, new ProcStats { Procedure = p});
            }
            else if (control.Id.StartsWith(_vfrPrefix))
            {
                // Underscores in the Id stand for spaces in the file name. For example, the suffix
                // "Sales_Report" opens "Sales Report".
                var vfrFile = control.Id.Substring(_vfrPrefix.Length).Replace("_", " ");
                
                // The initial NoAccess value is replaced by the value OpenVfrFile returns. The
                // wait cursor is disposed once that call leaves the using block.
                ErrorCodes result = ErrorCodes.NoAccess;
                using (new WaitCursor())
                {
                    result = _vfReportManager.OpenVfrFile(vfrFile);
                }
                // Each failure code is sent through Client.Send with the licence number and also
                // shown in a local notification. Any other code, success included, reaches default
                // and shows nothing.
                switch (result)
                {
                    case ErrorCodes.FileDoesntExist:
                        Client.Send(61029, new object[] { vfrFile }, NotificationType.Error, NotificationSource.Shell, "", this._licenceNr);
                        ShowReportNotification(61029, vfrFile);
                        break;

                    case ErrorCodes.FailOpen:
                        Client.Send(61030, new object[] { vfrFile }, NotificationType.Error, NotificationSource.Shell, "", this._licenceNr);
                        ShowReportNotification(61030, vfrFile);
                        break;

                    case ErrorCodes.NoAccess:
                        // For NoAccess the message shows only the host part of the endpoint. If
                        // the endpoint is not a valid absolute URI, the Uri constructor throws and
                        // the raw endpoint string is shown instead.
                        string endpoint = string.Empty;
                        try
                        {
                            endpoint = new Uri(_vfReportManager.VFReportEndpoint).Host;
                        }
                        catch
                        {
                            endpoint = _vfReportManager.VFReportEndpoint;
                        }
                        Client.Send(61025, new object[] { endpoint }, NotificationType.Error, NotificationSource.Shell, "", this._licenceNr);
                        ShowReportNotification(61025, endpoint);
                        break;

                    case ErrorCodes.AccessDenied:
                        // For AccessDenied the licence number itself is the message parameter.
                        Client.Send(61026, new object[] { this._licenceNr }, NotificationType.Error, NotificationSource.Shell, "", this._licenceNr);
                        ShowReportNotification(61026, this._licenceNr);
                        break;

                    default:
                        break;
                }
            }
            else
            {
                // This runs for every command that matched no prefix, before either switch.
                SetCurrentRowHeightAndWrapMode();

                // This first switch only records ribbon menu selections. The second switch, keyed
                // on the function name, still runs afterwards for the same control.
                switch (control.Id)
                {
                    case "EvvotiaNormalMode":
                    case "EvvotiaCompareMode":
                    case "EvvotiaExceptionMode":
                        // The clicked mode is stored and the modes menu redrawn only when the menu
                        // ID for the modes menu differs from the one for the clicked control.
                        if (EvvotiaCommands.GetMenuID("EvvotiaModesMenu") != EvvotiaCommands.GetMenuID(control.Id))
                        {
                            this._selectedModeControlID = control.Id;
                            InvalidateRibbonControl("EvvotiaModesMenu");
                        }
                        break;

                    // Output direction and basket choices are stored unconditionally. Their menu
                    // is invalidated so Office queries its displayed state again.
                    case "EvvotiaHorizontal":
                    case "EvvotiaVertical":
                        this._selectedOutputControlID = control.Id;
                        InvalidateRibbonControl("EvvotiaOutputMenu");
                        break;

                    case "EvvotiaKeepHighlighted":
                    case "EvvotiaRemoveHighlighted":
                        this._selectedBasketControlID = control.Id;
                        InvalidateRibbonControl("EvvotiaCreateBasketMenu");
                        break;

                    case "EvvotiaQuery":
                        // The query button recomputes the output mode string and then refreshes
                        // the output menu rather than its own control.
                        SetEvvotiaOutputModeString();
                        InvalidateRibbonControl("EvvotiaOutputMenu");
                        break;

                    case "EvvotiaVFReportHelp":
                        StylesManager.ShowTutorial(new IntPtr(_applicationObject.Hwnd), "KeyVfrMenuTxt", "VolumeForecast", true);
                        break;

                    case "EvvotiaProceduresHelp":
                        StylesManager.ShowTutorial(new IntPtr(_applicationObject.Hwnd), "KeyProcTitle", "Procedures", true);
                        break;

                    default:
                        break;
                }

                // Usage is recorded for every command that reaches this point, with the key
                // derived from the control Id and null as the payload.
                Stats.AddStats(Stats.GetUsageStatsKeyFromControlId(control.Id), null);

                // Dispatch here uses the function name mapped to the control, so one function can
                // serve several controls. A name with no case goes to default and is executed by
                // name.
                switch (_evvotiaCommands.GetFunction(control.Id))
                {
                    #region WLTP
                    case "RemoveWLTPData":
                        RemoveWLTPData();
                        break;
                    case "ShowWLTPV5Monitor":
                        ShowNotifications(true);
                        break;
                    case "ShowWLTPHelp":
                        ShowWLTPHelp();
                        break;
                    case "RefreshWLTPData":
                        RefreshWLTPData(true);
                        break;
                    #endregion

                    #region Help

                    case "RunSystemDiag":
                        RunSystemDiagnostic();
                        break;

                    case "ShowAboutV5":
                        ShowAboutV5();
                        break;

                    case "ShowHelp":
                        ShowHelp();
                        break;

                    case "SearchForKnowledgeArticle":
                        SearchForKnowledgeArticle();
                        break;

                    case "OpenSupportCase":
                        OpenSupportCase();
                        break;

                    #endregion

                    case "g_fnViewer":
                        Open_OptionViewer();
                        break;

                    case "g_fnOptionsForAdd":
                        Run_BuildOrUnbuildOption(true);
                        break;

                    case "g_fnOptionsForRemove":
                        Run_BuildOrUnbuildOption(false);
                        break;

                    case "g_fnSegments":
                        Open_SegmentManager();
                        break;

                    case "g_fnDuplicateVehicle":
                    case "g_fnRemoveEdited":
                    case "g_fnDeleteVehicle":
                        // These three edit commands run their procedure only when
                        // CheckIncludesOptions returns true.
                        if (CheckIncludesOptions())
                        {
                            Execute(_evvotiaCommands.GetFunction(control.Id));
                        }
                        break;

                    case "g_fnDeleteEquipment":
                        if (CheckIncludesOptions())
                        {
                            var successCode = 0;
                            // The UDV manager opens in view mode only when the result's text
                            // parses to a positive integer. For example "3" opens it, while null,
                            // "0" or non-numeric text skips it.
                            var result = Execute(_evvotiaCommands.GetFunction(control.Id));
                            if (result != null && int.TryParse(result.ToString(), out successCode) && successCode > 0)
                            {
                                Open_UDVManager(OpenMode.View);
                            }
                        }
                        break;

                    case "g_fnAddStandardEquipment":
                        Open_UDVManager(OpenMode.Add);
                        break;

                    case "g_fnEditEquipment":
                        Open_UDVManager();
                        break;

                    case "g_fnSaveSomething":
                        // Unlike the default path, this passes true as an extra argument to the
                        // procedure.
                        Execute(_evvotiaCommands.GetFunction(control.Id), true);
                        break;

                    case "g_fnSaveUDV":
                        Open_UDVCommit();
                        break;

                    case "g_fnDatabaseSelect":
                        Open_SelectDatabase();
                        break;

                    case "g_fnNewWizard":
                        Open_Wizard();
                        break;

                    case "g_fnQuery":
                        Open_Query();
                        break;

                    case "g_fnChoose":
                        Open_Choose();
                        break;

                    case "g_fnOrganise":
                        Open_OrganiseVehicles();
                        break;

                    case "g_fnControlPanel":
                        Open_ControlPanel(control);
                        break;

                    case "g_fnShowNotification":
                        ShowNotifications(false);
                        break;

                    case "g_fnExportNotification":
                        ExportNotifications();
                        break;

                    case "g_fnInstallLicence":
                        InstallLicence();
                        break;

                    case "g_fnRequestLicence":
                        RequestLicence();
                        break;
                    case "g_fnManualValidateLicence":
                        ManualValidateLicence();
                        break;
                    case "g_fnRefreshData":
                        RefreshData();
                        break;

                    case "g_fnHorizontal":
                        RefreshData_ToHorizontalLayout();
                        break;

                    case "g_fnVertical":
                        RefreshData_ToVerticalLayout();
                        break;

                    case "g_fnColWidthAuto":
                        // Column width commands apply only while a EVVOTIA worksheet is active.
                        // ColWidth is set first so a later refresh keeps the chosen width mode.
                        if (Convert.ToBoolean(Execute("g_fnIsEVVOTIAWorksheetActive")))
                        {
                            ColWidth = ColumnWidth.Auto;
                            Execute(_evvotiaCommands.GetFunction(control.Id));
                        }
                        break;

                    // Reduce and increase both switch the width mode to manual and call
                    // g_fnColWidthDefault. They differ only in its flag: false for reduce, true
                    // for increase.
                    case "g_fnColWidthReduce":
                        if (Convert.ToBoolean(Execute("g_fnIsEVVOTIAWorksheetActive")))
                        {
                            ColWidth = ColumnWidth.Manual;
                            Execute("g_fnColWidthDefault", false);
                        }
                        break;

                    case "g_fnColWidthIncrease":
                        if (Convert.ToBoolean(Execute("g_fnIsEVVOTIAWorksheetActive")))
                        {
                            ColWidth = ColumnWidth.Manual;
                            Execute("g_fnColWidthDefault", true);
                        }
                        break;

                    default:
                        Connect._Log.DebugFormat("EvvotiaAddInCommand Control = {0} Function = {1} ", control.Id, _evvotiaCommands.GetFunction(control.Id));
                        Execute(_evvotiaCommands.GetFunction(control.Id));
                        break;
                }
            }

            // This runs after every command path, including the procedure and report paths.
            Execute("g_fnShowDisplay");

            ForceGarbageCollection();

            // The whole ribbon is invalidated, so Office re-reads the state callbacks of every
            // control after the command.
            InvalidateRibbon();


        }

        /// <summary>
        /// Shows a report command's message. Apart from EvvotiaAddInCommand, which so names no WPF
        /// type and also runs where WPF cannot be loaded (Mono).
        /// </summary>
        private void ShowReportNotification(int messageId, object parameter)
        {
            // The single parameter is wrapped in an array, and the notification is parented to the
            // Excel main window handle.
            StylesManager.ShowNotification(new IntPtr(_applicationObject.Hwnd), messageId, new object[] { parameter }, "", false);
        }

        private void RemoveWLTPData()
        {
            // The current selection is used first. An empty selection falls back to every vehicle
            // in the current query result.
            var vehicles = GetSelectedVehicles();
            //if no vehicle is select than clear all the tasks
            if (vehicles.Count() == 0)
            {
                vehicles = GetCurrentQueryResult().Vehicles;
            }
            if(vehicles != null && vehicles.Count() > 0)
            {
                // Each vehicle has its WLTP edits cleared and its note removed before a single
                // workbook refresh covers them all.
                foreach (IVehicle vh in vehicles)
                {
                  vh.ClearWLTPEdits(true);
                  g_fnClearNote(vh.Index);  
                }
                
                ExecuteRefreshWorkbook(true);
                //If there is no task with WLTP, clear the flag
                if(GetCurrentQueryResult().Vehicles.Where(x => x.Status.HasFlag(VehicleStatus.WLTPEdited)).Count()==0)
                {
                    // The check above re-reads GetCurrentQueryResult after the refresh and scans
                    // all vehicles, not just the cleared ones. The session flag is cleared only
                    // when none still has WLTPEdited.
                    var context = WorkbookContext.GetCurrent(); 
                    context.Session.ClearCurrentTaskWLTPFlag();
                }
            }
        }


        private void ShowWLTPHelp()
        {
            StylesManager.ShowTutorial(new IntPtr(_applicationObject.Hwnd), "KeyWLTP", "WLTP", true);
        }
        private void RefreshWLTPData(bool userSelections = true)
        {
            // Excel alerts are suppressed for the refresh, and the saved value is restored before
            // each of the two returns.
            bool _displayAlerts = _applicationObject.DisplayAlerts;
            _applicationObject.DisplayAlerts = false;
            bool isQueryIncOptsAndIncent = IsQueryIncludingOptionsAndIncentives() ;

            // Without options and incentives in the query, the user is routed through
            // IncludeOptionsAndIncentivesAndRunQuery and no WLTP refresh happens in this call.
            if (!isQueryIncOptsAndIncent)
            {
                IncludeOptionsAndIncentivesAndRunQuery(_FUNCTIONALITY_REQUIRES_INCLUDINGOPTIONS_MESSAGEID);
                _applicationObject.DisplayAlerts = _displayAlerts;
                return;
            }

            IEnumerable<IVehicle> internalCarVehicles = null;
            IEnumerable<IVehicle> udvVehicles = null;
            var currentQueryResult = GetCurrentQueryResult();

            // The selection is split into UDV and non-UDV groups, and each group is kept only if
            // it is non-empty. When neither group is kept, the whole query result is used. For
            // example, selecting only two UDVs leaves internalCarVehicles null, so the proxy
            // service is not called.
            if (userSelections)
            {
                var selectedVehicles = GetSelectedVehicles();
                var selectedUdvVehicles = selectedVehicles.Where(v => v.IsUDV);
                selectedVehicles = selectedVehicles.Where(v => !v.IsUDV);

                if (selectedVehicles.Any())
                {
                    internalCarVehicles = selectedVehicles;
                }
                if (selectedUdvVehicles.Any())
                {
                    udvVehicles = selectedUdvVehicles;
                }
                if (internalCarVehicles == null && udvVehicles == null)
                {
                    internalCarVehicles = currentQueryResult.Vehicles.Where(v => !v.IsUDV);
                    udvVehicles = currentQueryResult.Vehicles.Where(v => v.IsUDV);
                }
            }
            else
            {
                internalCarVehicles = currentQueryResult.Vehicles.Where(v => !v.IsUDV);
                udvVehicles = currentQueryResult.Vehicles.Where(v => v.IsUDV);
            }

            // UDV vehicles are not sent to the proxy service. Each gets note 61129 in the UI
            // language, built with its UID.
            if (udvVehicles != null && udvVehicles.Any())
            {
                var notificationManager = new NotificationManager(null);
                foreach (IVehicle udvVehicle in udvVehicles)
                {
                    string note = notificationManager.GetNotificationText(61129, UISettings.ISOLanguage, new object[] { udvVehicle.UID });
                    g_fnAddNote(udvVehicle.Index, note);
                }
            }

            // && binds tighter than ||, so the service runs only for a non-null non-UDV group, and
            // the refresh runs when it returns true or whenever udvVehicles is non-null, even if
            // empty. With userSelections false, udvVehicles is always non-null, so the refresh
            // always runs.
            if (internalCarVehicles != null && _wltpProxyService.RefreshWLTPData(currentQueryResult, internalCarVehicles) ||
                udvVehicles != null)
            {
                try
                {
                    // Reading ActiveSheet is only a probe. If it throws, the first sheet whose
                    // type is worksheet is activated before the workbook refresh.
                    Excel.Worksheet activeSheet = _applicationObject.ActiveSheet;
                }
                catch (Exception)
                {
                    foreach (Excel.Worksheet sheet in _applicationObject.Sheets)
                    {
                        if (sheet.Type == XlSheetType.xlWorksheet)
                        {
                            sheet.Activate();
                            break;
                        }
                    }
                }
                ExecuteRefreshWorkbook(true);
            }

           _applicationObject.DisplayAlerts = _displayAlerts;
        }

        private void Open_ControlPanel(Microsoft.Office.Core.IRibbonControl control)
        {
            // Tab 6 is used for the control panel box and tab 5 for volumes. Any other control
            // passes -1.
            int startTab = -1;
            if (control.Id == "EvvotiaControlPanelBox")
            {
                startTab = 6;
            }
            else if(control.Id == "EvvotiaVolumes")
            {
                startTab = 5;
            }
            var context = this.WorkbookContext;
            // The follow-up steps below run only when the control panel dialog returns true.
            if (new CoreDialogsHelper().ShowControlPanel(new IntPtr(_applicationObject.Hwnd), new DatabaseManager(), context.Database, context.SessionManager, context.Session, _applicationObject, new LicenceManager(), _applicationObject.ActiveWindow.Caption, context.DatabaseName, context.SubjectGroupName, context.Query == null ? string.Empty : context.Query.Name, startTab, new LogMgr()))
            {
                Execute("g_fnControlPanelTaskRefresh");

                // With no task open, the default database stored in the registry is compared with
                // the context's database. When they differ, its info is looked up by name among
                // the available databases and applied, and a status message names it.
                if (context.TaskID == 0)
                {
                    string defaultDatabase = _EVVOTIASettings.Query<string>(SourceSettings.REGISTRY, "User", "Database");
                    if (defaultDatabase != context.DatabaseName)
                    {
                        var defaultDatabaseInfo = context.AvailableDatabases.FirstOrDefault(d => d.Name == defaultDatabase);
                        g_fnSetDefaultDatabaseInfo(defaultDatabase, defaultDatabaseInfo.DefaultSubjectGroupId);

                        UserNotification um = new UserNotification();
                        um.SetStatusMessage(61052, new[] { defaultDatabaseInfo.Description });
                    }
                }
                else if (QueryHasAtleastOneVehicle())
                {
                    // With a task that has at least one vehicle, tab 6 first shows a message about
                    // built and unbuilt options, and every other tab refreshes directly. A task
                    // with no vehicles is not refreshed.
                    if (startTab == 6)
                    {
                        DisplayMessage_AboutOptionsBuiltUnbuilt_Then_RefreshData();
                    }
                    else
                    {
                        RefreshData();
                    }
                }

                // Button state and selection handling are updated after every confirmed dialog,
                // whichever branch ran.
                Execute("g_fnUpdateButtonState");
                Execute("g_fnDocumentSelectChange");
            }
        }

        private bool QueryHasAtleastOneVehicle()
        {
            var currentQueryResult = GetCurrentQueryResult();

            // A null result or a null vehicle list counts as having no vehicles. Otherwise the
            // list is materialised to count it.
            return currentQueryResult != null
                   && currentQueryResult.Vehicles != null
                   && currentQueryResult.Vehicles.ToList().Count() > 0;
        }

        private void Open_Wizard()
        {
            // data is assigned only inside the callback passed to SetContextAndPrepareDialog, so
            // it stays null unless that method invokes the callback.
            QuerySharedData data = null;
            var errorMessages = new List<string>();

            var context = WorkbookContext;
            SetContextAndPrepareDialog(() =>
            {
                data = new QuerySharedData(context.SessionManager)
                {
                    Databases = context.AvailableDatabases,
                    LastUsedDatabases = GetLastUsedDatabases(context.AvailableDatabases),
                    IsAppendQuery = false,
                    IsNewQuery = true,
                    LicenceManager = _licenceManager
                };
            });

            bool runAgain = false;
            do
            {
                // runAgain is reset at the top of each pass, so only a failed OutputQuery in that
                // pass reopens the wizard. A dialog that returns false ends the loop.
                runAgain = false;

                bool successQuerry = new CoreDialogsHelper().ShowQueryWizard(new IntPtr(_applicationObject.Hwnd), data, errorMessages);
                if (successQuerry)
                {
                    if (data.SelectedManagerType != null)
                    {
                        string procedureName = null;
                        // Validation and Segments choose a procedure that runs after
                        // SetTaskDatabase. Organise sets the database and opens the segment
                        // manager itself, leaving procedureName empty so nothing else runs. Any
                        // other type leaves procedureName null, so no procedure runs.
                        switch (data.SelectedManagerType)
                        {
                            case ManagerType.Validation:
                                procedureName = "g_fnValMain";
                                break;
                            case ManagerType.Segments:
                                procedureName = "g_fnCurrMan";
                                break;
                            case ManagerType.Organise:
                                procedureName = string.Empty;
                                SetTaskDatabase(WorkbookContext.DatabaseName, data);
                                Open_SegmentManager();
                                break;
                        }
                        if (!string.IsNullOrEmpty(procedureName))
                        {
                            SetTaskDatabase(WorkbookContext.DatabaseName, data);
                            Execute(procedureName);
                        }
                    }
                    else
                    {
                        var title = LanguageManager.GetLanguageString("KeyNewQueryWizard");
                        // When output fails, the wizard reopens in Edit mode with the same data
                        // and the collected error messages.
                        if (!OutputQuery(data, errorMessages, title, true))
                        {
                            runAgain = true;
                            data.DialogType = QueryDialogType.Edit;
                        }
                    }
                }
            } while (runAgain);
            // The context captured before the loop is disposed once, after the wizard has
            // finished.
            context.Dispose();
        }

        private void SetTaskDatabase(string currentTaskDatabase, QuerySharedData data)
        {
            // The selected subject group must have a value. Its key is the id used both for the
            // default setting and for the task.
            int sgpId = data.SelectedSubjectGroup.Value.Key;

            g_fnSetDefaultDatabaseInfo(data.SelectedDatabase.Name, sgpId);

            bool newDatabase = currentTaskDatabase != data.SelectedDatabase.Name;

            // A new task is created when no task exists, when the database changed, or when the
            // task's sheet already holds data. Otherwise the existing task only receives the new
            // subject group.
            if (this.WorkbookContext.TaskID == 0 || newDatabase || g_fnHasDataInSheet(this.WorkbookContext.TaskID))
            {
                // Database selection changed.
                short taskID = -1;
                var result = ExcelExecute("g_fnCreateEvvotiaTaskEx", data.SelectedDatabase.Name, sgpId, true);

                // Creation counts as successful only if the result parses to a short of at least
                // 1. A failure is only logged, and orientation is still applied.
                if (result == null || !short.TryParse(result.ToString(), out taskID) || taskID < 1)
                {
                    _Log.Error("Failed to show Database Select dialog.");
                }
                HorizontVerticalOrientation(data);
            }
            else
            {
                g_fnSetSubjectGroup(this.WorkbookContext.TaskID, sgpId);
            }

            // The database and subject group are recorded as last used on both branches.
            AddLastDatabase(data.SelectedDatabase, sgpId);
        }

        private void HorizontVerticalOrientation(QuerySharedData data)
        {
            // for DBS & other types of databases set Horizontal by default
            if (!IsSpecsDatabase(data.SelectedDatabase.Name))
            {
                data.IsVertical = false;
                // Every database that is not a specs database gets horizontal output, whatever the
                // saved output mode.
                Execute("g_fnHorizontal");
            }
            else
            {
                // else set output settings from registry
                data.IsVertical = (GetEvvotiaOutputMode(GetButtonState()) == OutputDirection.Vertical);

                // For specs databases the orientation from the button state is applied by running
                // the matching layout procedure.
                if (data.IsVertical)
                {
                    Execute("g_fnVertical");
                }
                else
                {
                    Execute("g_fnHorizontal");
                }
            }
        }

        private bool IsSpecsDatabase(string databaseName)
        {
            // A null or empty name is never treated as a specs database.
            if (string.IsNullOrEmpty(databaseName))
            {
                return false;
            }
            // Specs databases are recognised only by their first letter, and the match is
            // case-sensitive. For example "Alpha" matches, but "alpha" and "Beta" do not.
            return databaseName.StartsWith("A") ||
                   databaseName.StartsWith("H") ||
                   databaseName.StartsWith("N") ||
                   databaseName.StartsWith("O") ||
                   databaseName.StartsWith("S") ||
                   databaseName.StartsWith("W");
        }

    }
}
