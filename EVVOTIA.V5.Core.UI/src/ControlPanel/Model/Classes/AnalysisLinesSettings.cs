namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
  using EVVOTIA.V5.Core.Api.Interface;
  using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
  using EVVOTIA.V5.Core.UI.Utility;
    using EVVOTIA.V5.Shared.Configuration;
  using EVVOTIA.V5.Shared.Model;
  using EVVOTIA.V5.Shared.Settings;
  using EVVOTIA.V5.Shared.UI.Languages;
  using EVVOTIA.V5.Shared.UI.Styles.Configuration;
  using Microsoft.Office.Interop.Excel;
    using System;
    using System.Collections.Generic;
  using System.ComponentModel;
  using System.Configuration;
  using System.Linq;

  /// <summary>
  /// Analysis Lines Setting Implementation Class
  /// </summary>
  public class AnalysisLinesSettings : SettingsBase, IAnalysisLinesSettings
  {
    /// <summary>
    /// _Log
    /// </summary>
    protected static readonly log4net.ILog _Log =
                  log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// DatabaseManager
    /// </summary>
    private IDatabaseManager _dbMgr = null;


    private ISubjectGroup _subjGrp = null;

    /// <summary>
    /// Selected Volumes
    /// </summary>
    private BindingList<VolumeWeightQD> _bindedvwQueries;

    /// <summary>
    /// VOLUME
    /// </summary>
    private VolumeWeightQD _currentvwSpec = new VolumeWeightQD();

    /// <summary>
    /// strSpecs
    /// </summary>
    private string[] strSpecs;

    /// <summary>
    /// _databaseType
    /// </summary>
    private DatabaseType _databaseType;

    /// <summary>
    /// Selected MatchdField Data
    /// </summary>
    private BindingList<MatchFieldsData> _bindedMFData;

    /// <summary>
    /// Match Field
    /// </summary>
    private MatchFieldsData _currentMFData = new MatchFieldsData();

      /// <summary>
      /// ExcelApp
      /// </summary>
    private Microsoft.Office.Interop.Excel.Application ExcelApp;

    /// <summary>
    /// Gets or sets the volume weight queries.
    /// </summary>
    public BindingList<VolumeWeightQD> VolumeWeightQueries
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the match fields data values.
    /// </summary>
    public BindingList<MatchFieldsData> MatchFieldsDataValues
    {
      get;
      set;
    }


        #region Constructor
        /// <summary>
        /// Analysis Lines Setting Constructor
        /// </summary>
        /// <param name="databaseManager">databaseManager</param>
        /// <param name="subjgrp">subjgrp</param>
        /// <param name="provider">provider</param>
        /// <param name="_excelApp">Excel application, or null when Excel is not running</param>
        /// <param name="DBCode">DBCode</param>
        /// <param name="DBName">DBName</param>
        /// <param name="databaseType">databaseType</param>
        public AnalysisLinesSettings(IDatabaseManager databaseManager, 
                                      ISubjectGroup subjgrp,
                                      IJATOSettingsProvider provider, 
                                      Microsoft.Office.Interop.Excel.Application _excelApp, 
                                      string DBCode,
                                      string DBName, 
                                      DatabaseType databaseType) : 
                                      base(provider, _excelApp != null)
    {
      this._dbMgr = databaseManager;
      this.SelectedDB = DBCode;
      this.SelectedDBName = DBName;
      this._databaseType = databaseType;
      this.Currencies = new Dictionary<string, string>();
      this.VolumeWeightQueries = new BindingList<VolumeWeightQD>();
      this._currentvwSpec = new VolumeWeightQD();
      this.MatchFieldsDataValues = new BindingList<MatchFieldsData>();
      this._currentMFData = new MatchFieldsData();

      this.ExcelApp = _excelApp;
      this._subjGrp = subjgrp;
    }
    #endregion


    #region Methods
    /// <summary>
    /// Purpose:Method to load default querues
    /// </summary>
    private void LoadDefaultQueries()
    {
      // Volume-weighting choices come from the "defaultQueries" section of the system
      // configuration. If the section is missing, an empty section stands in, so no queries are
      // added and no exception is raised.
      Configuration config = ConfigurationSystem.GetSystemConfiguration();
      DefaultQueriesConfigurationSection defQuery = (DefaultQueriesConfigurationSection)
                                                     (config.GetSection("defaultQueries") ?? new DefaultQueriesConfigurationSection());

      foreach (DefaultQueryConfigurationElement qry in defQuery.DefaultQueries)
      {
        VolumeWeightQD vwSpec = new VolumeWeightQD();
        vwSpec.FullText = LanguageManager.GetLanguageString(qry.TranslationCode);
        vwSpec.Local = qry.Local;
        vwSpec.Id = qry.Id;
        // Only entries whose Local text equals the stored VolumesWeightingDesc are marked
        // selected. LoadSettings sets that description first, so it must run before this method.
        if (vwSpec.Local == this.VolumesWeightingDesc)
        {
          vwSpec.Selected = true;
        }
        else
        {
          vwSpec.Selected = false;
        }

        // Entries are appended without clearing the list first. A second load on the same instance
        // adds every query again.
        this.VolumeWeightQueries.Add(vwSpec);
      }
    }

    /// <summary>
    /// Populates the default queries.
    /// </summary>
    private void PopulateDefaultQueries()
    {
      // Every selected entry overwrites the description as the loop goes on, so the last selected
      // entry in list order wins. With none selected, the loaded value is kept.
      foreach (VolumeWeightQD df in this.VolumeWeightQueries)
      {

        if (df.Selected)
        {
          this.VolumesWeightingDesc = df.Local;
        }
      }

    }

    /// <summary>
    /// Populates the match field data.
    /// </summary>
    private void PopulateMatchFieldData()
    {
      // Builds a comma-separated list of the VolsID of the selected rows. For example, rows with
      // VolsID 101 and 500307 give "101,500307". With nothing selected the result is the empty
      // string.
      this.MatchFieldsDesc = string.Empty;

      foreach (MatchFieldsData mf in this.MatchFieldsDataValues)
      {
        if (mf.Selected)
        {
          this.MatchFieldsDesc += mf.VolsID + ",";
        }
      }

      // Drops the trailing comma left by the loop. The length check avoids calling Substring with
      // -1 on an empty string.
      if (this.MatchFieldsDesc.Length > 0)
      {
        this.MatchFieldsDesc = this.MatchFieldsDesc.Substring(0, this.MatchFieldsDesc.Length - 1);
      }


    }

    /// <summary>
    /// Loads the match field data.
    /// </summary>
    private void LoadMatchFieldData()
    {
      // Parses the stored "VolsID,VolsID,..." text into numbers. Pieces that are not numbers, such
      // as blanks from ",,", are skipped.
      string[] splitString = this.MatchFieldsDesc.Split(',');
      List<long> substittuSpecs = new List<long>();
      List<MatchFieldsData> removedSpecs = new List<MatchFieldsData>();
      long count = 0;

    

      foreach (string strCode in splitString)
      {
        count = 0;
        if (long.TryParse(strCode, out count))
        {
          substittuSpecs.Add(count);
        }
      }

      // Each entry of strSpecs is expected as "SpecsID=VolsID". Because strSpecs is read in
      // LoadSettings, this method must run after it.
      foreach (string strMD in this.strSpecs)
      {
        MatchFieldsData mfData = new MatchFieldsData();
        count = 0;
        string[] values = strMD.Split('=');
        // An entry with no '=' passes this parse but throws at values[1]. The exception is caught
        // and logged by LoadSettings.
        if (long.TryParse(values[0], out count))
        {
          mfData.SpecsID = count;
          count = 0;
          if (long.TryParse(values[1], out count))
          {
            mfData.VolsID = count;
            count = 0;
            // Rows that are selected are added straight away. Unselected rows are held back so
            // that the list shows every selected row before any unselected one.
            if (substittuSpecs.Contains(mfData.VolsID))
            {
              mfData.Selected = true;
              this.MatchFieldsDataValues.Add(mfData);
            }
            else
            {
              mfData.Selected = false;
              removedSpecs.Add(mfData);
            }


          }
        }
      }

      foreach (MatchFieldsData itm in removedSpecs)
      {
        this.MatchFieldsDataValues.Add(itm);
      }

      MatchFieldsData itmToUpdt;

      // Without a subject group the rows keep a null FullText.
      if (this._subjGrp != null)
      {
        foreach (ISubject sb in this._subjGrp.Subjects)
        {
          foreach (IItem sbjItem in sb.Items)
          {
            // Only the first row with a matching SpecsID gets the description. If the same SpecsID
            // appears twice, the later duplicates stay unnamed.
            itmToUpdt = this.MatchFieldsDataValues.Where(xx => xx.SpecsID == sbjItem.Id).FirstOrDefault();
            if (itmToUpdt != null)
            {
              itmToUpdt.FullText = sbjItem.Description;
            }
          }

          foreach (IAttribute sbjItem in sb.Attributes)
          {
            itmToUpdt = this.MatchFieldsDataValues.Where(xx => xx.SpecsID == sbjItem.Id).FirstOrDefault();
            if (itmToUpdt != null)
            {
              itmToUpdt.FullText = sbjItem.Description;
            }
          }
        }

        // A second pass covers rows not named by top-level items or attributes. It searches the
        // attributes of each item, subject by subject.
        List<MatchFieldsData> mdfNulls = this.MatchFieldsDataValues.Where(mfd => mfd.FullText == null).ToList();

        IItem itms;
        IAttribute atrb;

        foreach (MatchFieldsData mfdNulls in mdfNulls)
        {
          foreach (ISubject sb in this._subjGrp.Subjects)
          {
            itms = sb.Items.Where(ii => ii.Id == mfdNulls.SpecsID).FirstOrDefault();

            // Item attributes are searched only when no item in this subject matches. An attribute
            // match does not stop the outer subject loop, so a later subject with a matching item
            // can overwrite the name.
            if (itms == null)
            {
              foreach (IItem itmd in sb.Items)
              {
                atrb = itmd.Attributes.Where(ii => ii.Id == mfdNulls.SpecsID).FirstOrDefault();
                if (atrb != null)
                {
                  mfdNulls.FullText = atrb.Description;
                  break;
                }
              }
            }

            if (itms != null)
            {
              mfdNulls.FullText = itms.Description;
              break;
            }
          }
        }
      }
    }

    #endregion

    #region Interface Implementation

    /// <summary>
    /// Gets a value indicating whether this instance is enabled.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
    /// </value>
    public bool IsEnabled
        {
            get
            {
                // The panel is disabled without a subject group, and even then only a specs
                // database enables it.
                if (this._subjGrp == null)
                {
                    return false;
                }

        return ControlPanelViewModel.AreYouASpecsDatabase(this._databaseType);
      }
    }

    /// <summary>
    /// Selected Volumes
    /// </summary>
    public BindingList<VolumeWeightQD> SelectedVols
    {
      get
      {
        return this._bindedvwQueries;
      }
      set
      {
        this._bindedvwQueries = value;
      }
    }

    /// <summary>
    /// Current Vol
    /// </summary>
    public VolumeWeightQD CurrentVol
    {
      get
      {
        return this._currentvwSpec;
      }
      set
      {
        this._currentvwSpec = value;
      }
    }

    /// <summary>
    /// Selected MFD
    /// </summary>
    public BindingList<MatchFieldsData> SelectedMFD
    {
      get
      {
        return this._bindedMFData;
      }
      set
      {
        this._bindedMFData = value;
      }
    }

    /// <summary>
    /// Current MFD
    /// </summary>
    public MatchFieldsData CurrentMFD
    {
      get
      {
        return this._currentMFData;
      }
      set
      {
        this._currentMFData = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [retail base price].
    /// </summary>
    /// <value>
    /// <c>true</c> if [retail base price]; otherwise, <c>false</c>.
    /// </value>
    public bool RetailBasePrice
    {
      get;
      set;
    }

    /// <summary>
    /// Compare Data To Benchmark if true, otherwise Compare Index To Benchmark
    /// </summary>
    public bool DataCompareToBenchmark
    {
      get;
      set;
    }

    /// <summary>
    /// Compare Index To Benchmark if true, otherwise Compare Data To Benchmark
    /// </summary>
    public bool IndexCompareToBenchmark
    {
      get;
      set;
    }

    /// <summary>
    /// Benchmark As Comparison Data if true
    /// </summary>
    public bool DataBenchmarkAsComparison
    {
      get;
      set;
    }

    /// <summary>
    /// Benchmark As Comparison Index if true
    /// </summary>
    public bool IndexBenchmarkAsComparison
    {
      get;
      set;
    }

    /// <summary>
    /// Compare Average Data if true
    /// </summary>
    public bool DataCompareToAverage
    {
      get;
      set;
    }

    /// <summary>
    /// Compare Average Index if true
    /// </summary>
    public bool IndexCompareToAverage
    {
      get;
      set;
    }

    /// <summary>
    /// Compare Average Excluding Data if true
    /// </summary>
    public bool DataCompareToAverageExclBenchmark
    {
      get;
      set;
    }

    /// <summary>
    ///Compare Average Excluding Index if true
    /// </summary>
    public bool IndexCompareToAverageExclBenchmark
    {
      get;
      set;
    }

    /// <summary>
    ///Show alternatecurrency if true
    /// </summary>
    public bool ShowAlternativeCurrency
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the currencies.
    /// </summary>
    /// <value>
    /// The currencies.
    /// </value>
    public Dictionary<string, string> Currencies
    {
      get;
      set;
    }

    /// <summary>
    /// Populates the currencies.
    /// </summary>
    private void PopulateCurrencies()
    {

      // The support path, by default the provider's support folder. A stored empty value throws
      // below and is logged by LoadSettings.
      string strSupportFilePath = this.LoadUserSetting<string>("User", "SupportFilesPath", this._settings.DefaultSupportFilesPath, true);

      strSupportFilePath = Environment.ExpandEnvironmentVariables(strSupportFilePath);

      // Ensures a trailing backslash, so that file names can be appended directly. For example,
      // "C:\Support" becomes "C:\Support\".
      if (strSupportFilePath[strSupportFilePath.Length - 1] != '\\')
      {
        strSupportFilePath = strSupportFilePath + @"\";
      }

      this.Currencies.Clear();

      List<CurrencyNames> currencies = ControlPanelUtility.GetCurrenciesFromCurrencyManager(strSupportFilePath, this.ExcelApp);


      string currenceName;

      foreach (CurrencyNames curr in currencies)
      {
        currenceName = curr.CountryName + " (" + curr.CurrencyCode + ")";
        // Keyed by currency code. Dictionary.Add throws on a duplicate code, which aborts
        // LoadSettings.
        this.Currencies.Add(curr.CurrencyCode, currenceName);
      }


    }

    /// <summary>
    /// Gets or sets the selected currency.
    /// </summary>
    /// <value>
    /// The currency selected.
    /// </value>
    public string AlternativeSelectedCurrency
    {
      get;
      set;
    }

#region Tab General Options

    /// <summary>
    /// Gets the list of available dbs.
    /// </summary>
    /// <returns></returns>
    public List<string> GetListOfAvailableDBs()
    {
      // Returns an empty list when no database manager was supplied.
      List<string> databases = new List<string>();
      if (this._dbMgr != null)
      {
        IEnumerable<IDatabase> dbs = _dbMgr.GetDatabases();

        foreach (IDatabase db in dbs)
        {
          databases.Add(db.Name);
        }
      }
      return databases;
    }

    /// <summary>
    /// Gets or sets the selected database.
    /// </summary>
    /// <value>
    /// The selected database.
    /// </value>
    public string SelectedDB
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the Name of the Slected Database.
    /// </summary>
    public string SelectedDBName
    {
      get;
      set;
    }

    
#endregion

    /// <summary>
    /// Gets or sets a value indicating whether [apply volumes based on].
    /// </summary>
    /// <value>
    /// <c>true</c> if [apply volumes based on]; otherwise, <c>false</c>.
    /// </value>
        public bool ApplyVolumesBasedOn
        {
            get;
            set;
        }

    /// <summary>
    /// Gets or sets the volumes weighting desc.
    /// </summary>
    /// <value>
    /// The volumes weighting desc.
    /// </value>
        public string VolumesWeightingDesc
        {
            get;
            set;
        }

    /// <summary>
    /// Gets or sets the match fields desc.
    /// </summary>
    /// <value>
    /// The match fields desc.
    /// </value>
        public string MatchFieldsDesc
        {
            get;
            set;
        }

    /// <summary>
    /// Gets or sets a value indicating whether [actual volumes only].
    /// </summary>
    /// <value>
    /// <c>true</c> if [actual volumes only]; otherwise, <c>false</c>.
    /// </value>
        public bool ActualVolumesOnly
        {
            get;
            set;
        }

    /// <summary>
    /// Queries the volume weight description.
    /// </summary>
    /// <returns></returns>
        public List<string> GetVolumesWeightingList()
        {
            List<string> cbVolumeWeightData = new List<string>();

            Configuration config = ConfigurationSystem.GetSystemConfiguration();
            DefaultQueriesConfigurationSection defQuery = (DefaultQueriesConfigurationSection)
                                                          (config.GetSection("defaultQueries") ?? new DefaultQueriesConfigurationSection());

            foreach (DefaultQueryConfigurationElement qry in defQuery.DefaultQueries)
            {
                cbVolumeWeightData.Add(qry.Local);
            }
           
            return cbVolumeWeightData;
        }

    /// <summary>
    /// Queries the match fields description.
    /// </summary>
    /// <returns></returns>
        public BindingList<MatchFieldsData> GetMatchFieldsDataList()
        {
           

            // Rows are appended to the shared MatchFieldsDataValues list. Calling this after
            // LoadMatchFieldData, or calling it twice, duplicates rows. It needs strSpecs, which
            // LoadSettings reads.
            foreach (string strMD in this.strSpecs)
            {
                MatchFieldsData mfData = new MatchFieldsData();
                long count = 0;
                // Unlike LoadMatchFieldData, this method sets no selection flags.
                string[] values = strMD.Split('=');
                if (long.TryParse(values[0], out count))
                {
                    mfData.SpecsID = count;
                    count = 0;
                    if (long.TryParse(values[1], out count))
                    {
                        mfData.VolsID = count;
                        count = 0;
                        this.MatchFieldsDataValues.Add(mfData);
                    }
                }

            }

            MatchFieldsData itmToUpdt;

            if (this._subjGrp != null)
            {
                foreach (ISubject sb in this._subjGrp.Subjects)
                {
                    foreach (IItem sbjItem in sb.Items)
                    {
                        itmToUpdt = this.MatchFieldsDataValues.Where(xx => xx.SpecsID == sbjItem.Id).FirstOrDefault();
                        if (itmToUpdt != null)
                        {
                            itmToUpdt.FullText = sbjItem.Description;
                        }
                    }

                    foreach (IAttribute sbjItem in sb.Attributes)
                    {
                        itmToUpdt = this.MatchFieldsDataValues.Where(xx => xx.SpecsID == sbjItem.Id).FirstOrDefault();
                        if (itmToUpdt != null)
                        {
                            itmToUpdt.FullText = sbjItem.Description;
                        }
                    }
                }

            }

            return this.MatchFieldsDataValues;

        }

    /// <summary>
    /// Gets or sets the selected output language.
    /// </summary>
    /// <value>
    /// The selected output language.
    /// </value>
        public string SelectedOutputLanguage
        {
            get;
            set;
        }

    /// <summary>
    /// Saves the settings.
    /// </summary>
    /// <returns></returns>
        public bool SaveSettings()
        {
            try
            {               
                // Returns true without writing anything when there is no database or subject
                // group, so callers see no failure.
                if (string.IsNullOrEmpty(this.SelectedDB) || this._subjGrp == null)
                {
                    return true;
                }

                // The weighting description and match fields are rebuilt from the list selections
                // before they are written.
                this.PrepareSettingsForSave();
                this.PopulateDefaultQueries();
                this.PopulateMatchFieldData();

                // The per-database query and match fields are written only while volume weighting
                // is on. Otherwise the values stored earlier stay.
                if (this.ApplyVolumesBasedOn)
                {
                    this._settings.Set<string>(SourceSettings.User, this.SelectedDB, "DefaultQuery", this.VolumesWeightingDesc);
                    this._settings.Set<string>(SourceSettings.User, this.SelectedDB, "MatchFields", this.MatchFieldsDesc);
                }

                // The two volume flags are also written to the User source, in addition to the
                // user settings written by PrepareSettingsForSave.
                this._settings.Set<bool>(SourceSettings.User, "Build", "PREF_VOLUMES_WEIGHTED", this.ApplyVolumesBasedOn);
                this._settings.Set<bool>(SourceSettings.User, "Build", "RealVolumesOnly", this.ActualVolumesOnly);


                return true;
            }
            catch (Exception ex)
            {
                _Log.Error("Error Saving Analysis Settings Data", ex);
                return false;
            }
        }

    /// <summary>
    /// Prepares the settings for save.
    /// </summary>
        private void PrepareSettingsForSave()
        {
            this.SaveUserSetting("Build", "PREF_PRICES", this.RetailBasePrice);
            this.SaveUserSetting("Build", "PREF_DATA_COMPARE", this.DataCompareToBenchmark);
            this.SaveUserSetting("Build", "PREF_INDEX_COMPARE", this.IndexCompareToBenchmark);
            this.SaveUserSetting("Build", "PREF_DATA_BENCHMARK", this.DataBenchmarkAsComparison);
            this.SaveUserSetting("Build", "PREF_INDEX_BENCHMARK", this.IndexBenchmarkAsComparison);
            this.SaveUserSetting("Build", "PREF_DATA_AVERAGE", this.DataCompareToAverage);
            this.SaveUserSetting("Build", "PREF_INDEX_AVERAGE", this.IndexCompareToAverage);
            this.SaveUserSetting("Build", "PREF_DATA_EXCLUDING", this.DataCompareToAverageExclBenchmark);
            this.SaveUserSetting("Build", "PREF_INDEX_EXCLUDING", this.IndexCompareToAverageExclBenchmark);
            this.SaveUserSetting("Build", "PREF_ALT_CURRENCY", this.ShowAlternativeCurrency);
            this.SaveUserSetting("Build", "PREF_VOLUMES_WEIGHTED", this.ApplyVolumesBasedOn);
            // This is written under "Output", but LoadSettings reads RealVolumesOnly from "Build".
            this.SaveUserSetting("Output", "RealVolumesOnly", this.ActualVolumesOnly);
            this.SaveUserSetting("User", "DEFAULTALTERNATECURRENCY", this.AlternativeSelectedCurrency);
            // Always records an analysis update flag when the settings are saved.
            this.SaveUserSetting("Control Panel", "AnalysisUpdate", true);
        }

    /// <summary>
    /// Loads the settings.
    /// </summary>
    /// <returns></returns>
    public bool LoadSettings()
    {
      try
      {
                // Runs before anything else, so a failure in the currency lookup aborts the whole
                // load.
                this.PopulateCurrencies();

                // Throws if SelectedDB is null, and the exception is caught below. The stored user
                // database is used only when the constructor received an empty code.
                if (this.SelectedDB.Length == 0)
                {
                    this.SelectedDB = this.LoadUserSetting<string>("User", "Database", null, true);
                }
               
        this.RetailBasePrice = this.LoadUserSetting<bool>("Build", "PREF_PRICES", true, false);
        this.DataCompareToBenchmark = this.LoadUserSetting<bool>("Build", "PREF_DATA_COMPARE", true, false);
        this.IndexCompareToBenchmark = this.LoadUserSetting<bool>("Build", "PREF_INDEX_COMPARE", true, false);
        this.DataBenchmarkAsComparison = this.LoadUserSetting<bool>("Build", "PREF_DATA_BENCHMARK", true, false);
        this.IndexBenchmarkAsComparison = this.LoadUserSetting<bool>("Build", "PREF_INDEX_BENCHMARK", true, false);
        this.DataCompareToAverage = this.LoadUserSetting<bool>("Build", "PREF_DATA_AVERAGE", true, false);
        this.IndexCompareToAverage = this.LoadUserSetting<bool>("Build", "PREF_INDEX_AVERAGE", true, false);
        this.DataCompareToAverageExclBenchmark = this.LoadUserSetting<bool>("Build", "PREF_DATA_EXCLUDING", true, false);
        this.IndexCompareToAverageExclBenchmark = this.LoadUserSetting<bool>("Build", "PREF_INDEX_EXCLUDING", true, false);
        this.ShowAlternativeCurrency = this.LoadUserSetting<bool>("Build", "PREF_ALT_CURRENCY", true, false);
        this.ApplyVolumesBasedOn = this.LoadUserSetting<bool>("Build", "PREF_VOLUMES_WEIGHTED", false, false);
        this.ActualVolumesOnly = this.LoadUserSetting<bool>("Build", "RealVolumesOnly", false, false);
        // Falls back to "EUR" when no alternative currency is stored.
        this.AlternativeSelectedCurrency = this.LoadUserSetting<string>("User", "DEFAULTALTERNATECURRENCY", "EUR", false);

                this.strSpecs = this._settings.Query(SourceSettings.User, "Specs");

                // The weighting and match-field settings are stored per database and keyed by
                // SelectedDB, so SelectedDB must be settled before these reads.
                this.VolumesWeightingDesc = this._settings.Query<string>(SourceSettings.User, this.SelectedDB, "DefaultQuery", null);

                if (string.IsNullOrEmpty(this.VolumesWeightingDesc))
                {                   
                    this.VolumesWeightingDesc = "Last 3 months"; 
                }

                this.MatchFieldsDesc = this._settings.Query<string>(SourceSettings.User, this.SelectedDB, "MatchFields", null);

                if (string.IsNullOrEmpty(this.MatchFieldsDesc))
                {
                    // Default match fields, stored in the same comma-separated form that
                    // PopulateMatchFieldData writes.
                    this.MatchFieldsDesc = "101,500307,500090";
                }

                // This order is required. Both methods depend on the descriptions set above, and
                // LoadMatchFieldData also depends on strSpecs.
                this.LoadDefaultQueries();
                this.LoadMatchFieldData();


                return true;
      }
      catch (Exception ex)
      {
        _Log.Error("Error Loading Analysis Settings Data", ex);
        return false;
      }
    }
    #endregion
  }
}
