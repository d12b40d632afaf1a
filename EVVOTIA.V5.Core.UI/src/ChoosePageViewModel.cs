/*
 * Drives a tab that lets the user copy version-information items from an available list into an
 * ordered output list, reorder them and remove them. All list data and the output selection live
 * in the IChooseVersionSettings object, and this class only turns UI commands into calls on it.
 * Each of the six commands pairs an action with a guard. Add and remove accept a non-empty
 * collection of selected items, while the move commands take a single item and check its position
 * in the output list. Only the selection in the available list is held locally.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;

using System.Linq;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;

namespace EVVOTIA.V5.Core.UI
{
    public class ChoosePageViewModel : EVVOTIA.V5.Shared.UI.BaseVM.ViewModel.TabPageViewModel
    {
        /// <summary>
        /// Held through the interface, though the constructor receives the concrete
        /// ChooseVersionSettings.
        /// </summary>
        private IChooseVersionSettings _chooseSett;
        /// <summary>
        /// Selection in the available-items list; unlike SelectedOPChooseInfo it is kept here
        /// rather than in the settings object.
        /// </summary>
        private VersionInformation _selectedChooseInfo;
        public ChoosePageViewModel(string headerKey, ChooseVersionSettings chooseSett)
        {
            _header = headerKey;
            _chooseSett = chooseSett;
            _isEnabled = _chooseSett.IsEnabled;

            // Top and bottom reuse the up and down guards, since an item that can move one step in
            // a direction can also move to that end.
            AddSpecifications = new RelayCommand<object>(AddSpecificationsData, CanAddSelections);
            RemoveSpecifications = new RelayCommand<object>(RemoveSpecificationsData, CanRemoveSelections);

            MoveUpCommand = new RelayCommand<object>(MoveUpCommandData, CanMoveDataUp);
            MoveDownCommand = new RelayCommand<object>(MoveDownCommandData, CanMoveDataDown);
            MoveTopCommand = new RelayCommand<object>(MoveTopCommandData, CanMoveDataUp);
            MoveBottomCommand = new RelayCommand<object>(MoveBottomCommandData, CanMoveDataDown);

            Load();
        }

        public RelayCommand<object> AddSpecifications { get; internal set; }
        public RelayCommand<object> RemoveSpecifications { get; internal set; }
        public RelayCommand<object> MoveUpCommand { get; private set; }
        public RelayCommand<object> MoveDownCommand { get; private set; }
        public RelayCommand<object> MoveTopCommand { get; private set; }
        public RelayCommand<object> MoveBottomCommand { get; private set; }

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

        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// A new single-entry list is built on every read.
        /// </summary>
        public IList<string> PropertiesToSearch
        {
            get
            {
                return new List<string>() { "AttributeName" };
            }
        }

        /// <summary>
        /// Each read asks the settings object for the list; whether the same instance comes back
        /// depends on ChooseVersionSettings.
        /// </summary>
        public BindingList<VersionInformation> GetItemSelectionList
        {
            get
            {
                return _chooseSett.GetItemSelectionList();
            }
        }

        public BindingList<VersionInformation> GetOutputSelectionList
        {
            get
            {
                return _chooseSett.GetOutputSelectionList();
            }
        }

        public VersionInformation SelectedOPChooseInfo
        {
            get
            {
                return _chooseSett.SelectedOPChooseInfo;
            }
            set
            {
                _chooseSett.SelectedOPChooseInfo = value;
                OnPropertyChanged("SelectedOPChooseInfo");
            }
        }

        public VersionInformation SelectedChooseInfo
        {
            get
            {
                return _selectedChooseInfo;
            }
            set
            {
                _selectedChooseInfo = value;
                OnPropertyChanged("SelectedChooseInfo");
            }
        }

        /// <summary>
        /// The parameter is cast directly, so anything other than a VersionInformation or null
        /// throws. Null gives index -1 and disables the command. With three output items, index 2
        /// yields 2 &lt; 2, which is false, so the last item cannot move down.
        /// </summary>
        protected virtual bool CanMoveDataDown(object parameter)
        {
            VersionInformation selected = (VersionInformation)parameter;
            int i = GetOutputSelectionList.IndexOf(selected);
            return (i < GetOutputSelectionList.Count() - 1) && (i != -1);
        }

        /// <summary>
        /// Index 0 and a missing item (-1) both fail i &gt; 0, so only items below the first can
        /// move up.
        /// </summary>
        protected virtual bool CanMoveDataUp(object parameter)
        {
            VersionInformation selected = (VersionInformation)parameter;
            int i = GetOutputSelectionList.IndexOf(selected);
            return i > 0;
        }

        /// <summary>
        /// Requires an enumerable of reference objects with at least one element. Count() walks the
        /// whole sequence when no cheaper count is available.
        /// </summary>
        protected virtual bool CanAddSelections(object parameter)
        {
            return parameter is IEnumerable<object> && ((IEnumerable<object>)parameter).Count() > 0;
        }

        /// <summary>
        /// Entries that are not VersionInformation are dropped. New items go just after the
        /// selected output item: if it sits at index 2, the insert index is 3. With no output
        /// selection, -1 is passed and placement is left to the settings object. The selection
        /// notification afterwards lets bindings refresh.
        /// </summary>
        private void AddSpecificationsData(object state)
        {
            var selectedItem = state as IEnumerable<object>;
            if (selectedItem != null)
            {
                List<VersionInformation> tem = selectedItem.Where(c => (c is VersionInformation)).Select(c => ((VersionInformation)c)).ToList();
                var selecteIndex = -1;

                if (SelectedOPChooseInfo != null)
                {
                    selecteIndex = GetOutputSelectionList.IndexOf(SelectedOPChooseInfo) + 1;
                }

                _chooseSett.AddSpecificationsDataToOutput(tem, selecteIndex);
                OnPropertyChanged("SelectedOPChooseInfo");
            }
        }

        /// <summary>
        /// The moved item is reassigned as the output selection, which also raises its change
        /// notification so the view keeps it selected. The three other move handlers follow the
        /// same pattern.
        /// </summary>
        private void MoveUpCommandData(object state)
        {
            VersionInformation item = state as VersionInformation;
            _chooseSett.MoveUpCommandData(item);
            SelectedOPChooseInfo = item;
        }

        private void MoveDownCommandData(object state)
        {
            VersionInformation item = state as VersionInformation;
            _chooseSett.MoveDownCommandData(item);
            SelectedOPChooseInfo = item;
        }

        private void MoveTopCommandData(object state)
        {
            VersionInformation item = state as VersionInformation;
            _chooseSett.MoveTopCommandData(item);
            SelectedOPChooseInfo = item;
        }

        private void MoveBottomCommandData(object state)
        {
            VersionInformation item = state as VersionInformation;
            _chooseSett.MoveBottomCommandData(item);
            SelectedOPChooseInfo = item;
        }

        protected virtual bool CanRemoveSelections(object parameter)
        {
            return parameter is IEnumerable<object> && ((IEnumerable<object>)parameter).Count() > 0;
        }

        /// <summary>
        /// Items whose SchemaId equals 101 are filtered out before the call, so they stay in the
        /// output even when selected. Entries that are not VersionInformation are dropped too.
        /// </summary>
        private void RemoveSpecificationsData(object state)
        {
            var selectedItem = state as IEnumerable<object>;
            if (selectedItem != null)
            {
                List<VersionInformation> tem = selectedItem.Where(c => (c is VersionInformation && !(((VersionInformation)c).SchemaId == 101))).Select(c => ((VersionInformation)c)).ToList();
                _chooseSett.RemoveSpecificationsDataFromOutput(tem);
            }
        }

        /// <summary>
        /// Unlike the build page, this returns whatever the settings object reports from loading.
        /// </summary>
        public override bool Load()
        {
            return _chooseSett.LoadSettings();
        }

        public override bool Save()
        {
            return _chooseSett.SaveSettings();
        }
    }
}
