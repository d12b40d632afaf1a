/*
 * Exposes one tab of a settings dialog over a BuildSettings object. The constructor copies the
 * enabled flag and then loads the stored settings. Every bound property reads and writes straight
 * through to that object and raises a change notification. Save hands persistence back to
 * BuildSettings and returns its result, while Load always reports success after asking
 * BuildSettings to load.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Core.UI
{
    public class BuildPageViewModel : EVVOTIA.V5.Shared.UI.BaseVM.ViewModel.TabPageViewModel
    {
        private BuildSettings _buildSett;

        /// <summary>
        /// _header and _isEnabled come from the base class. The enabled state is read only once
        /// here, so later changes to BuildSettings.IsEnabled do not reach TabEnabled. Load runs
        /// last because it needs _buildSett assigned.
        /// </summary>
        public BuildPageViewModel(string headerKey, BuildSettings buildSett)
        {
            _header = headerKey;
            _buildSett = buildSett;
            _isEnabled = _buildSett.IsEnabled;
            Load();
        }

        public override string Header
        {
            get
            {
                // The stored value is a lookup key, translated on each read so the header follows
                // the current language.
                return LanguageManager.GetLanguageString(_header);
            }
        }

        public override bool TabEnabled
        {
            get
            {
                return _isEnabled;
            }
        }

        /// <summary>
        /// No field on this page is checked, so this tab never blocks the dialog's OK command.
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }

        public override bool Load()
        {
            _buildSett.LoadSettings();
            return true;
        }

        public override bool Save()
        {
            return _buildSett.SaveSettings();
        }

        public BuildMethods BuildMethods
        {
            get
            {
                return _buildSett.BuildMethods;
            }
            set
            {
                _buildSett.BuildMethods = value;
                OnPropertyChanged("BuildMethods");
            }
        }

        public BuildInitialisation BuildInitialisation
        {
            get
            {
                return _buildSett.BuildInitialisation;
            }
            set
            {
                _buildSett.BuildInitialisation = value;
                OnPropertyChanged("BuildInitialisations");
            }
        }

        public bool OnlyCompareAvailability
        {
            get
            {
                return _buildSett.OnlyCompareAvailability;
            }
            set
            {
                _buildSett.OnlyCompareAvailability = value;
                OnPropertyChanged("OnlyCompareAvailability");
            }
        }

        public bool MustBStdOrBuiltOrNA
        {
            get
            {
                return _buildSett.MustBeStandardOrBuiltOrNA;
            }
            set
            {
                _buildSett.MustBeStandardOrBuiltOrNA = value;
                OnPropertyChanged("MustBeStandardOrBuiltOrNA");
            }
        }

        public bool PutAddedItemIntoWorkSheet
        {
            get
            {
                return _buildSett.PutAddedItemIntoTheWorkSheet;
            }
            set
            {
                _buildSett.PutAddedItemIntoTheWorkSheet = value;
                OnPropertyChanged("PutAddedItemIntoTheWorkSheet");
            }
        }

        /// <summary>
        /// The number is exposed as text for binding. The setter uses int.Parse, which throws on
        /// empty, non-numeric or out-of-range text before the setting changes; for example "30"
        /// stores 30.
        /// </summary>
        public string MaxTimeToAttmtBuild
        {
            get
            {
                return _buildSett.MaxTimeToAttemptBuilAVehicle.ToString();
            }
            set
            {
                _buildSett.MaxTimeToAttemptBuilAVehicle = int.Parse(value);
                OnPropertyChanged("MaxTimeToAttemptBuilAVehicle");
            }
        }
    }
}
