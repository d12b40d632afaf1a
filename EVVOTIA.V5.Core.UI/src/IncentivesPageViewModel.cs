/*
 * A settings tab page that exposes two incentive flags from an IIncentivesSettings object for
 * binding. The constructor stores the header key and the settings object, enables the tab and
 * calls Load at once, so the settings are loaded before any binding reads them. The flag
 * properties read and write the settings object directly and raise change notification. Nothing is
 * persisted until Save, which returns the settings object's result. IsValid always returns true.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using System;


namespace EVVOTIA.V5.Core.UI
{
  public class IncentivesPageViewModel : TabPageViewModel
   {
     #region Data Memebers     
        private IIncentivesSettings _incentives;
     #endregion
         
     #region constructor
    	/// <summary>
    	/// incentives must not be null, because Load uses it inside the constructor.
    	/// </summary>
    	public IncentivesPageViewModel(string headerKey, IIncentivesSettings incentives)
        {
            _header = headerKey;
            _incentives = incentives;
            _isEnabled = true;
            Load();
        }
     #endregion
        
     #region overrided Properties   
        public override string Header 
        {
           get 
            {
               // The header is kept as a language key and translated on every read.
               return LanguageManager.GetLanguageString(_header);
            }                
        }

        public override Boolean TabEnabled
        {
            get
            {
                return _isEnabled;
            }
        }
    #endregion
        
     #region Overrided Memthods       
       
        public override bool IsValid()
        {
            return true;
        }

        public override bool Load()
        {
            _incentives.LoadSettings();
            // Returns true whatever LoadSettings did.
            return true;
        }

        public override bool Save()
        {
            return  _incentives.SaveSettings();
        }
       #endregion
     

       public bool TakeRateAdjustedEnabled
        {
            get
            {
                return _incentives.TakeRateAdjustedEnabled;
            }
            set
            {
                // The value goes straight into the settings object; it is only persisted when Save
                // runs.
                _incentives.TakeRateAdjustedEnabled = value;
                OnPropertyChanged("TakeRateAdjustedEnabled");
            }
        }

        public bool TakeRateAdjusted
        {
            get
            {
                return _incentives.TakeRateAdjusted;
            }
            set
            {
                _incentives.TakeRateAdjusted = value;
                OnPropertyChanged("TakeRateAdjusted");
            }
        }

     }
}
