using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Licence tab: shows licence number, database access dates, features and expiry, with commands
    /// that open the licence request and validation pages in the default browser.
    /// </summary>
    public class LicencePageViewModel : TabPageViewModel
    {
        //** FIELDS

        private ILicenceSettings _licenceSett = null;

        //** END FIELDS

        //** PUBLIC PROPERTIES

        #region DelegateCommand

        /// <summary>
        /// Command to request for a new licence
        /// </summary>
        public DelegateCommand RequestALicenceCommand { get; set; }

        /// <summary>
        /// Command to validate a licence
        /// </summary>
        public DelegateCommand ValidateALicenceCommand { get; set; }

        #endregion

        //** END PUBLIC PROPERTIES

        //** CONSTRUCTOR
        public LicencePageViewModel(string headerKey, LicenceSettings licenceSett)
        {
            _header = headerKey;
            _isEnabled = true;
            _licenceSett = licenceSett;
            
            // Process.Start with a URL opens it through the shell's default handler; both commands
            // are always enabled.
            RequestALicenceCommand = new DelegateCommand(browser => System.Diagnostics.Process.Start("https://licensing.example/request-licence"), 
                browser => { return true; });

            ValidateALicenceCommand = new DelegateCommand(browser => Process.Start("https://licensing.example/validate-code"),
                browser => { return true; });
            
            // Load's result is ignored here; a failed load leaves the licence properties with
            // whatever the settings object holds.
            Load();
        }

        //** END CONSTRUCTOR

        //** PUBLIC PROPERTIES

        #region Tab header

        public override string Header
        {
            get { return LanguageManager.GetLanguageString(_header); }
        }
        #endregion

        #region Tab enabled

        public override bool TabEnabled
        {
            get { return _isEnabled; }
        }

        #endregion

        #region Tabb is valid

        public override bool IsValid()
        {
            return true;
        }

        #endregion

        #region Bind for licence dates and databases
        
        public BindingList<LicenceDBAccessDate> GetLicenceDBAccessDates
        {
            get
            {
                return _licenceSett.DatabaseAccessInfo;
            }
        }

        public BindingList<AllowDatabaseDate> GetDatabaseDates
        {
            get
            {
                return _licenceSett.DatabaseDates;
            }
        }

        public string LicenceNumber
        {
            get
            {
                return _licenceSett.LicenceNumber;
            }
        }

        private string GetYesOrNo(bool isTrue)
        {
            if (!isTrue)
            {
                return LanguageManager.GetLanguageString("KeyNo");
            }
            return LanguageManager.GetLanguageString("KeyYes");
        }

        #endregion
        #region Licence details

        /// <summary>
        /// Returns the Volumes forecast key
        /// </summary>
        public string LicensedToVolumesForecast
        {
            get
            {
                return string.Format("{0}: {1}", LanguageManager.GetLanguageString("KeyLicencedToVolumesForecast"), GetYesOrNo(_licenceSett.VolumesForecastReportsAccess));
            }
        }

        public string LicensedToWLTP
        {
            get { return string.Format("{0}: {1}", LanguageManager.GetLanguageString("KeyLicensedToWLTP"), GetYesOrNo(_licenceSett.WLTPAccess)); }
        }

        public string LicenceExpiryDate
        {
            get
            {
                // The expiry shown is the latest LicDatabaseDate among all licensed databases.
                var db = from dbd in GetLicenceDBAccessDates
                         orderby dbd.LicDatabaseDate descending
                         select dbd;

                var db2 = db.Take(1);

                // Take(1) never returns null; only FirstOrDefault can be null, when no access
                // dates exist, and then "unknown" is shown.
                if(db2 != null && db2.FirstOrDefault() != null)
                {
                    return string.Format("{0}: {1}", LanguageManager.GetLanguageString("KeyLicenceExpiryDate"), db2.FirstOrDefault().LicDatabaseDate);
                }

                return string.Format("{0}: {1}", LanguageManager.GetLanguageString("KeyLicenceExpiryDate"), "unknown");
            }
        }

        public string NumberOfLicensedDatabases
        {
            get { return string.Format("{0}: {1}", LanguageManager.GetLanguageString("KeyNoOfLicencedDatabases"), GetLicenceDBAccessDates.Count()); }
        }
        
        #endregion
        

        //** END PUBLIC PROPERTIES

        //** PUBLIC METHODS

        #region Load settings

        public override bool Load()
        {
            return _licenceSett.LoadSettings();
        }

        #endregion

        #region Save settings

        public override bool Save()
        {
            return _licenceSett.SaveSettings();
        }
        #endregion
        
        //** END PUBLIC METHODS
    }
}
