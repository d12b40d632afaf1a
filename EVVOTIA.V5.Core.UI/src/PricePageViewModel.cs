/*
 * Backs the price tab by passing bound properties through to the price settings model and exposing
 * commands that reorder the price schema list. The enabled state is read from the model once in
 * the constructor, and Load runs last there. The move commands have the model reorder an item,
 * then reselect it so the view's selection follows it. Their can-execute checks look up the item's
 * position in the list the model returns. Save returns the model's result, while Load always
 * reports success.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface.Interface;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using System;
using System.ComponentModel;
using System.Linq;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// This class just holds a reference to the PriceSettings exchange rate model.
    /// The corresponding view just then binds its controls to the properties of the model.
    /// </summary>
    public class PricePageViewModel :  TabPageViewModel
    {
        private IPriceSettings _priceSett;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PricePageViewModel(string headerKey, PriceSettings priceSett)
        {
            _header = headerKey;
            // Taken from the model once. Later changes to the model's IsEnabled do not reach
            // TabEnabled.
            _isEnabled = priceSett.IsEnabled;
            _priceSett = priceSett;
            // Each command pairs an action, which the model carries out, with a position check
            // against GetItemSelectionList.
            MoveUpCommand = new RelayCommand<object>(MoveUpCommandData, CanMoveDataUp);
            MoveDownCommand = new RelayCommand<object>(MoveDownCommandData, CanMoveDataDown);
            Load();
        }

        #region Public commands
        public RelayCommand<object> MoveUpCommand { get; private set; }

        public RelayCommand<object> MoveDownCommand { get; private set; }
        #endregion


        #region Public properties bound to Form - language
        //Tab text
        public override string Header
        {
            get
            {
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

        public DatabaseType GetDataBaseType
        {
            get
            {         
                return _priceSett.GetDataBaseType;
            }
        }
        #endregion



        public override bool IsValid()
        {
            return true;
        }

        #region Up/Down Buttons
        private void MoveUpCommandData(object state)
        {
            // A parameter that is not a PriceSchemaInfo becomes null here and is passed to the
            // model as null.
            PriceSchemaInfo schemaInfo = state as PriceSchemaInfo;
            _priceSett.MoveUpCommandData(schemaInfo);
            // Reassigning the moved item raises SelectedPriceInfo, so the view's selection stays
            // on the item at its new position.
            SelectedPriceInfo = schemaInfo;
        }

        private void MoveDownCommandData(object state)
        {
            PriceSchemaInfo schemaInfo = state as PriceSchemaInfo;
            _priceSett.MoveDownCommandData(schemaInfo);
            SelectedPriceInfo = schemaInfo;
        }

        protected virtual bool CanMoveDataDown(object parameter)
        {
            // The direct cast needs the parameter to be a PriceSchemaInfo or null.
            PriceSchemaInfo item = (PriceSchemaInfo)parameter;
            int index = GetItemSelectionList.IndexOf(item);
            // Allows positions 0 to Count-2 only. With three items, indices 0 and 1 can move down,
            // index 2 cannot, and an item missing from the list (-1) cannot either.
            return (index < (GetItemSelectionList.Count() - 1)) && (index != -1); // trying to be 2nd to the last or above
        }

        protected virtual bool CanMoveDataUp(object parameter)
        {
            PriceSchemaInfo item = (PriceSchemaInfo)parameter;
            int index = GetItemSelectionList.IndexOf(item);
            // Index 0 and items not found (-1) both fail, so only items from the second position
            // onward can move up.
            return (index > 0); // trying to be 2nd or greater
        }
        #endregion

        public PriceSchemaInfo SelectedPriceInfo
        {
            get
            {
                return _priceSett.SelectedPriceInfo;
            }
            set
            {
                _priceSett.SelectedPriceInfo = value;
                OnPropertyChanged("SelectedPriceInfo");
            }
        }

        public int PriceValueCode
        {
            get
            {
                return _priceSett.PriceValueCode;
            }
            set
            {
                _priceSett.PriceValueCode = value;
                OnPropertyChanged("PriceValueCode");
            }
        }

        public string PriceValueDesc
        {
            get
            {
                return _priceSett.PriceValueDesc;
            }
            set
            {
                _priceSett.PriceValueDesc = value;
                OnPropertyChanged("PriceValueDesc");
            }
        }

        public PriceValues[] PriceValueList
        {
            get
            {
                return _priceSett.PriceValueList;
            }
        }

        public PriceValues SelectPriceValueItem
        {
            get
            {
                return _priceSett.SelectPriceValueItem;
            }
            set
            {
                // A non-null choice copies its code and description into the model first. A null
                // choice leaves them as they were but still stores null. Notice is raised only for
                // SelectPriceValueItem, not for PriceValueCode or PriceValueDesc.
                if (value != null)
                {
                    _priceSett.PriceValueCode = value.PriceValueCode;
                    _priceSett.PriceValueDesc = value.PriceValueDesc;
                }
                _priceSett.SelectPriceValueItem = value;
                OnPropertyChanged("SelectPriceValueItem");
            }
        }

        /// <summary>
        /// Extracts the item selecion list 
        /// </summary>
        public BindingList<PriceSchemaInfo> GetItemSelectionList
        {
            get
            {
                // Calls the model on every read; CanMoveDataDown reads it twice per check.
                return _priceSett.GetItemSelectionList();
            }
        }
        #region Load and Save
        public override bool Load()
        {
            // The model's load result is ignored, and this always reports success.
            _priceSett.LoadSettings();
            return true;
        }

        public override bool Save()
        {
            // Returns the model's save result.
            return _priceSett.SaveSettings();
        }
        #endregion 
    }
}
