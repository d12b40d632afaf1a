/*
 * Drives a two-list picker page: items chosen from an available list are added into an ordered
 * output list, removed from it and reordered. Each of six commands pairs an action with a
 * can-execute check. The checks look up the passed item's index in the output list, and the
 * actions forward to a report header settings object and then reselect the item. The selected
 * output item is kept on the settings object, and its position decides where added items are
 * inserted. Load and Save forward to the settings object's own load and save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Core.UI
{
    using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
    using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;

    /// <summary>
    /// Class containing all properties for the Report Header page
    /// </summary>
    public class ReportHeaderPageViewModel : TabPageViewModel
    {
        #region Private members
        /// <summary>
        /// Settings object the page reads and changes; the list contents and the output selection
        /// are stored there.
        /// </summary>
        private IReportHeaderSettings _headerSett;
        private SchemaInformation _selectedOPSchemaInfo;
        /// <summary>
        /// Selection in the available list, kept only here and never passed to the settings.
        /// </summary>
        private SchemaInformation _selectedSchemaInfo;
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ReportHeaderPageViewModel(string headerKey, ReportHeaderSettings repHeaderSett)
        {
            _header = headerKey;
            // The enabled state is copied from the settings once, when the page is built.
            _isEnabled = repHeaderSett.IsEnabled;
            _headerSett = repHeaderSett;
            // Move up and move to top share CanMoveDataUp, and move down and move to bottom share
            // CanMoveDataDown, so an item at one end of the list disables both commands toward
            // that end.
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

            // The settings load their lists during construction, so the page is populated before
            // any binding reads it.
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

        #region Public Members

        /// <summary>
        /// A new one-entry list naming AttributeName is built on every read.
        /// </summary>
        public IList<string> PropertiesToSearch
        {
            get
            {
                return new List<string>() {
                                           "AttributeName"
                                           };
            }
        }
        #endregion
        #region Interface Implementations
        /// <summary>
        /// Header name of Report Header Menu Page
        /// </summary>
        public override string Header
        {
            get
            {
                return LanguageManager.GetLanguageString(_header);
            }
        }

        /// <summary>
        /// Method to provide Report Header enable state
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
            // No checks are made; the page always reports itself valid.
            bool status = true;

            return status;
        }
        #endregion
        #region Public Members
        /// <summary>
        /// Gets the ReportHeaderSelectionListView
        /// </summary>
        public BindingList<SchemaInformation> GetItemSelectionList
        {
            get
            {
                return _headerSett.GetItemSelectionList();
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
                // Written to the settings, which the getter reads back, so insert positions are
                // computed from the selection the settings hold.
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

        /// <summary>
        /// Binds the selected ReportHeaderSelectionItem values to the list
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
        #endregion
        /// <summary>
        /// Allowed only when the item is in the output list and not last. Example: with three
        /// items, indexes 0 and 1 pass and 2 fails; an item not in the list gets -1 and fails. The
        /// hard cast throws if the parameter is another type.
        /// </summary>
        protected virtual bool CanMoveDataDown(object parameter)
        {
            SchemaInformation selecedItem = (SchemaInformation)parameter;
            int currentPosition = this.GetOutputSelectionList.IndexOf(selecedItem);

            return (currentPosition < (this.GetOutputSelectionList.Count() - 1)) && (currentPosition != -1);
        }


        /// <summary>
        /// Allowed for any index above 0, so both the first item and an item absent from the list
        /// (-1) fail.
        /// </summary>
        protected virtual bool CanMoveDataUp(object parameter)
        {
            SchemaInformation selecedItem = (SchemaInformation)parameter;
            int currentPosition = this.GetOutputSelectionList.IndexOf(selecedItem);

            return currentPosition > 0;
        }
        
        protected virtual bool CanAddSelections(object parameter)
        {
            // Requires a non-empty sequence of objects; a single item that is not such a sequence
            // is rejected.
            return parameter is IEnumerable<object> && ((IEnumerable<object>)parameter).Count() > 0;
        }
        
        private void AddSpecificationsData(object state)
        {
            IEnumerable<object> selectedItems = state as IEnumerable<object>;
            if (selectedItems != null)
            {
                // Entries that are not SchemaInformation are dropped before the rest are handed to
                // the settings.
                var selectedList = selectedItems.Where(c => c is SchemaInformation)
                                                  .Select(c => (SchemaInformation)c).ToList();
                // Insert position is -1 when no output item is selected, otherwise the index just
                // after the selected one. Example: selection at index 2 gives 3; a selected item
                // no longer in the list gives -1 + 1 = 0.
                int selOPPos = -1;
                if (this.SelectedOPSchemaInfo != null)
                {
                    selOPPos = this.GetOutputSelectionList.IndexOf(this.SelectedOPSchemaInfo) + 1;
                }
                _headerSett.AddSpecificationsDataToOutput(selectedList, selOPPos);
                // Raised so the view re-reads the output selection from the settings after the
                // add.
                OnPropertyChanged("SelectedOPSchemaInfo");
            }
            // Raised whether or not anything was added.
            OnPropertyChanged("AddSpecificationsData");
        }
        private void MoveUpCommandData(object state)
        {
            /*Report Header Selection tab-MoveUp specification*/
            var selectedItem = state as SchemaInformation;
            // After the settings move the item, it is reselected through the property setter so
            // the view is notified. A state that is not a SchemaInformation becomes null, which is
            // passed on and clears the selection.
            _headerSett.MoveUpCommandData(selectedItem);
            this.SelectedOPSchemaInfo = selectedItem;
        }
        private void MoveDownCommandData(object state)
        {
            /*Report Header Selection tab - MoveDown specification*/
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
        /// <summary>
        /// Same rule as adding: a non-empty sequence of objects is required.
        /// </summary>
        protected virtual bool CanRemoveSelections(object parameter)
        {
            return parameter is IEnumerable<object> && ((IEnumerable<object>)parameter).Count() > 0;
        }

        private void RemoveSpecificationsData(object state)
        {
            IEnumerable<object> selectedItems = state as IEnumerable<object>;
            if (selectedItems != null)
            {
                // Filtered the same way as adding; unlike adding, the output selection is neither
                // changed nor re-notified here.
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
            // Read again on each call, so the can-move checks and insert positions always see the
            // settings' current list.
            get
            {
                return _headerSett.GetOutputSelectionList();
            }
        }

        public override bool Load()
        {
            // Loading is done by the settings; true is returned once that call returns.
            _headerSett.LoadSettings();
            return true;
        }
        public override bool Save()
        {
            // Unlike Load, the settings' own result is passed back to the caller.
            return _headerSett.SaveSettings();
        }
    }
}
