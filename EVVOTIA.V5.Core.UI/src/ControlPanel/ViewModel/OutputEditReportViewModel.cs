/*
 * Exposes the report tab colour rows and the selected row to the view by passing straight through
 * to an IReportTabColour, so nothing is cached here and the properties raise no change notices of
 * their own. On OK, the settings are saved before the base OK handling runs.
 */
using System.ComponentModel;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;


namespace EVVOTIA.V5.Core.UI.ControlPanel.ViewModel
{
    class OutputEditReportViewModel : ViewBaseModel<OutputEditReportViewModel>
    {
        #region Private data.
        private IReportTabColour rtcProcs;
        #endregion

        #region Constructors

        public OutputEditReportViewModel()
        {

        }

        public OutputEditReportViewModel(IReportTabColour reportTabcProcs)
        {
            rtcProcs = reportTabcProcs;
        }

        #endregion

        #region Properties
        public BindingList<ReportTabColourData> ReportTabColourDataList
        {
            get { return rtcProcs.ReportTabColourDataList; } 
        }

        public ReportTabColourData SelectedReportTabColourData
        {
            
            get { return rtcProcs.SelectedReportTabColourData; }
            set
            {
                rtcProcs.SelectedReportTabColourData = value;
            }
        }

        #endregion

        public override bool CanExecuteOkCommand(object parameter)
        {
            return true;
        }

        /// <summary>
        /// SaveSettings runs before the base handler, so if it throws, the base OK handling is
        /// never reached.
        /// </summary>
        public override void ExecuteOKCommand(object parameter)
        {
            rtcProcs.SaveSettings();
            base.ExecuteOKCommand(parameter);
        }
    }
}
