using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Core.UI
{
  /// <summary>
  /// used for the agriculture page setting
  /// </summary>
  public class AgriculturePageViewModel : TabPageViewModel
  {
    //These are the fields
    private IAgricultureSettings _agri;

    #region Constructor

    public AgriculturePageViewModel(string headerKey, IAgricultureSettings agri ,string sDBName)
    {
      _header = headerKey;
      _agri = agri;
      // This must follow the assignment of _agri, because SetControl reads from it. The value is
      // taken once, so TabEnabled will not follow later changes to the settings.
      _isEnabled = SetControl;
      // Settings are loaded here so the properties already hold stored values when the view first
      // binds.
      Load();
    }
    #endregion

    #region Properties
    /// <summary>
    /// this the header of the tab
    /// </summary>
    public override string Header
    {
      // The key is looked up on every read, so the header follows the current language.
      get { return LanguageManager.GetLanguageString(_header); }
    }

    public override bool TabEnabled
    {
      get
      {
        return _isEnabled;
      }
    }

    /// <summary>
    /// This will call when it wants to validate the data 
    /// we do not need it for agriculture page
    /// </summary>
    /// <returns></returns>
    public override bool IsValid()
    {
      // we do not need it so it will always be valid
      return true;
    }

    /// <summary>
    /// check if the Agri page allowed to set
    /// </summary>
    public bool SetControl
    {
      get { return _agri.SetControl; }
    }

    #endregion

    #region Loading and Saving

    /// <summary>
    /// loads the settings
    /// </summary>
    /// <returns></returns>
    public override bool Load()
    {
      _agri.LoadSettings();
      // This reports success whatever the settings service did.
      return true;
    }

        /// <summary>
        /// saves the settings
        /// </summary>
        /// <returns></returns>
        public override bool Save()
    {
      return _agri.SaveSettings();
    }

      public bool UseFullSpecs
      {
          get { return _agri.VehicleWithFullSpec; }
          set
          {
              // The change goes straight into the settings object and is stored only when Save
              // runs.
              _agri.VehicleWithFullSpec = value;
              OnPropertyChanged("UseFullSpecs");
          }
      }
       #endregion
        }
}
