using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.DataUpdate.UI.ViewModel
{
    /// <summary>
    /// View model for Uninstall database dialog. This dialog has a warning/confirmation before the database
    /// is uninstalled. It provides the option to backup the user data before the database is uninstalled.
    /// </summary>
    public class UninstallDatabaseViewModel : ObservableObject
    {
        private MainViewModel _parent;

        private bool _backUpIsEnabled;
        private bool _backUpIsChecked;

        #region Commands

        private DelegateCommand _okCommand;

        #endregion Commands

        /// <summary>
        /// Default constructor, provided for the designer view.
        /// </summary>
        public UninstallDatabaseViewModel()
        { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">Main view model.</param>
        public UninstallDatabaseViewModel(MainViewModel parent)
        {
            _parent = parent;
            // The backup option is read once at construction and raises no change event, so it
            // reflects the selected database's user data at that moment; SelectedDB must be set
            // before the dialog is created.
            _backUpIsEnabled = _parent.SelectedDB.UserDataManagerViewModel.HasUserData;
        }

        /// <summary>
        /// The caption for the uninstall button.
        /// </summary>
        public string UninstallDatabase
        {
            get 
            {
                return string.Format(LanguageManager.GetLanguageString("KeyUninstallDB"), _parent.SelectedDB.Description);
                
            }
        }

        /// <summary>
        /// Indicates if the backup checkbox is enabled. This is based on whether or not
        /// we have userdata to backup.
        /// </summary>
        public bool BackUpIsEnabled
        {
            get { return _backUpIsEnabled; }
        }

        /// <summary>
        /// Indicates if the backup needs to be performed before the uninstall.
        /// </summary>
        public bool BackUpIsChecked
        {
            get { return _backUpIsChecked; }
            set
            {
                _backUpIsChecked = value;
                RaisePropertyChanged("BackUpIsChecked");
            }
        }

        /// <summary>
        /// Indicates the user confirmed the uninstall.
        /// </summary>
        public bool Uninstall { get; private set; }

        /// <summary>
        /// The OK command. Closes the dialog.
        /// </summary>
        public DelegateCommand OKCommand
        {
            get
            {
                if (this._okCommand == null)
                {
                    this._okCommand = new DelegateCommand(this.OK);
                }

                return this._okCommand;
            }
        }
        public void OK(object state)
        {
            // Uninstall stays false if the dialog is closed any other way, and callers read it
            // after closing to decide whether to remove the database.
            Uninstall = true;
            CloseView();
        }
    }
}
