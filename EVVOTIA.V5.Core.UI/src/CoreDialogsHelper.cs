/*
 * Opens modal WPF dialogs over a native owner window handle and hands the user's choices back to
 * the caller. Each Show method builds a view model from its arguments and passes it, with its
 * window type, to StylesManager.Show. Where that returns true, some methods copy values from the
 * view model into out or ref parameters. Most methods catch and log any exception and return
 * false; the rest pass their work to ErrorHandling.ExecuteSafely.Catch with a delegate that gives
 * false. A static registry, shared by every instance, keeps at most one window per vehicle for
 * each view type. The parameter classes at the end all derive from an owner handle plus a vehicle.
 */
using log4net;
using log4net.Config;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Core.UI;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;


namespace EVVOTIA.V5.Core.UI
{

    public class CoreDialogsHelper
    {

        #region members

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The values of this enum are the outer keys of _ViewManager.
        /// </summary>
        private enum ViewType { OptionViewer, Segmentation, UDV, Query, Database, Wizard, ControlPanel };
        /// <summary>
        /// This is static, so every CoreDialogsHelper instance reads and writes the same registry.
        /// The inner dictionary allows one window per vehicle for each view type.
        /// </summary>
        private static Dictionary<ViewType, Dictionary<IVehicle, Window>> _ViewManager = new Dictionary<ViewType, Dictionary<IVehicle, Window>>();

        #endregion members

        #region Methods
        public bool ShowStoredQueries(IntPtr owner, ObservableCollection<KeyValuePair<string,string>> queries, out StoredQueriesSettings settings)
        {
            // settings is always a new object, even when the dialog is cancelled or throws. Its
            // fields are filled only when the dialog returns true, so a false result leaves the
            // defaults from StoredQueriesSettings.
            settings = new StoredQueriesSettings();
            try
            { 
                StoredQueriesViewModel viewModel = new StoredQueriesViewModel(queries);
                bool res = StylesManager.Show<StoredQueriesViewModel, StoredQueries>(owner, viewModel, true);

                if (res)
                {
                    settings.IsAppendQuery = viewModel.IsAppend;
                    settings.IncludeOptionsIncentives = viewModel.IncludeOptionsIncentives;
                    settings.BuildOption = viewModel.BuildOption;
                    // SelectedStoredQuery is a key/value pair, and only its key is passed back to
                    // the caller.
                    settings.SelectedStoredQuery = viewModel.SelectedStoredQuery.Key;
                }

                return res;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to show StoredQueries dialog.", ex);
            }

            return false;
        }
        /// <summary>
        /// selectedDatabase and selectedSubjectGroup go into the view model as the starting
        /// selection. They are overwritten only when the dialog returns true, so a cancel or an
        /// exception leaves the caller's values as they were.
        /// </summary>
        public bool ShowSelectDatabase(IntPtr owner, List<IDatabase> database, List<DatabaseItem> lastUsedDatabases, ref string selectedDatabase, ref int selectedSubjectGroup)
        {
            try
            {
                SelectDatabaseViewModel viewModel = new SelectDatabaseViewModel(database, selectedDatabase, lastUsedDatabases, selectedSubjectGroup);
                bool res = StylesManager.Show<SelectDatabaseViewModel, SelectDatabase>(owner, viewModel, true);

                if (res)
                {
                    // A choice from the full database list takes priority. Without one, the
                    // last-used entry supplies both the database name and its stored subject group
                    // code.
                    if (viewModel.SelectedDatabase != null)
                    {
                        selectedDatabase = viewModel.SelectedDatabase.Database.Name;
                        selectedSubjectGroup = viewModel.SelectedSubjectGroup.ID;
                    }
                    else
                    {
                        selectedDatabase = viewModel.SelectedLastUsedDatabase.Database.Name;
                        selectedSubjectGroup = viewModel.SelectedLastUsedDatabase.SubjectGroupCode;
                    }
                }

                return res;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to show Select Database dialog.", ex);
            }

            return false;
        }
        public bool ShowQueryWizard(IntPtr owner, QuerySharedData data, List<string> storedquerystats)
        {
            try
            {
                // The using block disposes the view model after the dialog closes, or when Show
                // throws. The dialog's own result is returned.
                using (QueryWizardViewModel viewModel = new QueryWizardViewModel(data, storedquerystats))
                {
                    return StylesManager.Show<QueryWizardViewModel, QueryWizardDialog>(owner, viewModel, true);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to show Select Query Wizard dialog.", ex);
            }

            return false;
        }
        public bool ShowOrganiseVehicles(IntPtr owner, QuerySharedData data, bool conditionUID)
        {
            try
            {
                using (OrganiseVehiclesAndSelectionsVM viewModel = new OrganiseVehiclesAndSelectionsVM(data, conditionUID))
                {
                    return StylesManager.Show<OrganiseVehiclesAndSelectionsVM, OrganiseVehiclesAndSelections>(owner, viewModel, true);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to show Select Query Wizard dialog.", ex);
            }

            return false;
        }

        public bool ShowAboutV5(IntPtr owner)
        {
            try
            {
                AboutV5ViewModel viewModel = new AboutV5ViewModel();
                return StylesManager.Show<AboutV5ViewModel, AboutV5>(owner, viewModel, true);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to show About V5 dialog.", ex);
            }

            return false;
        }



        public bool ShowControlPanelNoExcel(IntPtr owner, IDatabaseManager databaseManager = null, IDatabase database = null, ISessionManager sessionMgr = null, ISession session = null, ILicenceManager licManager = null
            , string WorkBookName = "", string Database = "", string SubjectGroup = "", string QueryName = "", int tabItemToShow = 0)
        {
            // Forwards to ShowControlPanel with no Excel application. logMgr is left at its
            // default of null.
            return ShowControlPanel(owner, databaseManager, database, sessionMgr, session, null, licManager, WorkBookName, Database, SubjectGroup, QueryName, tabItemToShow);
        }

        public bool ShowControlPanel(IntPtr owner, IDatabaseManager databaseManager = null, IDatabase database = null, ISessionManager sessionMgr = null, ISession session = null, Microsoft.Office.Interop.Excel.Application ExcelApp = null, ILicenceManager licManager = null
            , string WorkBookName = "", string Database = "", string SubjectGroup = "", string QueryName = "", int tabItemToShow = 0, ILogMgr logMgr = null)
        {
            try
            {
                // databases stays null when no manager is given or GetDatabases returns null.
                // Otherwise the list is sorted by Description before it reaches the view model.
                List<IDatabase> databases = null;

                if (databaseManager != null)
                {
                    var tempDb = databaseManager.GetDatabases();
                    if (tempDb != null)
                    {
                        databases = tempDb.OrderBy(d => d.Description).ToList();
                    }
                }
                ControlPanelViewModel viewModel = new ControlPanelViewModel(databaseManager, databases, database, sessionMgr, session, ExcelApp, licManager, WorkBookName, Database, SubjectGroup, QueryName, tabItemToShow, logMgr);

                return StylesManager.Show<ControlPanelViewModel, ControlPanelWindow>(owner, viewModel, true);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to show Control Panel dialog.", ex);
            }

            return false;
        }

        public bool ShowRefreshProcedures(IntPtr owner, bool disableSelection, ref bool runQuery, string[] procedures, ref bool[] selection)
        {
            try
            {
                // The view model receives the current runQuery value and selection array as its
                // starting state.
                EVVOTIA.V5.Core.UI.ViewModel.RefreshProceduresViewModel viewModel = new EVVOTIA.V5.Core.UI.ViewModel.RefreshProceduresViewModel(disableSelection, runQuery, procedures, selection);
                bool res = StylesManager.Show<EVVOTIA.V5.Core.UI.ViewModel.RefreshProceduresViewModel, RefreshProcedures>(owner, viewModel, true);

                if (res)
                {
                    // Maps the dialog's choices back by procedure name, not by position. The loop
                    // stops at the shorter of selection and procedures, so any extra entries are
                    // left untouched. For example, with procedures {"A","B"} and a dialog list
                    // holding only B marked selected, selection becomes {false,true}. When names
                    // repeat in the dialog list, the first match wins.
                    for (int i = 0; i < selection.Count() && i < procedures.Count(); i++)
                    {
                        // The reset comes first so that a procedure missing from the dialog's list
                        // ends up unselected, rather than keeping its old value.
                        selection[i] = false;
                        for (int j = 0; j < viewModel.Procedures.Count(); j++)
                        {
                            if (procedures[i] == viewModel.Procedures[j].Setting)
                            {
                                selection[i] = viewModel.Procedures[j].Selected;
                                break;
                            }
                        }
                    }

                    // runQuery changes only on a true result, like the selection array above it.
                    runQuery = viewModel.RunQuery;
                }

                return res;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to show Refresh procedures dialog.", ex);
            }

            return false;
        }

        #region OptionViewer
        public bool ShowOptionViewer(OptionViewerParameters param)
        {
            // The dialog's answer is discarded: once the window closes the lambda returns true. If
            // Show throws, vm.Dispose is skipped, and the second delegate supplies false.
            return ErrorHandling.ExecuteSafely.Catch(() =>
            {
                UI.OptionViewer.ViewModel vm = UI.OptionViewer.ViewModel.Get(param);
                StylesManager.Show<UI.OptionViewer.ViewModel, UI.OptionViewer.MainWindow>(param.Owner, vm, true);
                vm.Dispose();
                return true;
            }, () => false, "ShowOptionViewer");
        }

        /// <summary>
        /// Static, so options can be built without an instance. This forwards to
        /// OptionManager.Build inside the same ExecuteSafely wrapper, which has no fallback result.
        /// </summary>
        public static void BuildOptions(OptionBuilderParameters param)
        {
            ErrorHandling.ExecuteSafely.Catch(() =>
            {
                UI.OptionViewer.OptionManager.Build(param);
            }, "BuildOptions");
        }

        public static void UnBuildOptions(OptionBuilderParameters param)
        {
            ErrorHandling.ExecuteSafely.Catch(() =>
            {
                UI.OptionViewer.OptionManager.UnBuild(param);
            }, "UnBuildOptions");
        }

        /// <summary>
        /// Creates the inner dictionary for a view type the first time it is needed. Dictionary.Add
        /// throws ArgumentException when the vehicle already has a window registered for this type,
        /// so a view has to be unregistered before the same vehicle is registered again.
        /// </summary>
        private void RegisterView(ViewType viewType, CoreDialogsParameters param, Window view)
        {
            Dictionary<IVehicle, Window> views;
            if (_ViewManager.ContainsKey(viewType))
            {
                views = _ViewManager[viewType];
            }
            else
            {
                views = new Dictionary<IVehicle, Window>();
                _ViewManager.Add(viewType, views);
            }
            views.Add(param.Vehicle, view);
        }

        /// <summary>
        /// Does nothing when the type or vehicle is not registered. The outer entry for the view
        /// type is kept even after its last window is removed.
        /// </summary>
        private void UnregisterView(ViewType viewType, OptionViewerParameters param)
        {
            if (_ViewManager.ContainsKey(viewType))
            {
                Dictionary<IVehicle, Window> views = _ViewManager[viewType];
                if (views.ContainsKey(param.Vehicle))
                {
                    views.Remove(param.Vehicle);
                }
            }
        }

        /// <summary>
        /// Returns null when no window is registered for this view type and vehicle.
        /// </summary>
        private Window GetView(ViewType viewType, CoreDialogsParameters param)
        {
            if (_ViewManager.ContainsKey(viewType))
            {
                Dictionary<IVehicle, Window> views = _ViewManager[viewType];
                if (views.ContainsKey(param.Vehicle))
                {
                    return views[param.Vehicle];
                }
            }
            return null;
        }
        #endregion OptionViewer

        #region Segmentation

        public bool ShowSegmentManager(SegmentManagerParameters param)
        {
            return ErrorHandling.ExecuteSafely.Catch(() =>
            {
                UI.Segmentation.ManagerViewModel vm = UI.Segmentation.ManagerViewModel.Get(param);
                // Unlike ShowOptionViewer, this returns the dialog's own result.
                return StylesManager.Show<UI.Segmentation.ManagerViewModel, UI.Segmentation.ManagerMainWindow>(param.Owner, vm, true);
            }, () => false, "ShowSegmentManager");
            
        }

        #endregion Segmentation

        #region UDVs

        public bool ShowUDVManager(UDVParameters param)
        {
            return ErrorHandling.ExecuteSafely.Catch(() =>
            {
                UI.UDV.ManagerViewModel vm = UI.UDV.ManagerViewModel.Get(param);
                return StylesManager.Show<UI.UDV.ManagerViewModel, UI.UDV.ManagerMainWindow>(param.Owner, vm, true);
            }, () => false, "ShowUDVManager");
            
        }

        public bool ShowUDVCommit(BaseParameters param)
        {
            return ErrorHandling.ExecuteSafely.Catch(() =>
            {
                UI.UDV.CommitViewModel vm = UI.UDV.CommitViewModel.Get(param);
                return StylesManager.Show<UI.UDV.CommitViewModel, UI.UDV.UserDefinedVehicleCommit>(param.Owner, vm, true);
            }, () => false, "ShowUDVCommit");
        }

        #endregion UDVs

        #endregion Methods

    }//EOF CoreDialogsHelper

    /// <summary>
    /// Owner is the native handle passed to StylesManager.Show as the dialog's owner. Vehicle is
    /// the key used in the _ViewManager registry.
    /// </summary>
    public class CoreDialogsParameters
    {
        public IntPtr Owner { get; set; }
        public IVehicle Vehicle { get; set; }
    }

    public class BaseParameters : CoreDialogsParameters
    {
        public IItemValue ItemValue { get; set; }
        public Action RefreshData { get; set; }
    }

    public class UDVParameters : BaseParameters
    {
        public OpenMode OpenMode { get; set; }
        public IOption Option { get; set; }
        public int SelectedId { get; set; }
    }

    public class OptionViewerParameters : BaseParameters
    {
        public string ISOCurrencyCode { get; set; }
        public List<PriceDataType> PriceTypesToDisplay { get; set; }
        public bool GroupOptions { get; set; }
        public bool ShowAttributes { get; set; }
        public bool UseAdditionalOptionNames { get; set; }
        public bool ShowCTOptions { get; set; }
        public bool WorksheetOptionsOnly { get; set; }
    }

    public class OptionBuilderParameters : BaseParameters
    {
        /// <summary>
        /// Pairs each vehicle with the options to build or unbuild on it. The same type is used for
        /// both BuildOptions and UnBuildOptions.
        /// </summary>
        public List<KeyValuePair<IVehicle, List<IOption>>> VehiclesToBuildOrUnbuild { get; set; }
    }

    public class SegmentManagerParameters : BaseParameters
    {
        public IDatabaseManager DBManager { get; set; }
        public IDatabase Database { get; set; }
        public ISessionManager SessionMgr { get; set; }
        public ISession Session { get; set; }
        public ISegmentManager SegmentMgr { get; set; }
        public IQueryProperty<ICondition> Conditions { get; set; }
    }

}//EOF namespace
