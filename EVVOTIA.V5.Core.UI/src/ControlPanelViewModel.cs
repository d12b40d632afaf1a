/*
 * Builds the whole control-panel dialog. The constructor turns the incoming database, session,
 * Excel application and licence objects into one settings object per tab, wraps each in a tab view
 * model and adds them in a fixed order; SelectedTabItem refers to those positions. All tabs share
 * a single settings provider. When a database name is given, the workbook details shown by the
 * dialog are filled in. OK is allowed only when every tab reports valid, and then each tab saves.
 * OK and Cancel both remember the current tab index in a static field so a later dialog can reopen
 * on it.
 */
using log4net;

using Microsoft.Office.Interop.Excel;

using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;


using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.Settings.Proxy;

using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI
{
    public class ControlPanelViewModel : EVVOTIA.V5.Shared.UI.BaseVM.ViewModel.ViewBaseModel<ControlPanelViewModel>
    {
        /// <summary>
        /// Schema element ids picked out by FilterForAgriculture; the next group serves
        /// FilterForSpecifications.
        /// </summary>
        private const int bodyTypeSchemaId = 603;
        private const int litresSchemaId = 7403;
        private const int numberOfCylindersSchemaId = 7407;
        private const int cubicInchesSchemaId = 7451;
        private const int fuelTypeSchemaId = 8702;
        private const int maxPowerHpPSSchemaId = 15303;
        private const int maxPowerKWSchemaId = 15304;
        private const int ratedPowerKWSchemaId = 15351;
        private const int ratedPowerHpPSSchemaId = 15352;
        private const int ptoHpPSSchemaId = 15356;
        private const int ptoKWSchemaId = 15357;
        private const int transmissionDescriptionSchemaId = 20624;
        private const int driveTypeSchemaId = 86003;

        /// <summary>
        /// Ids for FilterForSpecifications. The two region-name constants and the two WLTP
        /// constants are inclusive range ends rather than single ids.
        /// </summary>
        private const int wheelbaseSchemaId = 5806;
        private const int engineCCSchemaId = 7402;
        private const int standardMetSchemaId = 7602;
        private const int co2LevelSchemaId = 7603;
        private const int otherFuelTypeSchemaId = 8703;
        private const int maxTorqueNmSchemaId = 15307;
        private const int grossVehicleWeightSchemaId = 24102;
        private const int fuelConsumptionCombinedSchemaId = 42005;
        private const int localMakeSchemaId = 43004;
        private const int hybridTypeSchemaId = 51802;
        private const int regionalPricesERegion1NameSchemaId = 54103;
        private const int regionalPricesERegion7NameSchemaId = 54109;
        private const int wltpEmissionsTestingTypeSchemaId = 62202;
        private const int wltpEmissionsStandardMetSchemaId = 62221;

        #region --- Fields ---

        /// <summary>
        /// Static, so the index outlives this instance and is shared by every instance in the
        /// process. It starts at 0, the first tab.
        /// </summary>
        private static int _tabItemToShow;
        private string _workbookName;
        private string _database;
        private string _workbookType;
        private string _subjectGroup;
        private string _queryName;
        private bool _activeWorkbook;
        /// <summary>
        /// Stays null when no session is given, and is then passed as null to every page that takes
        /// it.
        /// </summary>
        private ISubjectGroup _subjGrp;

        private ObservableCollection<EVVOTIA.V5.Shared.UI.BaseVM.ViewModel.TabPageViewModel> _tabItems = new System.Collections.ObjectModel.ObservableCollection<EVVOTIA.V5.Shared.UI.BaseVM.ViewModel.TabPageViewModel>();

        #endregion

        #region --- Constructor ---

        public ControlPanelViewModel()
        {
        }

        /// <summary>
        /// A null database yields an empty code and description with type Unknown. A null Excel
        /// application makes connExcel false, and every page given that flag receives it.
        /// </summary>
        public ControlPanelViewModel
        (
            IDatabaseManager dbManager,
            List<IDatabase> databaseList,
            IDatabase database,
            ISessionManager sessionMgr,
            ISession session,
            Microsoft.Office.Interop.Excel.Application ExcelApp,
            ILicenceManager licManager,
            string WorkBookName,
            string databaseName,
            string SubjectGroup,
            string QueryName,
            int tabItemToSelect,
            ILogMgr logMgr
        )
        {
            var settingsProvider = new EVVOTIASettingsProvider();
            string database_code = string.Empty;
            string database_description = string.Empty;
            EVVOTIA.V5.Shared.Model.DatabaseType database_type = DatabaseType.Unknown;
            if (database != null)
            {
                database_code = database.Code;
                database_description = database.Description;
                database_type = database.Type;
            }
            if (session != null)
            {
                _subjGrp = session.GetSubjectGroup();
            }

            bool connExcel = ExcelApp != null;

            TabItems.Add(new InformationPageViewModel("KeyInformation", new ControlPanel.Model.Classes.LocationsSettings(settingsProvider, connExcel), logMgr));
            TabItems.Add(new LicencePageViewModel("KeyLicence", new ControlPanel.Model.Classes.LicenceSettings(licManager, settingsProvider, connExcel)));

            // The proxy page gets its own UserProxySettings with fixed true and false flags rather
            // than the connExcel value.
            TabItems.Add(new ProxyPageViewModel("KeyProxy", new UserProxySettings(settingsProvider, true, false)));
            TabItems.Add(new GeneralPageViewModel("KeyGeneral", new ControlPanel.Model.Classes.GeneralSettings(dbManager, settingsProvider, ExcelApp)));

            TabItems.Add(new OutputPageViewModel("KeyEvvotiaOrientationTxt", new ControlPanel.Model.Classes.OutputSettings(settingsProvider, connExcel, database_code, database_type), _subjGrp, connExcel, databaseName, database_type, session));
            TabItems.Add(new AnalysisLinesPageViewModel("KeyEvvotiaPrefTip", new ControlPanel.Model.Classes.AnalysisLinesSettings(dbManager, _subjGrp, settingsProvider, ExcelApp, database_code, database_description, database_type)));

            TabItems.Add(new BuildPageViewModel("KeyBuild_2", new ControlPanel.Model.Classes.BuildSettings(settingsProvider, connExcel, database_code, database_type)));
            TabItems.Add(new SelectionHeaderPageViewModel("KeySelectionsHeader", new ControlPanel.Model.Classes.DefSelectionSettings(dbManager, _subjGrp, settingsProvider, connExcel, database_code, database_type)));

            TabItems.Add(new SetDefaultQueryPageViewModel("KeyAboutquery", new ControlPanel.Model.Classes.DBQuerySettings(settingsProvider, connExcel, databaseList, sessionMgr, session)));
            TabItems.Add(new ChoosePageViewModel("KeyChoose_2", new ControlPanel.Model.Classes.ChooseVersionSettings(_subjGrp, settingsProvider, connExcel, database_code, database_type)));
            TabItems.Add(new ReportHeaderPageViewModel("KeyReportHeader", new ControlPanel.Model.Classes.ReportHeaderSettings(_subjGrp, settingsProvider, connExcel, database_code, database_type)));

            TabItems.Add(new PricePageViewModel("KeyPrice_2", new ControlPanel.Model.Classes.PriceSettings(database, _subjGrp, settingsProvider)));

            TabItems.Add(new PrintingPageViewModel("KeyPrinting", new ControlPanel.Model.Classes.PrintingSettings(settingsProvider, connExcel)));
            TabItems.Add(new IncentivesPageViewModel("KeyIncentives", new ControlPanel.Model.Classes.IncentivesSettings(settingsProvider, connExcel)));

            TabItems.Add(new AgriculturePageViewModel("KeyAgriculture", new ControlPanel.Model.Classes.AgricultureSettings(settingsProvider, connExcel, database_code, database_type), database_code));

            // Any non-empty database name marks an active workbook. A null or empty name leaves
            // the workbook fields null.
            _activeWorkbook = (!string.IsNullOrEmpty(databaseName)) ? true : false;

            if (_activeWorkbook)
            {
                LoadWorkSheetDetail(WorkBookName, databaseName, SubjectGroup, QueryName);
            }

            // Runs after all tabs are added, so the chosen index refers to the final TabItems
            // order.
            SetCurrentTabTo_SelectedOrLastAccessed(tabItemToSelect);
        }

        #endregion

        #region --- Methods ---

        /// <summary>
        /// True for exactly six types: JMA, JMC, JMCD, JMS, JMASpecs and JMCSpecs. Every other
        /// value, including Unknown, gives false.
        /// </summary>
        public static bool AreYouASpecsDatabase(EVVOTIA.V5.Shared.Model.DatabaseType databaseType)
        {
            return (databaseType == DatabaseType.JMA || databaseType == DatabaseType.JMC) ||
                    (databaseType == DatabaseType.JMCD || databaseType == DatabaseType.JMS) ||
                    (databaseType == DatabaseType.JMASpecs || databaseType == DatabaseType.JMCSpecs);
        }

        /// <summary>
        /// Keeps elements whose Id equals one of the thirteen agriculture constants. Where is lazy,
        /// so the source is read only when the result is enumerated, but a null source throws
        /// ArgumentNullException at once.
        /// </summary>
        public static IEnumerable<ISchemaElement> FilterForAgriculture(IEnumerable<ISchemaElement> itemattrib)
        {
            IEnumerable<ISchemaElement> ret =
                itemattrib.Where(ii =>
                (
                    (ii.Id == bodyTypeSchemaId) ||
                    (ii.Id == litresSchemaId) ||
                    (ii.Id == numberOfCylindersSchemaId) ||
                    (ii.Id == cubicInchesSchemaId) ||
                    (ii.Id == fuelTypeSchemaId) ||
                    (ii.Id == maxPowerHpPSSchemaId) ||
                    (ii.Id == maxPowerKWSchemaId) ||
                    (ii.Id == ratedPowerKWSchemaId) ||
                    (ii.Id == ratedPowerHpPSSchemaId) ||
                    (ii.Id == ptoHpPSSchemaId) ||
                    (ii.Id == ptoKWSchemaId) ||
                    (ii.Id == transmissionDescriptionSchemaId) ||
                    (ii.Id == driveTypeSchemaId)
                ));
            return ret;
        }

        /// <summary>
        /// Besides eleven single ids, two inclusive ranges are kept: 54103 to 54109 covers seven
        /// ids and 62202 to 62221 covers twenty, so for example Id 54105 or 62210 passes. The
        /// transmission description id also appears in the agriculture filter.
        /// </summary>
        public static IEnumerable<ISchemaElement> FilterForSpecifications(IEnumerable<ISchemaElement> itemattrib)
        {
            IEnumerable<ISchemaElement> ret =
                itemattrib.Where(ii =>
                (
                    (ii.Id == wheelbaseSchemaId) ||
                    (ii.Id == engineCCSchemaId) ||
                    (ii.Id == standardMetSchemaId) ||
                    (ii.Id == co2LevelSchemaId) ||
                    (ii.Id == otherFuelTypeSchemaId) ||
                    (ii.Id == maxTorqueNmSchemaId) ||
                    (ii.Id == transmissionDescriptionSchemaId) ||
                    (ii.Id == grossVehicleWeightSchemaId) ||
                    (ii.Id == fuelConsumptionCombinedSchemaId) ||
                    (ii.Id == localMakeSchemaId) ||
                    (ii.Id == hybridTypeSchemaId) ||
                    ((ii.Id >= regionalPricesERegion1NameSchemaId) && (ii.Id <= regionalPricesERegion7NameSchemaId)) ||
                    ((ii.Id >= wltpEmissionsTestingTypeSchemaId) && (ii.Id <= wltpEmissionsStandardMetSchemaId))
                ));
            return ret;
        }

        /// <summary>
        /// A value of -1 means the caller chose no tab, so the index last stored by OK or Cancel is
        /// used. Any other value is taken as given.
        /// </summary>
        private void SetCurrentTabTo_SelectedOrLastAccessed(int tabItemToSelect)
        {
            if (tabItemToSelect == -1)
            {
                /// no item selected
                this.SelectedTabItem = _tabItemToShow;
                return;
            }
            this.SelectedTabItem = tabItemToSelect;
        }

        /// <summary>
        /// Called only from the constructor after a non-empty database name was checked, so on that
        /// path the type is always set to "EVVOTIA".
        /// </summary>
        private void LoadWorkSheetDetail(
            string WorkBookName,
            string Database,
            string SubjectGroup,
            string QueryName
        )
        {
            _workbookName = WorkBookName;
            if (Database.Length > 0)
            {
                _workbookType = "EVVOTIA";
            }
            else
            {
                _workbookType = string.Empty;
            }
            _subjectGroup = SubjectGroup;
            _database = Database;
            _queryName = QueryName;
        }

        /// <summary>
        /// All stops at the first invalid tab and returns true when there are no tabs.
        /// </summary>
        public override bool CanExecuteOkCommand(object parameter)
        {
            return this.TabItems.All(t => t.IsValid());
        }

        /// <summary>
        /// The tab index is stored first, so it is kept even if a later save throws. Then the base
        /// command runs and each tab saves in TabItems order.
        /// </summary>
        public override void ExecuteOKCommand(object parameter)
        {
            _tabItemToShow = SelectedTabItem;
            base.ExecuteOKCommand(parameter);
            foreach (var item in this.TabItems)
            {
                item.Save();
            }
        }

        /// <summary>
        /// Cancel remembers the tab too but saves nothing.
        /// </summary>
        protected override void ExecuteCancelCommand(object parameter)
        {
            _tabItemToShow = SelectedTabItem;
            base.ExecuteCancelCommand(parameter);
        }

        #endregion

        #region --- Properties ---

        /// <summary>
        /// The constructor adds pages to the collection created with the field, so bindings see
        /// them through the collection's own change events.
        /// </summary>
        public ObservableCollection<EVVOTIA.V5.Shared.UI.BaseVM.ViewModel.TabPageViewModel> TabItems
        {
            get
            {
                return _tabItems;
            }
            private set
            {
                _tabItems = value;
                NotifyPropertyChanged("TabItems");
            }
        }

        /// <summary>
        /// Plain auto-property: an index into TabItems that raises no change notification when set
        /// from code.
        /// </summary>
        public int SelectedTabItem { get; set; }

        /// <summary>
        /// Read-only, fixed at construction by whether a database name was given.
        /// </summary>
        public bool IsActiveWorkBook
        {
            get
            {
                return _activeWorkbook;
            }
        }

        public string WorkbookName
        {
            get
            {
                return _workbookName;
            }
            set
            {
                _workbookName = value;
                NotifyPropertyChanged("WorkbookName");
            }
        }

        public string DatabaseName
        {
            get
            {
                return _database;
            }
            set
            {
                _database = value;
                NotifyPropertyChanged("DatabaseName");
            }
        }

        public string WorkbookType
        {
            get
            {
                return _workbookType;
            }
            set
            {
                _workbookType = value;
                NotifyPropertyChanged("WorkbookType");
            }
        }

        public string SubjectGroup
        {
            get
            {
                return _subjectGroup;
            }
            set
            {
                _subjectGroup = value;
                NotifyPropertyChanged("SubjectGroup");
            }
        }

        public string QueryName
        {
            get
            {
                return _queryName;
            }
            set
            {
                _queryName = value;
                NotifyPropertyChanged("QueryName");
            }
        }

        #endregion

        #region --- Constants ---

        /// <summary>
        /// Logger named after this class, found by reflection on the declaring type of the static
        /// initialiser.
        /// </summary>
        protected static readonly ILog _Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
