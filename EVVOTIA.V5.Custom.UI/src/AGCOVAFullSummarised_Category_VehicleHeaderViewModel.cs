using System.Collections.Generic;
using System.Collections.ObjectModel;
using EVVOTIA.V5.Shared.UI.BaseVM;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// WELVEDEXValueAnalysisFullSummarised Vehicle Header VM
    /// </summary>
    public class AGCOVAFullSummarised_Category_VehicleHeaderViewModel : AGCOVAFullSummarised_Category_PageHeaderViewModel
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="keyHeader">Headerkey</param>
        /// <param name="queryList">Query List</param>
        /// <param name="settings">Report Settings</param>
        public AGCOVAFullSummarised_Category_VehicleHeaderViewModel(string keyHeader, ObservableCollection<WELVEDEXValueAnalysisFullSummarisedQuery> queryList, WELVEDEXValueAnalysisFullSummarisedSettings settings, WELVEDEXValueAnalysisFullSummarisedHeader header)
            : base(keyHeader, queryList, settings, header)
        {
        }
        #endregion
    }
}
