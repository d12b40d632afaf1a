namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
  using EVVOTIA.V5.Shared.Model;
  using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
  using EVVOTIA.V5.Shared.Settings;
  using System;

  /// <summary>
  /// BuildSettings class
  /// </summary>
  public class BuildSettings : SettingsBase, IBuildSettings
  {
    /// <summary>
    /// Log
    /// </summary>
    protected static readonly log4net.ILog Log = 
                        log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// _dbName
    /// </summary>
    private string _dbName;

    /// <summary>
    /// _databaseType
    /// </summary>
    private DatabaseType _databaseType;

    /// <summary>
    /// Build Settings Constructor 
    /// </summary>
    /// <param name="provider">provider</param>
    /// <param name="excelRunning">TRUE or FALSE</param>
    /// <param name="dbName">dbName</param>
    /// <param name="databaseType">databaseType</param>
    public BuildSettings(IJATOSettingsProvider provider, bool excelRunning, string dbName, DatabaseType databaseType) : 
                          base(provider, excelRunning)
    {
      this._dbName = dbName;
      this._databaseType = databaseType;
    }

        #region Properties

    /// <summary>
    /// Gets or sets the build methods.
    /// </summary>
    /// <value>
    /// The build methods.
    /// </value>
        public BuildMethods BuildMethods
        {
            get;
            set;
        }

    /// <summary>
    /// Gets or sets a value indicating whether [must be standard or builtor n a].
    /// </summary>
    /// <value>
    /// <c>true</c> if [must be standard or builtor n a]; otherwise, <c>false</c>.
    /// </value>
        public bool MustBeStandardOrBuiltOrNA
        {
            get;
            set;
        }

    /// <summary>
    /// Gets or sets a value indicating whether [only compare availability].
    /// </summary>
    /// <value>
    /// <c>true</c> if [only compare availability]; otherwise, <c>false</c>.
    /// </value>
        public bool OnlyCompareAvailability
        {
            get;
            set;
        }

    /// <summary>
    /// Gets or sets the build initialisation.
    /// </summary>
    /// <value>
    /// The build initialisation.
    /// </value>
    public BuildInitialisation BuildInitialisation
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets a value indicating whether [put added item into the work sheet].
    /// </summary>
    /// <value>
    /// <c>true</c> if [put added item into the work sheet]; otherwise, <c>false</c>.
    /// </value>
    public bool PutAddedItemIntoTheWorkSheet
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the max time to attempt buil a vehicle.
    /// </summary>
    /// <value>
    /// The max time to attempt buil a vehicle.
    /// </value>
    public int MaxTimeToAttemptBuilAVehicle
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
        // An unrecognised enum value maps to the empty string, and that empty string is saved as
        // the method.
        string _buildMethod = this.GetBuildMethodString();
        string _buildInitialisation = this.GetBuildInitializationString();

        this.SaveUserSetting<string>("Build", "Method", _buildMethod);
        // These flags are saved as the text "TRUE" or "FALSE" but read back with
        // LoadUserSetting<bool>.
        this.SaveUserSetting<string>("Build", "COMPAREAVAILONLY", OnlyCompareAvailability ? "TRUE" : "FALSE");
        this.SaveUserSetting<string>("Build", "AddedItemsToWorksheet", PutAddedItemIntoTheWorkSheet ? "TRUE" : "FALSE");
        this.SaveUserSetting<string>("Build", "UnBuildPriorToBenchmarkBuild", _buildInitialisation);
        this.SaveUserSetting<string>("Build", "AUTOBUILDTIMEOUT", this.MaxTimeToAttemptBuilAVehicle.ToString());
        return true;
      }
      catch (Exception ex)
      {
        BuildSettings.Log.Error("Error Saving Build Settings Data", ex);
        return false;
      }
    }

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
        // Build settings are enabled only for a specs database.
        return ControlPanelViewModel.AreYouASpecsDatabase(this._databaseType);
      }
    }

    #endregion

    #region Methods
    /// <summary>
    /// Gets the build method string.
    /// </summary>
    /// <returns></returns>
    private string GetBuildMethodString()
    {
      string _buildMethod = string.Empty;
      switch (this.BuildMethods)
      {
        case BuildMethods.StandardOrBuilt:
          _buildMethod = "PREF_METHOD2";
          break;
        case BuildMethods.StandardOrBuiltOrOptional:
          // StandardOrBuiltOrOptional is stored as one of two codes depending on
          // MustBeStandardOrBuiltOrNA. LoadSettings reverses this mapping.
          if (this.MustBeStandardOrBuiltOrNA)
          {
            _buildMethod = "PREF_METHOD3";
          }
          else
          {
            _buildMethod = "PREF_METHOD1";
          }
          break;

        case BuildMethods.StandardOrBuiltOrOptionalOrNA:
          _buildMethod = "PREF_METHOD4";
          break;
      }
      return _buildMethod;
    }

    /// <summary>
    /// Gets the build initialization string.
    /// </summary>
    /// <returns></returns>
    private string GetBuildInitializationString()
    {
      string _buildInitialisation = string.Empty;
      switch (this.BuildInitialisation)
      {
        case BuildInitialisation.UnbuildAllOptions:
          _buildInitialisation = "PREF_ALL";
          break;
        case BuildInitialisation.UnbuildAllOptionsExcptOnBenchmark:
          _buildInitialisation = "PREF_NOT_BENCHMARK";
          break;
        case BuildInitialisation.KeepAllBuiltOptions:
          _buildInitialisation = "PREF_NONE";
          break;
      }
      return _buildInitialisation;
    }


    /// <summary>
    /// Loads the settings.
    /// </summary>
    /// <returns></returns>
    public bool LoadSettings()
    {
      try
      {
        // Reset first, because only the PREF_METHOD3 branch sets it to true. An unknown stored
        // code leaves BuildMethods unchanged.
        this.MustBeStandardOrBuiltOrNA = false;
        switch (this.LoadUserSetting<string>("Build", "Method", "PREF_METHOD1", false))
        {
          case "PREF_METHOD2":
            this.BuildMethods = BuildMethods.StandardOrBuilt;
            break;
          case "PREF_METHOD1":
            this.BuildMethods = BuildMethods.StandardOrBuiltOrOptional;
            this.MustBeStandardOrBuiltOrNA = false;
            break;
          case "PREF_METHOD3":
            this.BuildMethods = BuildMethods.StandardOrBuiltOrOptional;
            this.MustBeStandardOrBuiltOrNA = true;
            break;
          case "PREF_METHOD4":
            this.BuildMethods = BuildMethods.StandardOrBuiltOrOptionalOrNA;
            break;
        }
        // An unknown stored code leaves BuildInitialisation at its current value. The default is
        // the except-on-benchmark mode.
        switch (this.LoadUserSetting<string>("Build", "UnBuildPriorToBenchmarkBuild", "PREF_NOT_BENCHMARK", false))
        {
          case "PREF_ALL":
            this.BuildInitialisation = BuildInitialisation.UnbuildAllOptions;
            break;
          case "PREF_NOT_BENCHMARK":
            this.BuildInitialisation = BuildInitialisation.UnbuildAllOptionsExcptOnBenchmark;
            break;
          case "PREF_NONE":
            this.BuildInitialisation = BuildInitialisation.KeepAllBuiltOptions;
            break;
        }
        this.OnlyCompareAvailability = this.LoadUserSetting<bool>("Build", "COMPAREAVAILONLY", false, false);
        this.PutAddedItemIntoTheWorkSheet = this.LoadUserSetting<bool>("Build", "AddedItemsToWorksheet", true, false);
        this.MaxTimeToAttemptBuilAVehicle = this.LoadUserSetting<int>("Build", "AUTOBUILDTIMEOUT", 180, false);
        // A stored timeout of 0 is replaced by the 180 default. Negative values are kept as they
        // are.
        if (this.MaxTimeToAttemptBuilAVehicle == 0)
        {
          this.MaxTimeToAttemptBuilAVehicle = 180;
        }
        return true;
      }
      catch (Exception ex)
      {
        BuildSettings.Log.Error("Error Loading Build Settings Data", ex);
        return false;
      }
    }

    #endregion
  }
}
