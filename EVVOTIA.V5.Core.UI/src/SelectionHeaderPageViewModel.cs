/*
 * Backs the default selection page: the user builds an ordered output list of schema items by
 * adding entries from an available list, removing them and moving them up, down, to the top or to
 * the bottom. Every list operation is delegated to the default selection settings object, which
 * also holds the output selection and the frame header text. Can-execute checks for moving use the
 * item's index in the output list, while removal is always allowed. After each move the item is
 * reselected through the SelectedOPSchemaInfo setter, which writes it to the settings and notifies
 * the view. Load runs at construction, and Save returns the settings' own result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;

namespace EVVOTIA.V5.Core.UI
{
    using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
    using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;

    /// <summary>
    /// Class containing all properties for the Selection Header page
    /// </summary>
    public class SelectionHeaderPageViewModel : TabPageViewModel
    {
        #region Private members
        /// <summary>
        /// Settings object holding the available and output lists and the output selection; the
        /// page keeps no copies of them.
        /// </summary>
        private IDefSelectionSettings _headerSett;
        private SchemaInformation _selectedOPSchemaInfo;
        /// <summary>
        /// Selection in the available list, kept only here and never written to the settings.
        /// </summary>
        private SchemaInformation _selectedSchemaInfo;
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public SelectionHeaderPageViewModel(string headerKey, DefSelectionSettings headerSett)
        {
            _header = headerKey;
            // The enabled state is copied from the settings' isEnabled once, at construction.
            _isEnabled = headerSett.isEnabled;
            _headerSett = headerSett;
            // The two upward commands share CanMoveDataUp and the two downward ones share
            // CanMoveDataDown, so the first or last item disables both commands toward its end.
            this.AddSpecifications = new RelayCommand<object>(
                                        this.AddSpecificationsData,
                                        this.CanAddSelections);
            this.RemoveSpecifications = new RelayCommand<object>(
                                        this.RemoveSpecificationsData,
                                        this.CanRemoveSelections);
            this.MoveUpCommand = new RelayCommand<object>(
                                        this.MoveUpCommandData,
                                        this.CanMoveDataUp);
            this.MoveDownCommand = new RelayCommand<object>(
                                        this.MoveDownCommandData,
                                        this.CanMoveDataDown);
            this.MoveTopCommand = new RelayCommand<object>(
                                        this.MoveTopCommandData,
                                        this.CanMoveDataUp);
            this.MoveBottomCommand = new RelayCommand<object>(
                                        this.MoveBottomCommandData,
                                        this.CanMoveDataDown);

            // Loads the settings' lists during construction, so the page is populated before the
            // view first reads it.
            Load();
        }
        #endregion;

        #region Commands
        public RelayCommand<object> AddSpecifications { get; internal set; }

        public RelayCommand<object> RemoveSpecifications { get; internal set; }

        public RelayCommand<object> MoveUpCommand { get; private set; }

        public RelayCommand<object> MoveDownCommand { get; private set; }

        public RelayCommand<object> MoveTopCommand { get; private set; }

        public RelayCommand<object> MoveBottomCommand { get; private set; }

        #endregion

        #region Interface Implementations
        /// <summary>
        /// Header name of Selection Header Page
        /// </summary>
        public override string Header
        {
            get
            {
                return LanguageManager.GetLanguageString(_header);
            }
        }

        /// <summary>
        /// Method to provide Selection Header enable state
        /// </summary>
        public override bool TabEnabled
        {
            get
            {
                return _isEnabled;
            }
        }

        /// <summary>
        /// Check if the page has a valid selection
        /// </summary>
        /// <returns>true if valid selection</returns>
        public override bool IsValid()
        {
            // Nothing is checked; the page is valid in every state.
            return true;
        }
        #endregion
        #region Public Members
        /// <summary>
        /// Gets the GetFrameHeader
        /// </summary>
        public string GetFrameHeader
        {
            get
            {
                // Fetched from the settings on each read; no change notification is raised for it
                // here.
                return _headerSett.GetFrameHeader();
            }
        }

        public IList<string> PropertiesToSearch
        {
            get
            {
                // A fresh one-entry list naming AttributeName is created on every read.
                return new List<string>() {
                                           "AttributeName"
                                           };
            }
        }
       /// <summary>
        /// Gets the item selection list
        /// </summary>
        public BindingList<SchemaInformation> GetItemSelectionList
        {
            get
            {
                return _headerSett.GetItemSelectionList();
            }
        }


        /// <summary>
        /// Binds the selected item values to the list
        /// </summary>
        public List<string> SelectedItemsList
        {
            get
            {
                return _headerSett.SelectedItemsList;
            }
            set
            {
                _headerSett.SelectedItemsList = value;
                OnPropertyChanged("SelectedItemsList");
            }

        }
        /// <summary>
        /// True only for an item in the output list that is not last. Example: in a four-item list,
        /// index 3 fails, as does an absent item at -1; an empty list gives -1 &lt; -1, which
        /// fails. A parameter of another type makes the cast throw.
        /// </summary>
        protected virtual bool CanMoveDataDown(object parameter)
        {
            SchemaInformation selecedItem = (SchemaInformation)parameter;
            int currentPosition = this.GetOutputSelectionList.IndexOf(selecedItem);

            return (currentPosition < (this.GetOutputSelectionList.Count() - 1)) && (currentPosition != -1);
        }


        /// <summary>
        /// Any index above 0 passes; the top item (0) and an absent item (-1) fail.
        /// </summary>
        protected virtual bool CanMoveDataUp(object parameter)
        {
            SchemaInformation selecedItem = (SchemaInformation)parameter;
            int currentPosition = this.GetOutputSelectionList.IndexOf(selecedItem);

            return currentPosition > 0;
        }
        
        /// <summary>
        /// Needs a non-empty sequence of objects, so a single non-sequence parameter disables
        /// adding.
        /// </summary>
        protected virtual bool CanAddSelections(object parameter)
        {
            return parameter is IEnumerable<object> && ((IEnumerable<object>)parameter).Count() > 0;
        }
        
        private void AddSpecificationsData(object state)
        {
            /*Default Specifications tab - Add specification*/
            IEnumerable<object> selectedItems = state as IEnumerable<object>;
            if (selectedItems != null)
            {
                // Keeps only SchemaInformation entries, in their original order, before passing
                // them to the settings.
                var selectedList = selectedItems.Where(c => c is SchemaInformation)
                                                  .Select(c => (SchemaInformation)c).ToList();
                // Insert position is -1 with no output selection, otherwise one past the selected
                // item's index. Example: selection at index 0 gives 1; a stale selection absent
                // from the list gives -1 + 1 = 0.
                int selOPPos = -1;
                if (this.SelectedOPSchemaInfo != null)
                {
                    selOPPos = this.GetOutputSelectionList.IndexOf(this.SelectedOPSchemaInfo) + 1;
                }
                _headerSett.AddSpecificationsDataToOutput(selectedList, selOPPos);
                // Notifies the view so it re-reads the output selection from the settings after
                // the add.
                OnPropertyChanged("SelectedOPSchemaInfo");
            }
            // Raised even when the state was not a sequence and nothing was added.
            OnPropertyChanged("AddSpecificationsData");
        }
        private void MoveUpCommandData(object state)
        {
            /*Default Specifications tab - MoveUp specification*/
            var selectedItem = state as SchemaInformation;
            // Reselecting through the setter after the move stores the item on the settings and
            // notifies the view; a state of another type becomes null, is passed on and clears the
            // selection.
            _headerSett.MoveUpCommandData(selectedItem);
            this.SelectedOPSchemaInfo = selectedItem;
        }
        private void MoveDownCommandData(object state)
        {
            /*Default Specifications tab - MoveDown specification*/
            var selectedItem = state as SchemaInformation;
            _headerSett.MoveDownCommandData(selectedItem);
            this.SelectedOPSchemaInfo = selectedItem;
        }

        private void MoveTopCommandData(object state)
        {
            var selectedItem = state as SchemaInformation;
            _headerSett.MoveTopCommandData(selectedItem);
            this.SelectedOPSchemaInfo = selectedItem;

        }

        private void MoveBottomCommandData(object state)
        {
            var selectedItem = state as SchemaInformation;
            _headerSett.MoveBottomCommandData(selectedItem);
            this.SelectedOPSchemaInfo = selectedItem;
        }
        protected virtual bool CanRemoveSelections(object parameter)
        {
            // Always allowed, unlike adding; the action itself ignores a state that is not a
            // sequence, and an empty sequence just passes an empty list to the settings.
            return true;
        }

        private void RemoveSpecificationsData(object state)
        {
            /*Default Specifications tab - Remove specification*/
            IEnumerable<object> selectedItems = state as IEnumerable<object>;
            if (selectedItems != null)
            {
                // Non-SchemaInformation entries are dropped; unlike adding, the output selection
                // is left unchanged and not re-notified.
                var selectedList = selectedItems.Where(c => c is SchemaInformation)
                                                  .Select(c => (SchemaInformation)c).ToList();
                _headerSett.RemoveSpecificationsDataFromOutput(selectedList);
            }
        }
        /// <summary>
        /// Gets the output selection list
        /// </summary>
        public BindingList<SchemaInformation> GetOutputSelectionList
        {
            get
            {
                // Read afresh on each call, so the move checks and insert positions use the
                // settings' current list.
                return _headerSett.GetOutputSelectionList();
            }
        }
        public SchemaInformation SelectedOPSchemaInfo
        {
            get
            {
                return _headerSett.SelectedOPSchemaInfo;
            }
            set
            {
                // The getter reads the value back from the settings, so that copy is the one used
                // to compute insert positions.
                _headerSett.SelectedOPSchemaInfo = value;
                _selectedOPSchemaInfo = value;
                OnPropertyChanged();
            }
        }
        public SchemaInformation SelectedSchemaInfo
        {
            get
            {
                return _selectedSchemaInfo;
            }
            set
            {
                _selectedSchemaInfo = value;
                OnPropertyChanged();
            }
        }
        #endregion
        public override bool Load()
        {
            // The settings perform the load; true is returned once LoadSettings returns.
            _headerSett.LoadSettings();
            return true;
        }
        public override bool Save()
        {
            // The settings' own result is returned, so a failed save reaches the caller.
            return _headerSett.SaveSettings();
        }
    }
}
