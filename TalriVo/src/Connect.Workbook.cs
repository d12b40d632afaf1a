/*
 * Helpers of the ribbon controller that read the active workbook's state through native g_fn calls
 * and the Execute bridge, and that build dynamic ribbon menu XML. Most lookups start from the
 * WorkbookContext property, which maps the current task id to a cached or newly created context;
 * the query helpers return an empty value or null when that context has no query. Selection
 * helpers ask the workbook for the selected vehicle index, item id or option pack and resolve it
 * against the current query result. Refresh helpers show a waiting dialog around a workbook
 * command, and the last-used database helpers read and write the user's database list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.IO;
using EVVOTIA.V5.Shared.Messaging;
using EVVOTIA.V5.Shared.Configuration.User.DatabaseList;
using EVVOTIA.V5.Core.UI;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.Licencing;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.Core.Api;
using static EVVOTIA.V5.Core.Api.NativeMethods;
using System.Web;
using EVVOTIA.V5.Core.UI.ErrorHandling;
using EVVOTIA.V5.V5Monitor.Shared;
using EVVOTIA.V5.V5Monitor.Shared.UI;
using System.Net.Http;
using EVVOTIA.V5.V5Monitor.Shared.Service;
using EVVOTIA.V5.Shared.UI.Languages;

namespace TalriVo
{
    public partial class Connect : Office.IRibbonExtensibility
    {
        #region Addin/RibbonControl/V5 System Procedures

        /// <summary>
        /// Returns every PriceDataType value that the current query's price settings include, in
        /// the order Enum.GetValues yields them, which is ascending by underlying value. With no
        /// query, the result is an empty list rather than null.
        /// </summary>
        private List<PriceDataType> GetPriceTypeToDisplay()
        {
            if (this.WorkbookContext.Query == null)
                return new List<PriceDataType>();

            // Filtering the full enum lets a price type added to PriceDataType appear here with no
            // change, provided IsPriceIncluded accepts it.
            return Enum.GetValues(typeof(PriceDataType))
                   .Cast<PriceDataType>()
                   .Where(pT => this.WorkbookContext.Query.PricesSettings.IsPriceIncluded(pT))
                   .ToList();
        }

        /// <summary>
        /// Picks the code of whichever currency is flagged as default, checking the alternate
        /// currency before the main one, so the alternate wins when both are flagged. If there is
        /// no query or neither currency is flagged, the result is an empty string.
        /// </summary>
        private string GetISOCurrencyCode()
        {
            if (this.WorkbookContext.Query == null)
                return string.Empty;

            if (this.WorkbookContext.Query.PricesSettings.AlternateCurrency.IsDefaultCurrency)
                return this.WorkbookContext.Query.PricesSettings.AlternateCurrency.Code;
            else if (this.WorkbookContext.Query.PricesSettings.Currency.IsDefaultCurrency)
                return this.WorkbookContext.Query.PricesSettings.Currency.Code;

            return string.Empty;
        }

        /// <summary>
        /// Resolves the vehicle selected in the workbook to an IVehicle of the current query
        /// result. With checkEntireVehicle set, it returns null unless the whole vehicle is
        /// selected rather than one of its items. The result is also null when there is no query,
        /// when the returned index does not parse as an integer, or when no vehicle has that index;
        /// the fallback delegate passed to ExecuteSafely.Catch also gives null.
        /// </summary>
        private IVehicle GetCurrentVehicle(bool checkEntireVehicle = false)
        {
            if (this.WorkbookContext.Query == null)
                return null;

            return ExecuteSafely.Catch<IVehicle>(_Log,
            () =>
            {
                if (checkEntireVehicle)
                {
                    object selected = Execute("g_fnIsVehicleSelected");
                    if (!Convert.ToBoolean(selected))
                        return null;
                }

                object ret = Execute("g_fnGetSelectedVehicleIndex");
                int vehicleIndex = -1;
                // The workbook returns the index as an object, so it is parsed from its string
                // form. For example, "3" selects the vehicle whose Index is 3, not the fourth
                // element of Vehicles.
                if (Int32.TryParse(ret.ToString(), out vehicleIndex))
                {
                    IQueryResult qr = GetCurrentQueryResult();
                    if (qr != null)
                    {
                        var vehicle = (from v in qr.Vehicles where v.Index == vehicleIndex select v).FirstOrDefault();
                        return vehicle;
                    }
                }

                return null;
            },
            () => { return null; });
        }



        /// <summary>
        /// Reads a comma-separated list of selected vehicle indexes, such as "2,5", and returns the
        /// vehicles of the current query result whose Index is in that list. An empty reply gives
        /// an empty list. Any exception raised while building the query is logged, and the empty
        /// list is returned.
        /// </summary>
        private IEnumerable<IVehicle> GetSelectedVehicles()
        {
            IEnumerable<IVehicle> vehl = new List<IVehicle>();
            try
            {
                object ret = Execute("g_fnGetSelectedVehicleIndexes");
                if (ret != null && ret.ToString().Count() > 0)
                {
                    string[] vehSel = ret.ToString().Split(',');
                    if (vehSel != null && vehSel.Count() > 0)
                    {
                        // Convert.ToInt32 throws on a non-numeric token, so one bad entry makes
                        // the whole call fall back to the empty list.
                        var idxs = vehSel.Select(x => Convert.ToInt32(x));
                        IQueryResult qr = GetCurrentQueryResult();

                        // This query runs lazily, so the vehicles are matched each time the caller
                        // enumerates the result, not here.
                        vehl = (from x in qr.Vehicles
                                where idxs.Contains(x.Index)
                                select x);
                    }
                }
                return vehl;
            }
            catch (Exception ex)
            {
                _Log.Error(ex);
            }

            return vehl;
        }

        /// <summary>
        /// Shared entry point for the selection helpers. It returns null when the workbook context
        /// has no query, so callers must check before reading Vehicles.
        /// </summary>
        private IQueryResult GetCurrentQueryResult()
        {
            if (this.WorkbookContext.Query == null)
                return null;

            return this.WorkbookContext.Query.GetQueryResult();
        }

        /// <summary>
        /// Returns null when the whole vehicle is selected, because a schema element only exists
        /// for an item selection. The vehicle argument must be a concrete Vehicle, because
        /// GetSchemaValue is called on that type.
        /// </summary>
        private ISchemaElement GetSelectedSchemaElement(IVehicle vehicle)
        {
            object selected = Execute("g_fnIsVehicleSelected");
            if (Convert.ToBoolean(selected))
                return null;

            object ret = Execute("g_fnGetSelectedItemId");
            int itemID = 0;
            // The parse result is ignored, so an unparseable id leaves itemID at 0, and 0 is
            // passed to GetSchemaValue.
            Int32.TryParse(ret.ToString(), out itemID);

            ISchemaElement schema = (vehicle as Vehicle).GetSchemaValue(itemID).SchemaElement;

            return schema;
        }

        /// <summary>
        /// Maps the selected cell to the item value it belongs to. An item selection returns its
        /// IItemValue directly, and an attribute selection returns the item that owns the
        /// attribute. Returns null when the whole vehicle is selected, when the id does not parse,
        /// or when the value is of neither kind.
        /// </summary>
        private IItemValue GetCurrentItem(IVehicle vehicle)
        {
            return ExecuteSafely.Catch<IItemValue>(_Log,
                () =>
                {
                    object selected = Execute("g_fnIsVehicleSelected");
                    if (Convert.ToBoolean(selected))
                        return null;

                    object ret = Execute("g_fnGetSelectedItemId");
                    int itemId = -1;

                    if (!Int32.TryParse(ret.ToString(), out itemId))
                        return null;

                    //Virtual Record on Attribute Parent
                    if (itemId == 101)
                        return null;

                    IValue value = (vehicle as Vehicle).GetSchemaValue(itemId);
                    if (value is IAttributeValue)
                    {
                        IAttributeValue attributeValue = (value as IAttributeValue);
                        // The parent is first matched by equality, then by item code, so an
                        // attribute whose parent is a different instance with the same code still
                        // finds its item.
                        IItemValue item = vehicle.Items.FirstOrDefault(i => i.Equals(attributeValue.Attribute.Parent));

                        if (item == null)
                            item = vehicle.Items.FirstOrDefault(i => i.Item.Code.Equals(attributeValue.Attribute.Parent.Code));
                        return item;
                    }
                    else if (value is IItemValue)
                        return value as IItemValue;

                    return null;
                },
                () => { return null; });
        }

        /// <summary>
        /// Reads the selected option pack as a '|'-separated string of id, code and type. For
        /// example, "42|ABC|S" gives optionId 42, optionCode "ABC" and optionType (OptionType)'S',
        /// and the method returns true. It returns false with zeroed outputs when the reply is
        /// empty or contains no '|'.
        /// </summary>
        private bool GetCurrentOptionPackCode(out int optionId, out string optionCode, out OptionType optionType)
        {
            object ret = ExecuteSafely.Catch<object>(_Log,
                () => { return Execute("g_fnGetSelectedOptionPackId").ToString(); },
                () => { return String.Empty; } );

            if (ret == null || string.IsNullOrEmpty(ret.ToString()) || !(ret.ToString().Contains('|')))
            {
                optionId = 0;
                optionCode = string.Empty;
                optionType = (OptionType)0;
                return false;
            }

            string[] idandOptionCodeandType = ret.ToString().Split('|');
            // A non-numeric id leaves optionId at 0, while the method still returns true.
            Int32.TryParse(idandOptionCodeandType[0], out optionId);
            optionCode = idandOptionCodeandType[1];

            // Only the first character of the third field is used, cast from char to OptionType.
            // An empty third field gives (OptionType)0.
            if (idandOptionCodeandType[2].Count() > 0)
                optionType = (OptionType)idandOptionCodeandType[2][0];
            else
                optionType = (OptionType)0;

            return true;
        }

        /// <summary>
        /// Before the workbook refresh runs, every vehicle whose status carries a WLTP error or
        /// warning flag has its WLTP edits cleared and its note removed by vehicle index. A fresh
        /// QuerySharedData over the current session is used to reach the current query.
        /// </summary>
        private void RefreshData()
        {
            WorkbookContext WbCtxt = this.WorkbookContext;
            QuerySharedData data = new QuerySharedData(WbCtxt.SessionManager)
            {
                Databases = WbCtxt.AvailableDatabases,
                LicenceManager = _licenceManager
            };

            if (data.CurrentQuery != null)
            {
                IQueryResult qr = data.CurrentQuery.GetQueryResult();
                IEnumerable<IVehicle> vehicles = qr.Vehicles;

                foreach (IVehicle item in data.CurrentQuery.GetQueryResult().Vehicles)
                {
                    if (item.Status.HasFlag(VehicleStatus.WLTPEnabled_Errors) || item.Status.HasFlag(VehicleStatus.WLTPEnabled_Warnings))
                    {
                        item.ClearWLTPEdits(true);
                        g_fnClearNote(item.Index);
                    }
                }
            }

            // The waiting dialog stays up for the whole duration of the synchronous
            // g_fnRefreshData call and is closed once it returns.
            WaitingDialogHandler.DisplaySimpleMessage(GetWaitingHandleOptions_WorkbookIsBeingRefreshed(LanguageManager.GetLanguageString("KeyRefreshProcedures")));
            Execute("g_fnRefreshData");
            WaitingDialogHandler.Close();
        }

        /// <summary>
        /// Refreshes the user-defined view behind a waiting dialog; expand is passed through, and
        /// the notes flag is always false here.
        /// </summary>
        private void RefreshUDV(bool expand = false)
        {
            WaitingDialogHandler.DisplaySimpleMessage(GetWaitingHandleOptions_WorkbookIsBeingRefreshed(LanguageManager.GetLanguageString("KeyRefreshProcedures")));
            Execute("g_fnRefreshUDV", expand, false);
            WaitingDialogHandler.Close();
        }

        private void RefreshSelectedUDV()
        {
            WaitingDialogHandler.DisplaySimpleMessage(GetWaitingHandleOptions_WorkbookIsBeingRefreshed(LanguageManager.GetLanguageString("KeyRefreshProcedures")));
            Execute("g_fnRefreshSelectedUDV");
            WaitingDialogHandler.Close();
        }

        /// <summary>
        /// Same workbook call as RefreshUDV, but without a waiting dialog and with expand fixed to
        /// false, so only forceShowNotes varies.
        /// </summary>
        private void ExecuteRefreshWorkbook(bool forceShowNotes = false)
        {
            _Log.Debug("Call g_fnRefreshUDV");
            Execute("g_fnRefreshUDV", false, forceShowNotes);
        }

        /// <summary>
        /// Runs the same data refresh as RefreshData, but shows the built/unbuilt options message
        /// and skips the WLTP clean-up.
        /// </summary>
        private void DisplayMessage_AboutOptionsBuiltUnbuilt_Then_RefreshData()
        {
            WaitingDialogHandler.DisplaySimpleMessage(GetWaitingHandleOptions_OptionsBuiltUnbuilt(LanguageManager.GetLanguageString("KeyRefreshProcedures")));
            Execute("g_fnRefreshData");
            WaitingDialogHandler.Close();
        }

        /// <summary>
        /// Switches to horizontal only when the output mode from the current button state is
        /// vertical, so calling it while already horizontal does nothing.
        /// </summary>
        private void RefreshData_ToHorizontalLayout()
        {
            if (GetEvvotiaOutputMode(GetButtonState()) == OutputDirection.Vertical)
            {
                WaitingDialogHandler.DisplaySimpleMessage(GetWaitingHandleOptions_WorkbookIsBeingRefreshed(LanguageManager.GetLanguageString("KeyRefreshProcedures")));
                Execute("g_fnHorizontal");
                WaitingDialogHandler.Close();
            }
        }

        /// <summary>
        /// Mirror of the horizontal switch: it acts only when the current output mode is
        /// horizontal.
        /// </summary>
        private void RefreshData_ToVerticalLayout()
        {
            if (GetEvvotiaOutputMode(GetButtonState()) == OutputDirection.Horizontal)
            {
                WaitingDialogHandler.DisplaySimpleMessage(GetWaitingHandleOptions_WorkbookIsBeingRefreshed(LanguageManager.GetLanguageString("KeyRefreshProcedures")));
                Execute("g_fnVertical");
                WaitingDialogHandler.Close();
            }
        }

        /// <summary>
        /// Returns the database name and subject group of the current task. A NotEvvotiaTask return
        /// code selects the default database info instead of the task's. The outputs start as null
        /// and -1, so the caller sees those values only if the native calls leave them unset.
        /// </summary>
        private void GetTaskDatabaseInfo(out string currentTaskDatabase, out int currenTaskSubjectGroup)
        {
            StringBuilder sb_databaseName = new StringBuilder(9);
            currentTaskDatabase = null;
            currenTaskSubjectGroup = -1;
            short currentTaskID = 0;

            ushort retCode = g_fnCurrentTask(ref currentTaskID);
            if (retCode == Connect.NotEvvotiaTask)
                g_fnGetDefaultDatabaseInfo(sb_databaseName, ref currenTaskSubjectGroup);
            else
                g_fnGetDatabaseInfo(currentTaskID, sb_databaseName, ref currenTaskSubjectGroup);

            currentTaskDatabase = sb_databaseName.ToString();
        }

        /// <summary>
        /// Each read asks the native layer for the current task id and returns the context cached
        /// for that id. If none exists yet, a context is created from the task's database info and
        /// stored by WorkbookContext.Create, so repeated reads within one task share one instance.
        /// </summary>
        private WorkbookContext WorkbookContext
        {
            get
            {
                short currentTaskID = 0;
                g_fnCurrentTask(ref currentTaskID);
                WorkbookContext WbCtxt = WorkbookContext.Get(currentTaskID);

                if (WbCtxt == null)
                {
                    
                    StringBuilder sb_databaseName = new StringBuilder(9);
                    int subjectGroup = -1;

                    // Task id 0 here selects the default database info; GetTaskDatabaseInfo
                    // instead chooses by the return code of g_fnCurrentTask.
                    if (currentTaskID == 0)
                        g_fnGetDefaultDatabaseInfo(sb_databaseName, ref subjectGroup);
                    else
                        g_fnGetDatabaseInfo(currentTaskID, sb_databaseName, ref subjectGroup);

                    WbCtxt = WorkbookContext.Create(currentTaskID, sb_databaseName.ToString(), subjectGroup);
                }

                return WbCtxt;
            }
            
        }

        /// <summary>
        /// Builds at most ten DatabaseItem entries from the user's most recently accessed
        /// databases, newest first. An entry is kept only if its code matches one of the given
        /// databases and its subject group exists in that database, so fewer than ten may come
        /// back. A null or empty input gives an empty list, while a failure is logged and returns
        /// null.
        /// </summary>
        private List<DatabaseItem> GetLastUsedDatabases(IEnumerable<IDatabase> databases)
        {
            if (databases == null || databases.Count() == 0)
                return new List<DatabaseItem>();

            try
            {
                List<DatabaseItem> dbitems = new List<DatabaseItem>();
                UserDatabaseList userDbList = new UserDatabaseList();

                foreach (UserDatabaseItem item in userDbList.Get().OrderByDescending(d => d.LastAccessed).Take(10))
                {
                    IDatabase idb = databases.FirstOrDefault(d => d.Code == item.DatabaseInfo.Code);
                    if (idb != null)
                    {
                        string subjectGroupName = null;
                        // TryGetValue both checks that the stored subject group still exists and
                        // provides its display name.
                        if (idb.GetSubjectGroups().TryGetValue(item.SubjectGroup, out subjectGroupName))
                        {
                            DatabaseItem dbitem = new DatabaseItem()
                            {
                                Database = idb,
                                SubjectGroupName = subjectGroupName,
                                SubjectGroupCode = item.SubjectGroup,
                                LastAccessed = item.LastAccessed
                            };
                            dbitems.Add(dbitem);
                        }
                    }
                }

                return dbitems;
            }
            catch (Exception ex)
            {
                _Log.Error("Failed to Get Last Used Databases", ex);
                return null;
            }
        }

        /// <summary>
        /// Records the database and subject group with the current time as last accessed and saves
        /// the list right away. Returns false, after logging, if the list cannot be added to or
        /// saved.
        /// </summary>
        private bool AddLastDatabase(IDatabase datbase, int subjectGroup)
        {
            try
            {
                UserDatabaseList userDbList = new UserDatabaseList();
                UserDatabaseItem item = new UserDatabaseItem()
                {
                    DatabaseInfo = new DatabaseInfo() { Code = datbase.Code },
                    SubjectGroup = subjectGroup,
                    LastAccessed = DateTime.Now,
                };

                userDbList.Add(item);
                userDbList.Save();

                return true;
            }
            catch (Exception ex)
            {
                _Log.Error("Failed to Add Last Used Database", ex);
                return false;
            }
        }

        /// <summary>
        /// Builds a QueryStats snapshot from the shared query data. data.CurrentQuery and
        /// data.CurrentSession are read without checks, so both must be non-null. Selections and
        /// conditions are recorded as schema id and type pairs.
        /// </summary>
        private QueryStats GetQueryStats(QuerySharedData data)
        {
            List<SchemaIDDataType> selections = new List<SchemaIDDataType>();

            if (data.CurrentQuery.HasSelections)
            {
                foreach (ISchemaElement se in data.CurrentQuery.Selections.GetKeys().ToList())
                {
                    SchemaIDDataType condition = new SchemaIDDataType()
                    {
                        SchemaID = se.Id,
                        DataType = se.SchemaType
                    };

                    selections.Add(condition);
                }
            }

            List<SchemaIDDataType> conditions = new List<SchemaIDDataType>();
            List<string> countries = new List<string>();
            List<string> makes = new List<string>();
            List<string> models = new List<string>();

            if (data.CurrentQuery.HasConditions)
            {
                foreach (ISchemaElement se in data.CurrentQuery.Conditions.GetKeys().ToList())
                {
                    SchemaIDDataType condition = new SchemaIDDataType()
                    {
                        SchemaID = se.Id,
                        DataType = se.SchemaType
                    };

                    conditions.Add(condition);
                }

                // Country, make and model values come from single conditions found by schema type;
                // the make condition also needs key id 111. When a matching condition is found,
                // its criteria strings are copied into the corresponding list.
                ICondition countryConditions = data.CurrentQuery.Conditions.ToEnumerable().FirstOrDefault(s => s.Key.SchemaType == SchemaType.CountryCondition).Value;
                if (countryConditions != null)
                {
                    foreach (string country in countryConditions.Criteria)
                        countries.Add(country);
                }

                ICondition makeConditions = data.CurrentQuery.Conditions.ToEnumerable().FirstOrDefault(s => s.Key.Id == 111 && s.Key.SchemaType == SchemaType.ItemText_Search).Value;
                if (makeConditions != null)
                {
                    foreach (string make in makeConditions.Criteria)
                        makes.Add(make);
                }

                ICondition modelConditions = data.CurrentQuery.Conditions.ToEnumerable().FirstOrDefault(s => s.Key.SchemaType == SchemaType.VehicleIDMultipleCondition).Value;
                if (modelConditions != null)
                {
                    foreach (string model in modelConditions.Criteria)
                        models.Add(model);
                }
            }

            // BenchmarkSet is true for any non-zero BenchmarkVehicleUID, and OrientationHorizontal
            // is simply the inverse of IsVertical.
            QueryStats stats = new QueryStats()
            {
                AppendMode = data.IsAppendQuery,
                BenchmarkSet = data.CurrentQuery.BenchmarkVehicleUID == 0 ? false : true,
                Database = data.CurrentSession.Database.Code,
                DatabaseDate = data.CurrentSession.Database.GetLastUpdateDate(),
                OptionsIncentives = data.IncludeOptionsIncentives,
                OrientationHorizontal = !data.IsVertical,
                QueryExecutionDate = DateTime.Now,
                SubjectGroup = data.CurrentSession.SubjectGroupId,
                Selections = selections,
                Conditions = conditions,
                Country = countries,
                Make = makes,
                Model = models
            };

            return stats;
        }

        private string GetV5Version()
        {
            try
            {
                String module_build = _EVVOTIASettings.Query<string>(EVVOTIA.V5.Shared.Settings.SourceSettings.System, "Configuration", "Build");
                if (string.IsNullOrEmpty(module_build))
                {
                    return string.Empty;
                }
                // The negative lookahead rejects any match that is followed later by another
                // four-part number, which leaves only the last one.
                Regex reg_Build = new Regex(@"(\d+\.)(\d+\.)(\d+\.)(\d+)(?!.*(\d+\.)(\d+\.)(\d+\.)(\d+))");
                Match matchVerBuild = reg_Build.Match(module_build);
                module_build = matchVerBuild.Value;
                return module_build;
            }
            catch (Exception ex)
            {
                _Log.Error("Failed to get V5 Version", ex);
            }

            return null;
        }

        /// <summary>
        /// Adapter for ribbon callbacks that pass a cancelDefault flag. It forwards only the
        /// control and leaves CancelDefault unchanged.
        /// </summary>
        public void EvvotiaAddInCommand2(Office.IRibbonControl control, ref bool CancelDefault)
        {
            EvvotiaAddInCommand(control);
        }

        /// <summary>
        /// Builds the procedures menu XML each time the ribbon asks for it. It first refreshes the
        /// licensed procedures from the local monitor service on the configured port. Button-state
        /// bits 16 and 8 are passed to AddProcedures along with the task's database name. On an
        /// exception, the error is logged and shown in a message box.
        /// </summary>
        public string EvvotiaAddInGetSubProcedures(Office.IRibbonControl control)
        {
            _licensedProcedures = Client.GetLicensedProcedures("localhost", V5Settings.ListenV5MonitorServicePort);
            StringBuilder menuXml = new StringBuilder();
            try
            {
                int buttonState = GetButtonState();
                menuXml.Append("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");

                StringBuilder procedures = new StringBuilder();
                short currentTaskID = 0;
                // The licensed list with the database name is used only when g_fnCurrentTask
                // succeeds with a non-zero task and g_fnGetDatabaseInfo also returns 0. Without a
                // task, procedures are added with both flags false and no database. If the
                // database lookup fails, no procedures are added, and the menu has only the
                // separator and help button.
                if (g_fnCurrentTask(ref currentTaskID) == 0 && currentTaskID != 0)
                {
                    StringBuilder sb_databaseName = new StringBuilder();
                    int subjectGroup = 0;
                    if (g_fnGetDatabaseInfo(currentTaskID, sb_databaseName, ref subjectGroup) == 0)
                    {
                        procedures.Length = 0;
                        AddProcedures(procedures, (buttonState & 16) != 0, (buttonState & 8) != 0, sb_databaseName.ToString());
                    }
                }
                else
                {
                    procedures.Length = 0;
                    AddProcedures(procedures, false, false, "");
                }

                menuXml.Append(procedures);
                menuXml.Append("<menuSeparator id=\"separator1\"/>");
                AddButtonXML(menuXml, "EvvotiaProceduresHelp", "volumesforecast_help", null);
                menuXml.Append("</menu>");
            }
            catch (Exception ex)
            {
                _Log.Error("Exception in EvvotiaAddInGetSubProcedures. " + ex.ToString(), ex);
                MessageBox.Show(ex.ToString(), "EvvotiaAddInGetSubProcedures", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return menuXml.ToString();
        }

        /// <summary>
        /// Static menu of manager buttons. Each button routes to the shared command, label and
        /// supertip callbacks, and only the value manager button also asks for its enabled state.
        /// Errors are shown in a message box, and the XML built so far is returned.
        /// </summary>
        public string EvvotiaAddInGetEvvotiaManageDropdownContent(Office.IRibbonControl control)
        {
            StringBuilder menuXml = new StringBuilder();
            try
            {
                menuXml.Append("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");
                menuXml.Append("<menuSeparator id=\"separator1\"/>");
                menuXml.Append("<button id=\"EvvotiaRefreshManager\" image=\"refreshmanager\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                menuXml.Append("<button id=\"EvvotiaValueManager\" image=\"valuemanager\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\" getEnabled=\"EvvotiaAddInGetEnabled\"/>");
                menuXml.Append("<button id=\"EvvotiaCurrencyManager\" image=\"currencymanager\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                menuXml.Append("<button id=\"EvvotiaSegmentManager\" image=\"segmentmanager\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                menuXml.Append("<button id=\"EvvotiaSegmentReport\" image=\"segments\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                menuXml.Append("<button id=\"EvvotiaTabSegmentReport\" image=\"segments\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                menuXml.Append("</menu>");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "EvvotiaAddInGetEvvotiaManageDropdownContent", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return menuXml.ToString();
        }

        /// <summary>
        /// Reduced dropdown with only the segment manager and tab segment report buttons, which use
        /// the same callbacks and ids as in the manage dropdown.
        /// </summary>
        public string EvvotiaAddInGetEvvotiaSegmentDropdownContent(Office.IRibbonControl control)
        {
            StringBuilder menuXml = new StringBuilder();
            try
            {
                menuXml.Append("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");
                menuXml.Append("<menuSeparator id=\"separator1\"/>");
                menuXml.Append("<button id=\"EvvotiaSegmentManager\" image=\"segmentmanager\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                menuXml.Append("<button id=\"EvvotiaTabSegmentReport\" image=\"segments\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                menuXml.Append("</menu>");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "EvvotiaAddInGetEvvotiaSegmentDropdownContent", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return menuXml.ToString();
        }
        #endregion
    }
}
