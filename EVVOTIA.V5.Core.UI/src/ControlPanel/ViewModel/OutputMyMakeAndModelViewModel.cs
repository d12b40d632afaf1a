/*
 * Presents the MyMakeModelData rows, the selected row, a filter and the ApplyMyMakeModel flag to a
 * view, reading and writing each straight through an IMyMakeModel with nothing held locally.
 * Changing SelectedFilter or SelectFilterDesc stores the value, then raises a change for
 * MyMakeModelDataList so bindings re-read the rows. ClearMMMDataRow zeroes the selected row's
 * IColour and IStyle, and OK runs the base handling before SaveMMMData.
 */
using System.Collections.Generic;
using System.ComponentModel;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.V5Monitor.Shared;

namespace EVVOTIA.V5.Core.UI.ControlPanel.ViewModel
{
    class OutputMyMakeAndModelViewModel : ViewBaseModel<OutputMyMakeAndModelViewModel>
    {
        #region Private data.
        private IMyMakeModel mmModel;
        #endregion

        #region Constructors

        public OutputMyMakeAndModelViewModel()
        {

        }

        public OutputMyMakeAndModelViewModel(IMyMakeModel mmmodel)
        {
            mmModel = mmmodel;
            // The clear command is enabled only while the model has a selected row.
            this.ClearMMMDataRow = new RelayCommand<object>(x => this.ExecuteClearCommand(x), x => CanExecuteClearCommand(x));
        }
        #endregion

        #region Commands
        public RelayCommand<object> ClearMMMDataRow { get; set; }
        #endregion

        #region Properties
        public BindingList<MyMakeModelData> MyMakeModelDataList
        {
            get { return mmModel.MyMakeModelDataList; }
        }

        public MyMakeModelData SelectedMyMakeModelData
        {
            get { return mmModel.SelectedMyMakeModelData; }
            set
            {
                mmModel.SelectedMyMakeModelData = value;
            }
        }

        public BorderStyle[] BorderStyleList
        {
            get { return mmModel.BorderStyleList; }
        }

        public List<string> FilterList
        {
            get { return mmModel.FilterList; }
        }

        public FilterData SelectedFilter
        {
            get { return mmModel.SelectedFilter; }
            set
            {
                // The filter is stored before MyMakeModelDataList is raised, so bindings re-read
                // the rows from the model after the filter has changed.
                mmModel.SelectedFilter = value;
                NotifyPropertyChanged("selectedFilter");
                NotifyPropertyChanged("MyMakeModelDataList");
            }
        }

        public string SelectFilterDesc
        {
            get { return mmModel.SelectFilterDesc; }
            set
            {
                mmModel.SelectFilterDesc = value;
                NotifyPropertyChanged("SelectFilterDesc");
                NotifyPropertyChanged("MyMakeModelDataList");
            }
        }

        public bool ApplyMyMakeModel
        {
            get { return mmModel.ApplyMyMakeModel; }
            set
            {
                mmModel.ApplyMyMakeModel = value;
                NotifyPropertyChanged("ApplyMyMakeModel");
            }
        }

        public bool HideModelCol
        {
            get { return mmModel.HideModelCol; }
        }
        #endregion

        #region Commands method
        public override bool CanExecuteOkCommand(object parameter)
        {
            return true;
        }

        public override void ExecuteOKCommand(object parameter)
        {
            // Base OK handling runs first and SaveMMMData afterwards, the reverse of the report
            // tab colour view model.
            base.ExecuteOKCommand(parameter);
            mmModel.SaveMMMData();
        }

        public bool CanExecuteClearCommand(object parameter)
        {
            return (mmModel.SelectedMyMakeModelData != null);
        }

        public void ExecuteClearCommand(object parameter)
        {
            // Resets the selected row's IColour and IStyle to 0 in place, and the row stays in the
            // list. The null check repeats CanExecuteClearCommand's test, so a direct call with no
            // selection does nothing.
            if (SelectedMyMakeModelData != null)
            {
                SelectedMyMakeModelData.IColour = 0;
                SelectedMyMakeModelData.IStyle = 0;
            }
        }
        #endregion
    }
}
