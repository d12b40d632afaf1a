/*
 * Opens the query, choose-vehicle and organise-vehicle dialogs for the active workbook, then runs
 * the query the user confirmed and writes the result back to the workbook. Each Open_ method
 * builds a QuerySharedData from the workbook context, using either the workbook's existing query
 * or its stored database and subject group, and passes it to a CoreDialogsHelper dialog. When the
 * dialog returns true, OutputQuery copies the dialog flags onto the query, records version items
 * and usage stats, and calls RunAndRefreshWorkBook, which runs or re-reads the query and has the
 * workbook display it. PreOrganiseChooseAppendMode is state shared between calls: Choose and
 * Organise save the query's AccumulateResults in it, and Open_Query uses a saved value ahead of
 * the query's own and clears it after a successful run. Database selection either creates a new
 * task or switches the subject group on the current one, and records the database as last used.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System;
using EVVOTIA.V5.Core.UI;
using EVVOTIA.V5.Core.Api.Interface;
using System.Collections.Generic;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.Core.Api;
using static EVVOTIA.V5.Core.Api.NativeMethods;
using System.IO.Compression;
using System.Windows;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using EVVOTIA.V5.Shared.Licencing;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.Messaging;

namespace TalriVo
{
    public partial class Connect : IRibbonExtensibility
    {
        #region Query and Choose ==============================================

        /// <summary>
        /// Shows the query wizard seeded from the workbook's query, or from the stored database and
        /// subject group when the workbook has none, and outputs the result only when the wizard
        /// returns true.
        /// </summary>
        private void Open_Query()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            // Returns before any dialog opens when the current database is not available.
            if (!IsCurrentDatabaseAvailable())
            {
                return;
            }
            // A blank workbook is added when none is open, so the context read next and the later
            // output have a workbook to work with.
            if (_applicationObject.Workbooks.Count == 0)
            {
                _applicationObject.Workbooks.Add();
            }

            var context = this.WorkbookContext;

            // The same data object goes to the wizard and then to OutputQuery, which reads the
            // append, options and specs flags from it after the wizard returns.
            QuerySharedData data = new QuerySharedData(context.SessionManager)
            {
                Databases = context.AvailableDatabases,
                LicenceManager = _licenceManager
            };

            // Collects stat keys from the wizard; OutputQuery adds each one as its own stats
            // entry.
            List<string> queryStats = new List<string>();

            // With no query in the workbook, the database is matched by name and the subject group
            // by key; if no subject group key matches, FirstOrDefault yields the default pair (0,
            // null).
            if (context.Query == null)
            {
                data.SelectedDatabase = data.Databases.FirstOrDefault(d => d.Name == context.DatabaseName);
                data.SelectedSubjectGroup = data.SelectedDatabase.GetSubjectGroups().FirstOrDefault(s => s.Key == context.SubjectGroupID);
                data.CurrentSession = context.Session;
                // CurrentQuery is not assigned in this branch, so this block runs only if the
                // QuerySharedData constructor already set it.
                if (data.CurrentQuery != null)
                {
                    // A value saved earlier by Choose or Organise takes priority over the query's
                    // own AccumulateResults.
                    if (PreOrganiseChooseAppendMode.HasValue)
                        data.IsAppendQuery = PreOrganiseChooseAppendMode.Value;
                    else
                        data.IsAppendQuery = data.CurrentQuery.AccumulateResults;

                    data.IncludeOptionsIncentives = data.CurrentQuery.EnableOptionsIncentives;
                    data.IsFullSpecsFilter = data.CurrentQuery.IsFullSpecsFilter;
                }
            }
            else
            {
                data.CurrentQuery = context.Query;
                data.SelectedDatabase = context.Query.Session.Database;
                // Builds the subject group pair from the session's subject group ID and the code
                // of that session's subject group.
                data.SelectedSubjectGroup = new KeyValuePair<int, string>(context.Query.Session.SubjectGroupId, context.Query.Session.GetSubjectGroup().Code);
                data.CurrentSession = context.Query.Session;
                //If the user was in middle of organise mode earlier but finally switch to query and click ok , need to restore the append mode as orgainise mode
                if (PreOrganiseChooseAppendMode.HasValue)
                    data.IsAppendQuery = PreOrganiseChooseAppendMode.Value;
                else
                    data.IsAppendQuery = context.Query.AccumulateResults;

                data.IncludeOptionsIncentives = context.Query.EnableOptionsIncentives;
                data.IsFullSpecsFilter = context.Query.IsFullSpecsFilter;
                // The output direction is read from the current ribbon button state.
                data.IsVertical = GetEvvotiaOutputMode(GetButtonState()) == OutputDirection.Vertical;

                // Moves the benchmark vehicle UID to the front of the vehicle condition's
                // criteria. Example: criteria ["12","7","30"] with benchmark 7 gives index 1,
                // which is removed and reinserted at 0, giving ["7","12","30"]. If the UID is
                // already first or is not in the list, nothing changes.
                if (data.CurrentQuery.BenchmarkVehicleUID > 0)
                {
                    if (context.Query.Conditions.ToEnumerable().Any(c => c.Key.SchemaType == SchemaType.Vehicle))
                    {
                        var originalVehicleCondition = context.Query.Conditions.ToEnumerable().FirstOrDefault(c => c.Key.SchemaType == SchemaType.Vehicle);

                        // ToList gives a separate list, and it is written back to Criteria only
                        // when the order was changed.
                        var vehicles = originalVehicleCondition.Value.Criteria.ToList();
                        if (!vehicles[0].Equals(data.CurrentQuery.BenchmarkVehicleUID.ToString()) && vehicles.Contains(data.CurrentQuery.BenchmarkVehicleUID.ToString()))
                        {
                            int preIndex = vehicles.FindIndex(item => item == data.CurrentQuery.BenchmarkVehicleUID.ToString());
                            var value = vehicles[preIndex];
                            vehicles.RemoveAt(preIndex);
                            vehicles.Insert(0, value);
                            //Update Vehicle Selection
                            originalVehicleCondition.Value.Criteria = vehicles;
                        }
                    }
                }
            }

            // IsOrganiseOnly false makes RunAndRefreshWorkBook run the query rather than only
            // re-read its stored result.
            data.DialogType = QueryDialogType.Query;
            data.IsOrganiseOnly = false;
            // Restores the normal cursor before the modal wizard opens.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            CoreDialogsHelper coreDialogsHelper = new CoreDialogsHelper();
            bool result = coreDialogsHelper.ShowQueryWizard(new IntPtr(_applicationObject.Hwnd), data, queryStats);
            // On cancel nothing is output, and PreOrganiseChooseAppendMode keeps its value for the
            // next call.
            if (result)
            {
                string title = LanguageManager.GetLanguageString("KeyQuerybyconditions");
                // newWB is false, so the result is displayed in the current workbook. The non-null
                // stats list makes OutputQuery log each wizard stat.
                OutputQuery(data, queryStats, title, false);
                //Reset these values after query operation
                PreOrganiseChooseAppendMode = null;
            }

            context.Dispose();
        }

        /// <summary>
        /// Shows the query wizard in choose mode. It saves the query's AccumulateResults in
        /// PreOrganiseChooseAppendMode so a later Open_Query can restore the append mode.
        /// </summary>
        private void Open_Choose()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            if (!IsCurrentDatabaseAvailable())
            {
                return;
            }
            if (_applicationObject.Workbooks.Count == 0)
            {
                _applicationObject.Workbooks.Add();
            }
            var context = this.WorkbookContext;

            QuerySharedData data = new QuerySharedData(context.SessionManager)
            {
                Databases = context.AvailableDatabases,
                LicenceManager = _licenceManager
            };

            List<string> queryStats = new List<string>();

            if (context.Query == null)
            {
                _Log.Debug("Current query is invalid");
                data.SelectedDatabase = data.Databases.FirstOrDefault(d => d.Name == context.DatabaseName);
                data.SelectedSubjectGroup = data.SelectedDatabase.GetSubjectGroups().FirstOrDefault(s => s.Key == context.SubjectGroupID);
                data.CurrentSession = context.Session;
                if (data.CurrentQuery != null)
                {
                    // Saved before the dialog opens, so the value is kept even if the user
                    // cancels.
                    PreOrganiseChooseAppendMode = data.CurrentQuery.AccumulateResults;
                    data.IsAppendQuery = data.CurrentQuery.AccumulateResults;
                    data.IncludeOptionsIncentives = data.CurrentQuery.EnableOptionsIncentives;
                    data.IsFullSpecsFilter = data.CurrentQuery.IsFullSpecsFilter;
                }
            }
            else
            {
                int maxNumberOfVehicles = 0;
                // MaxNoOfVehicleExceeded fills maxNumberOfVehicles by ref. When the limit is
                // exceeded, the user sees a notification with that number and the dialog never
                // opens.
                if (((EVVOTIA.V5.Core.Api.Query)context.Query).MaxNoOfVehicleExceeded(ref maxNumberOfVehicles))
                {
                    StylesManager.ShowNotification(new IntPtr(_applicationObject.Hwnd), MessageStatsCode.MaximumNumberOfVScellsReached, string.Empty, false, maxNumberOfVehicles);
                    return;
                }
                data.CurrentQuery = context.Query;
                data.SelectedDatabase = context.Query.Session.Database;
                // Takes the subject group from the query itself, whereas Open_Query takes it from
                // the query's session.
                data.SelectedSubjectGroup = new KeyValuePair<int, string>(context.Query.SubjectGroup.Id, context.Query.SubjectGroup.Code);
                data.CurrentSession = context.Query.Session;
                PreOrganiseChooseAppendMode = context.Query.AccumulateResults;
                data.IsAppendQuery = context.Query.AccumulateResults;
                data.IncludeOptionsIncentives = context.Query.EnableOptionsIncentives;
                data.IsFullSpecsFilter = context.Query.IsFullSpecsFilter;
                data.IsVertical = GetEvvotiaOutputMode(GetButtonState()) == OutputDirection.Vertical;

                // When the query has no vehicle condition but the workbook holds vehicles, all
                // conditions are replaced by one Contains condition on the shown vehicles' UIDs.
                // Example: the sheet shows UIDs 101 and 205, so the criteria become ["101","205"].
                // The dialog then opens on what is already on the sheet.
                if (!data.CurrentQuery.Conditions.ToEnumerable().Any(c => c.Key.SchemaType == SchemaType.Vehicle))
                {
                    var benchMarkResult = GetCurrentQueryResult();
                    if (benchMarkResult != null && benchMarkResult.Vehicles != null && benchMarkResult.Vehicles.Count() > 0)
                    {
                        // The condition is keyed on the first vehicle-schema item found across all
                        // subjects of the session's subject group.
                        var benchmarkVehicles = new IItem[] { data.CurrentSession.GetSubjectGroup().Subjects.SelectMany(s => s.Items.Where(i => i.SchemaType == SchemaType.Vehicle)).FirstOrDefault() };

                        // Clear removes every existing condition, so only the new vehicle list
                        // survives into the dialog.
                        data.CurrentQuery.Conditions.Clear();
                        var condtion = data.CurrentQuery.CreateCondition();
                        condtion.OperatorType = OperatorType.Contains;
                        condtion.Criteria = new List<string>(benchMarkResult.Vehicles.Select(v => v.UID.ToString()));
                        data.CurrentQuery.Conditions.Add(benchmarkVehicles[0], condtion);
                    }
                }
            }


            // This uses the same wizard as Open_Query; only the dialog type and the output title
            // differ.
            data.DialogType = QueryDialogType.Choose;

            System.Windows.Forms.Cursor.Current = Cursors.Default;
            CoreDialogsHelper coreDialogsHelper = new CoreDialogsHelper();
            bool result = coreDialogsHelper.ShowQueryWizard(new IntPtr(_applicationObject.Hwnd), data, queryStats);
            if (result)
            {
                string title = LanguageManager.GetLanguageString("KeyChooseVehicleQuery");
                OutputQuery(data, queryStats, title, false);
            }

            context.Dispose();
        }

        /// <summary>
        /// Shows the organise-vehicles dialog for the workbook's existing query. No workbook is
        /// added here, and when the context has no query only the database list is seeded.
        /// </summary>
        private void Open_OrganiseVehicles()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            if (!IsCurrentDatabaseAvailable())
            {
                return;
            }

            var context = this.WorkbookContext;
            // Becomes true when the query already has a vehicle condition; ShowOrganiseVehicles
            // receives it to choose its mode.
            bool isChooseByMakeModel = false;

            QuerySharedData data = new QuerySharedData(context.SessionManager)
            {
                Databases = context.AvailableDatabases,
                LicenceManager = _licenceManager
            };

            if (context.Query != null)
            {
                data.CurrentQuery = context.Query;
                data.SelectedDatabase = context.Query.Session.Database;
                data.SelectedSubjectGroup = new KeyValuePair<int, string>(context.Query.SubjectGroup.Id, context.Query.SubjectGroup.Code);
                data.CurrentSession = context.Query.Session;
                // The query's previous append mode is saved before IsAppendQuery is forced to
                // true, so Open_Query can restore it later.
                PreOrganiseChooseAppendMode = data.CurrentQuery.AccumulateResults;
                // Organising always appends to the existing results.
                data.IsAppendQuery = true;
                data.IncludeOptionsIncentives = context.Query.EnableOptionsIncentives;
                data.IsFullSpecsFilter = context.Query.IsFullSpecsFilter;
                data.IsVertical = GetEvvotiaOutputMode(GetButtonState()) == OutputDirection.Vertical;

                if (data.CurrentQuery.Conditions.ToEnumerable().Any(c => c.Key.SchemaType == SchemaType.Vehicle))
                {
                    isChooseByMakeModel = true;
                }
                else
                {
                    // Uses the same rebuild as Open_Choose: sheet vehicles replace all conditions
                    // with a single Contains condition on their UIDs.
                    var organiseOnlyResult = GetCurrentQueryResult();
                    if (organiseOnlyResult != null && organiseOnlyResult.Vehicles != null && organiseOnlyResult.Vehicles.Count() > 0)
                    {
                        var benchmarkVehicles = new IItem[] { data.CurrentSession.GetSubjectGroup().Subjects.SelectMany(s => s.Items.Where(i => i.SchemaType == SchemaType.Vehicle)).FirstOrDefault() };
                        data.CurrentQuery.Conditions.Clear();
                        var condtion = data.CurrentQuery.CreateCondition();
                        condtion.OperatorType = OperatorType.Contains;
                        condtion.Criteria = new List<string>(organiseOnlyResult.Vehicles.Select(v => v.UID.ToString()));
                        data.CurrentQuery.Conditions.Add(benchmarkVehicles[0], condtion);
                    }
                }
            }

            data.DialogType = QueryDialogType.Choose;

            System.Windows.Forms.Cursor.Current = Cursors.Default;
            CoreDialogsHelper coreDialogsHelper = new CoreDialogsHelper();
            // Calls ShowOrganiseVehicles instead of the wizard; no stats list is collected on this
            // path.
            bool result = coreDialogsHelper.ShowOrganiseVehicles(new IntPtr(_applicationObject.Hwnd), data, isChooseByMakeModel);
            if (result)
            {
                string title = LanguageManager.GetLanguageString("KeyChooseVehicleQuery");

                //Organise operation ,No need to pass any query stats
                OutputQuery(data, null, title, false);
            }

            context.Dispose();
        }

        /// <summary>
        /// Rewrites the user setting Query/VersionInfo, a flat comma-separated list of pairs. In
        /// each pair, the odd-position entry is the key and the even-position entry before it is
        /// the value. The stored pairs are loaded into a map, where the first occurrence of a key
        /// wins. The setting is then replaced by pairs for data.VersionItems only, in their order.
        /// </summary>
        private void UpdateChooseVersionItems(QuerySharedData data)
        {
            try
            {
                if (data != null && data.VersionItems != null)
                {
                    string[] versionItemsStringArray = _EVVOTIASettings.Query(SourceSettings.User, "Query", "VersionInfo", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    if (versionItemsStringArray != null && versionItemsStringArray.Count() > 0)
                    {
                        Dictionary<string, string> versionId_Code_Hash = new Dictionary<string, string>();

                        // Example: stored "A,1,B,2,C,3" gives the map {1:A, 2:B, 3:C}.
                        // VersionItems ["3","1"] then produce "C,3,A,1". An odd entry count makes
                        // index + 1 run past the array, and the resulting exception is caught and
                        // logged.
                        for (int index = 0; index < versionItemsStringArray.Count(); index += 2)
                        {
                            if (!versionId_Code_Hash.ContainsKey(versionItemsStringArray[index + 1]))
                                versionId_Code_Hash.Add(versionItemsStringArray[index + 1], versionItemsStringArray[index]);
                        }

                        // A version item missing from the map throws KeyNotFoundException. The
                        // catch logs it, and the setting is left as it was.
                        string storeVersionStr = string.Join(",", data.VersionItems.Select(i =>
                        {
                            return versionId_Code_Hash[i] + "," + i;
                        }));

                        _EVVOTIASettings.Set(SourceSettings.User, "Query", "VersionInfo", storeVersionStr);
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Failed to UpdateChoose Version Items", ex);
            }
        }

        /// <summary>
        /// Applies the dialog choices to the query, logs stats, and returns RunAndRefreshWorkBook's
        /// result. Any exception is logged, the waiting dialog is closed, the cursor is reset, an
        /// UnexpectedError notification is shown, and the method returns false.
        /// </summary>
        private bool OutputQuery(QuerySharedData data, List<string> storedQueryStats, string waitingTitle, bool newWB)
        {
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                // The waiting dialog opened here is closed by RunAndRefreshWorkBook or by the
                // catch below.
                WaitingDialogHandler.DisplaySimpleMessage(GetWaitingHandleOptions_RunningTheQuery(waitingTitle));

                //When it in middle of Organsie Vehicle and swith back to organise mode, This time won't refresh the new database into Current query,So before Query operation need to update the value
                data.CurrentQuery.AccumulateResults = data.IsAppendQuery;
                // These flags must be on the query before it runs, because RunAndRefreshWorkBook
                // receives only the query, not the dialog data.
                data.CurrentQuery.EnableOptionsIncentives = data.IncludeOptionsIncentives;
                data.CurrentQuery.IsFullSpecsFilter = data.IsFullSpecsFilter;

                UpdateChooseVersionItems(data);

                _licenceManager.GetLicenceNumber();
                Stats.KEY type;
                // A null stats list marks the organise path and is logged as QueryFromOrganise.
                // Otherwise each wizard stat is added with no payload, and the run is logged under
                // a key chosen by IsChooseByMakeModel.
                if (storedQueryStats != null)
                {
                    type = data.IsChooseByMakeModel ? Stats.KEY.QueryFromChooseByMakeModel : Stats.KEY.QueryFromChooseByReg;
                    // Query stats functions implemented separately for Query,Organise and Choose
                    foreach (string s in storedQueryStats)
                    {
                        Stats.AddStats(s, null);
                    }
                }
                else
                {
                    type = Stats.KEY.QueryFromOrganise;
                }
                // The summary stats are built from the query after its flags were updated;
                // horizontal orientation is the inverse of IsVertical.
                var queryStats = Stats.GetQueryStats(data.CurrentQuery);
                queryStats.OrientationHorizontal = !data.IsVertical;
                Stats.AddStats(type, queryStats);
                // IsOrganiseOnly and IsChooseByMakeModel arrive as the organise and choose flags.
                bool result = RunAndRefreshWorkBook(data.CurrentQuery, data.VehiclesToDelete, waitingTitle, data.IsVertical, newWB, data.IsOrganiseOnly, data.IsChooseByMakeModel);
                return result;
            }
            catch (Exception ex)
            {
                _Log.Error("Failed to output query", ex);
                WaitingDialogHandler.Close();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                StylesManager.ShowNotification(new IntPtr(_applicationObject.Hwnd), MessageStatsCode.UnexpectedError, string.Empty, false);
                return false;
            }
        }
        #endregion

        #region Workbooks Specific Functions ==================================
        /// <summary>
        /// In organise mode, the stored query result is only re-read. Otherwise, sheet notes of
        /// vehicles marked for delete or replacement are cleared, and the query is run with the
        /// choose flag and the delete list. Any run state other than Normal ends with a
        /// notification and false. On success, the workbook displays the result, a task ID is
        /// assigned if missing, and the database is recorded as last used.
        /// </summary>
        private bool RunAndRefreshWorkBook(IQuery query, List<IVehicle> vehiclesToDelete, string waitingTitle, bool isVerticalOutput, bool newWB, bool organise = false, bool choose = false)
        {
            IQueryResult result = null;
            _Log.DebugFormat("PERFORMANCE MONITOR Run Query Start {0}", query.Name);
            if (organise)
            {
                result = query.GetQueryResult();
            }
            else
            {
                if (vehiclesToDelete != null && vehiclesToDelete.Any())
                {
                    foreach (var vehicleToDelete in vehiclesToDelete)
                    {
                        // A vehicle carrying either flag has the note at its index cleared before
                        // the run.
                        if (vehicleToDelete.Status.HasFlag(VehicleStatus.MarkVehicleForDelete) || vehicleToDelete.Status.HasFlag(VehicleStatus.MarkForReplacement))
                        {
                            g_fnClearNote(vehicleToDelete.Index);
                        }
                    }
                }
                //false for Querying operation
                result = query.Run(choose, vehiclesToDelete);
            }
            _Log.DebugFormat("PERFORMANCE MONITOR Run Query End {0}", query.Name);
            _Log.DebugFormat("PERFORMANCE MONITOR Output Query Start {0}", query.Name);

            // Every non-normal state closes the waiting dialog and shows the data bridge
            // notification, but only the Null state is written to the error log.
            if (result.RunState != Query_RunState.Query_RunState_Normal)
            {
                WaitingDialogHandler.Close();
                StylesManager.ShowNotification(new IntPtr(_applicationObject.Hwnd), MessageStatsCode.EVVOTIADataBridgeNotification, string.Empty, false);
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                if (result.RunState == Query_RunState.Query_RunState_Null)
                {
                    _Log.ErrorFormat("Database: {0}, CurrentQuery.Run failed", query.Session.Database.Code);
                }

                return false;
            }

            // The waiting message is replaced with one that includes the number of vehicles
            // returned.
            WaitingDialogHandler.DisplaySimpleMessage(GetWaitingHandleOptions_WorkbookIsBeingRefreshedForXVehicle(waitingTitle, result.Vehicles.Count()));

            // The second argument asks for horizontal output, so it is the inverse of
            // isVerticalOutput.
            Execute("g_fnDisplayQuery", newWB, !isVerticalOutput);

            short taskId = 0;
            // A task ID is assigned only when a context exists and its TaskID is still 0;
            // g_fnCurrentTask fills taskId by ref.
            if (TalriVo.WorkbookContext.Get() != null && TalriVo.WorkbookContext.Get().TaskID == 0)
            {
                g_fnCurrentTask(ref taskId);
                TalriVo.WorkbookContext.Get().TaskID = taskId;
            }

            // Only a successful run records the database and subject group as last used.
            AddLastDatabase(query.Session.Database, query.Session.SubjectGroupId);
            WaitingDialogHandler.Close();
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            _Log.DebugFormat("PERFORMANCE MONITOR Output Query End {0}", query.Name);

            return true;
        }

        /// <summary>
        /// Fills the database lists inside SetContextAndPrepareDialog, shows the selection dialog,
        /// and applies the chosen database and subject group when it returns true. Exceptions,
        /// including First finding no database with the returned name, are logged and the cursor is
        /// reset.
        /// </summary>
        private void Open_SelectDatabase()
        {
            try
            {
                List<IDatabase> databases = null;
                List<DatabaseItem> lastUsedDatabases = null;
                SetContextAndPrepareDialog(() =>
                {
                    databases = this.WorkbookContext.AvailableDatabases;
                    lastUsedDatabases = GetLastUsedDatabases(databases);
                });

                string newSelectedDatabaseName = string.Empty;
                int selectedSubjectGroupId = 0;
                var coreDialogsHelper = new CoreDialogsHelper();
                // The dialog returns the chosen database name and subject group ID through the ref
                // arguments.
                if (coreDialogsHelper.ShowSelectDatabase(new IntPtr(_applicationObject.Hwnd), databases, lastUsedDatabases, ref newSelectedDatabaseName, ref selectedSubjectGroupId))
                {
                    SetTaskWithSelectedDatabase(this.WorkbookContext.DatabaseName, databases.First(d => d.Name == newSelectedDatabaseName), selectedSubjectGroupId);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Failed to show Database Select dialog.", ex);
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Sets the default database info first. A new task is created when there is no task (ID
        /// 0), when the database name changed, or when the sheet already has data. Otherwise only
        /// the subject group of the existing task is switched. Example: current "X", selected "X",
        /// TaskID 5 and an empty sheet lead to g_fnSetSubjectGroup(5, id).
        /// </summary>
        private void SetTaskWithSelectedDatabase(string currentTaskDatabase, IDatabase selectedDatabase, int selectedSubjectGroupID)
        {
            g_fnSetDefaultDatabaseInfo(selectedDatabase.Name, selectedSubjectGroupID);
            bool isDatabaseChanged = currentTaskDatabase != selectedDatabase.Name;
            var context = this.WorkbookContext;
            if (context.TaskID == 0 || isDatabaseChanged || g_fnHasDataInSheet(context.TaskID))
            {
                short taskID = -1;
                var result = ExcelExecute("g_fnCreateEvvotiaTaskEx", selectedDatabase.Name, selectedSubjectGroupID, true);
                // A null result, a non-numeric result or an ID below 1 is logged as an error, and
                // the method then carries on.
                if (result == null || !short.TryParse(result.ToString(), out taskID) || taskID < 1)
                {
                    _Log.Error("Failed to show Database Select dialog.");
                }
                // Only databases that are not Specs databases get the switch to horizontal view.
                if (!IsSpecsDatabase(selectedDatabase.Name))
                {
                    // switch task to horizontal view
                    Execute("g_fnHorizontal");
                }
            }
            else
            {
                g_fnSetSubjectGroup(context.TaskID, selectedSubjectGroupID);
            }

            // Records the selection as last used on both the new-task path and the subject-group
            // path.
            AddLastDatabase(selectedDatabase, selectedSubjectGroupID);
        }
        #endregion




        #region Waiting Dialog Messaging ==========================
        /// <summary>
        /// Each helper here wraps WaitingDialogOptions.GetForSimpleWaiting with the given title.
        /// This overload passes the message as given; the others look up a localized string by key.
        /// </summary>
        private WaitingDialogOptions GetWaitingHandleOptions(string title, string message)
        {
            return WaitingDialogOptions.GetForSimpleWaiting(title, message);
        }

        private WaitingDialogOptions GetWaitingHandleOptions_WorkbookIsBeingRefreshed(string title)
        {
            return WaitingDialogOptions.GetForSimpleWaiting(title, LanguageManager.GetLanguageString("KeyUpdatingTheWorkbook"));
        }

        private WaitingDialogOptions GetWaitingHandleOptions_OptionsBuiltUnbuilt(string title)
        {
            return WaitingDialogOptions.GetForSimpleWaiting(title, LanguageManager.GetLanguageString("KeyOptionsBuiltUnbuilt"));
        }

        /// <summary>
        /// OutputQuery uses this message while the query runs; RunAndRefreshWorkBook then replaces
        /// it with the vehicle-count message.
        /// </summary>
        private WaitingDialogOptions GetWaitingHandleOptions_RunningTheQuery(string title)
        {
            return WaitingDialogOptions.GetForSimpleWaiting(title, LanguageManager.GetLanguageString("KeyRunningTheQuery"));
        }
        #endregion
    }
}
