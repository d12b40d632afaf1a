using System;
using EVVOTIA.V5.DataUpdate.UI.Enums;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

namespace EVVOTIA.V5.DataUpdate.UI.ViewModel
{
    public class QuickUpdateViewModel : ObservableObject
    {
        /// <summary>
        /// Each property raises RaisePropertyChanged with its own name as a string literal, so
        /// renaming a property without updating that string silently stops the UI from refreshing
        /// it.
        /// </summary>
        private DateTime _statusUpdateDate;
        private string _make;
        private string _description;
        private string _fileName;
        /// <summary>
        /// _status is set only in Initialize and no property exposes it; QUStatus is the value the
        /// view binds to and displays.
        /// </summary>
        private DBStatus _status;
        private QUStatusEnum _quStatus;
        private string _model;
        private string _country;
        /// <summary>
        /// _isSelected is left at its default of false, so a new quick update starts out not chosen
        /// for install.
        /// </summary>
        private bool _isSelected;

        public QuickUpdateViewModel()
        {
            Initialize();
        }

        /// <summary>
        /// Text fields start as empty strings rather than null so that bindings and string handling
        /// never see null before a file has been read.
        /// </summary>
        private void Initialize()
        {
            _make = string.Empty;
            _description = string.Empty;
            _fileName = string.Empty;
            _status = DBStatus.None;
            _quStatus = QUStatusEnum.NONE;
            // The change time starts at the moment of creation, in local time, until a caller sets
            // the real status change time.
            _statusUpdateDate = DateTime.Now;
            _model = string.Empty;
            _country = string.Empty;
        }

        /// <summary>
        /// This represents the date and time that the qu file status is changed
        /// </summary>
        public DateTime StatusUpdateDate
        {
            get { return _statusUpdateDate; }
            set
            {
                _statusUpdateDate = value;
                RaisePropertyChanged("StatusUpdateDate");
            }
        }

        /// <summary>
        /// Represents the model of the installed quick update
        /// </summary>
        public string Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

        /// <summary>
        /// Represents the make of the installed quick update
        /// </summary>
        public string Make
        {
            get { return _make; }
            set
            {
                _make = value;
                RaisePropertyChanged("Make");
            }
        }
        /// <summary>
        /// This represents the description pulled from the quick update file
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// This represents the name of the quick update file that was found in the update folder
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                RaisePropertyChanged("FileName");
            }
        }

       
        /// <summary>
        /// This is the status of the quick update
        /// </summary>
        public QUStatusEnum QUStatus
        {
            get { return _quStatus; }
            set
            { 
                _quStatus = value;
                RaisePropertyChanged("QUStatus");
                // StatusDisplay has no setter and is computed from QUStatus, so bindings to it
                // only refresh when this extra notification is raised; any other code that changes
                // _quStatus directly must raise both names too.
                RaisePropertyChanged("StatusDisplay");
            }
        }

        /// <summary>
        /// This is the displayable message related to the QUStatus
        /// </summary>
        public string StatusDisplay 
        { 
            get 
            { 
                // Every status not listed below, including NONE, falls through to the "KeyNone"
                // text, so a new QUStatusEnum value shows as none until it gets its own case here.
                switch(QUStatus)
                {
                    case QUStatusEnum.INSTALLED: return EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyInstalled");
                    case QUStatusEnum.INSTALLING: return EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyInstalling");
                    case QUStatusEnum.NOTINSTALLED: return EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyNotInstalled");
                    case QUStatusEnum.ERROR: return EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyQUError");
                    default: return EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyNone");

                }
            }
        }

        /// <summary>
        /// This represents the country the Quick Update was found for
        /// </summary>
        public string Country
        {
            get { return _country; }
            set
            {
                _country = value;
                RaisePropertyChanged("Country");
            }
        }

        /// <summary>
        /// This represents whether the QuickUpdateViewModel has been selected in the list of all available quick updates for installation
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            { 
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// This is an enumeration for the valid statuses of the Quick Update process.
        /// </summary>
        public enum DBStatus
        { 
            None = 0,
            Installed = 1,
            Installing = 2,
            NotInstalled = 3,
            Error = 4
        }
        
    }
}
