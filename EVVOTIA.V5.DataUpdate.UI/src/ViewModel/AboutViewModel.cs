using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace EVVOTIA.V5.DataUpdate.UI.ViewModel
{
    public class AboutViewModel : ObservableObject
    {
        #region Delegates/BoundProperties
        private string _DUVersionNo;
        private string _DUVersionDate;
        private string _DUCopyright;

        #endregion

        #region Constructor
        /// <summary>
        /// For UI Creation
        /// </summary>
        public AboutViewModel()
        {
            FileVersionInfo version = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            this._DUVersionNo = LanguageManager.GetLanguageString("KeyVersion") + " " + version.FileMajorPart + "." + version.FileMinorPart + "." + version.FileBuildPart;

            DateTime lastModified = File.GetCreationTime(System.Reflection.Assembly.GetExecutingAssembly().Location);
            this._DUVersionDate = LanguageManager.GetLanguageString("KeyVersionDate") + " " + lastModified.ToShortDateString();

            // The year comes from the same file creation time as the date line, not from the
            // current clock.
            this._DUCopyright = LanguageManager.GetLanguageString("KeyCopyright") + " " + lastModified.ToString("yyyy") + " " + LanguageManager.GetLanguageString("KeyEVVOTIADynamicsLtdAllRightsReserved");
        }
        #endregion

        public string DUVersionNo
        {
            get { return _DUVersionNo; }
        }

        public string DUVersionDate
        {
            get { return _DUVersionDate; }
        }

        public string DUCopyright
        {
            get { return _DUCopyright; }
        }

        public ObservableCollection<EVVOTIA.V5.Shared.Settings.Model.PatchInfo> DUPatches
        {
            get
            {
                // Each read creates a new settings provider and a new collection, so two bindings
                // get separate copies.
                EVVOTIA.V5.Shared.Settings.EVVOTIASettingsProvider JP = new EVVOTIA.V5.Shared.Settings.EVVOTIASettingsProvider();
                ObservableCollection<EVVOTIA.V5.Shared.Settings.Model.PatchInfo> _patches = new ObservableCollection<EVVOTIA.V5.Shared.Settings.Model.PatchInfo>(JP.GetDUPatches);
                return _patches;
            }
        }
    }
}
