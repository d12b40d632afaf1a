using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.BaseVM;
using log4net;
using System;
using System.ComponentModel;
using System.Reflection;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    /// <summary>
    /// One entry per procedure in the system "Procedures" setting. Each entry's colour is a user
    /// setting in the "Control Panel" section, keyed by that entry's SXLAFile.
    /// </summary>
    internal class ReportTabColour : SettingsBase, IReportTabColour
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string[] strProcedures;

        #region Constructors
        /// <summary>
        /// The order matters. The list must exist before parsing, LoadSettings must fill
        /// strProcedures before it is parsed, and colours can only be looked up once parsing has
        /// set each SXLAFile.
        /// </summary>
        public ReportTabColour(IJATOSettingsProvider provider, bool excelRunning)
            : base(provider, excelRunning)
        {
            _reportTabColourDataList = new BindingList<ReportTabColourData>();
            LoadSettings();
            PopulateReportTabColourData();
            ExtractReportTabColourDataValues();
        }
        #endregion

        #region PopulateReportTabColourData
        /// <summary>
        /// PopulateReportTabColourData
        /// </summary>
        private void PopulateReportTabColourData()
        {
            foreach (string str in strProcedures)
            {
                // Only entries with exactly four comma-separated fields are kept; all others are
                // skipped. The fourth field is never read. For example, "AB=3,Desc,File,x" gives
                // SProcShort "AB", IProcValue 3, SProcDesc "Desc" and SXLAFile "File".
                string[] strArray = str.Split(',');
                if (strArray.Length == 4)
                {
                    ReportTabColourData reportTabColourData = new ReportTabColourData();
                    string[] strArray1 = strArray[0].Split('=');
                    reportTabColourData.SProcShort = strArray1[0];
                    // Without an "=" in the first field, IProcValue keeps its default. A value
                    // that is not an integer makes Convert.ToInt32 throw, which ends construction.
                    if (strArray1.Length == 2)
                    {
                        reportTabColourData.IProcValue = Convert.ToInt32(strArray1[1]);
                    }
                    reportTabColourData.SProcDesc = strArray[1];
                    reportTabColourData.SXLAFile = strArray[2];

                    _reportTabColourDataList.Add(reportTabColourData);
                }
            }
        }
        #endregion

        #region ExtractReportTabColourDataValues
        /// <summary>
        /// ExtractReportTabColourDataValues
        /// </summary>
        private void ExtractReportTabColourDataValues()
        {
            foreach (ReportTabColourData reportTabColourData in _reportTabColourDataList)
            {
                // The default is 0 when nothing is stored. Entries that share an SXLAFile read,
                // and later save, the same stored colour.
                reportTabColourData.IColour = LoadUserSetting("Control Panel", reportTabColourData.SXLAFile, 0, true);
            }
        }
        #endregion        

        #region ReportTabColourDataList
        BindingList<ReportTabColourData> _reportTabColourDataList;
        public BindingList<ReportTabColourData> ReportTabColourDataList
        {
            get { return _reportTabColourDataList; }
        }
        #endregion

        #region SelectedReportTabColourData
        private ReportTabColourData _selectedReportTabColourData;
        public ReportTabColourData SelectedReportTabColourData
        {
            get
            {
                return _selectedReportTabColourData;
            }
            set
            {
                // The value is only stored; no change notification is raised.
                if (value != _selectedReportTabColourData)
                {
                    _selectedReportTabColourData = value;
                }
            }
        }
        #endregion
                
        #region SaveSettings
        /// <summary>
        /// SaveSettings.
        /// </summary>
        public bool SaveSettings()
        {
            // There is one write per entry. An exception stops the loop, so entries written before
            // it stay saved while false is returned.
            try
            {
                foreach (ReportTabColourData reportTabColourData in _reportTabColourDataList)
                {
                    SaveUserSetting("Control Panel", reportTabColourData.SXLAFile, reportTabColourData.IColour);
                }
                return true;
            }
            catch (Exception exc)
            {
                Log.Error("Error Saving Report Tab Colour Settings Data", exc);
                return false;
            }
        }
        #endregion

        #region LoadSettings
        /// <summary>
        /// Loads defaults from the application settings
        /// </summary>
        public bool LoadSettings()
        {
            // Only the procedure list is read here; colours are read separately in
            // ExtractReportTabColourDataValues.
            try
            {
                strProcedures = this._settings.Query(SourceSettings.System, "Procedures");
                return true;
            }
            catch (Exception exc)
            {
                Log.Error("Error Loading Report Tab Colour Settings Data", exc);
                return false;
            }
        }
        #endregion        
    }
}
