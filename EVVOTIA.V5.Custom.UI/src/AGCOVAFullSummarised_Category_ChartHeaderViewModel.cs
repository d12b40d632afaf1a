using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.Languages;
using System.Collections.ObjectModel;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// WELVEDEXValueAnalysisFullSummarised Chart Header VM
    /// </summary>
    public class AGCOVAFullSummarised_Category_ChartHeaderViewModel : AGCOVAFullSummarised_Category_PageHeaderViewModel
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="keyHeader">Headerkey</param>
        public AGCOVAFullSummarised_Category_ChartHeaderViewModel(string keyHeader, ObservableCollection<WELVEDEXValueAnalysisFullSummarisedQuery> queryList, WELVEDEXValueAnalysisFullSummarisedSettings settings, WELVEDEXValueAnalysisFullSummarisedHeader header)
            : base(keyHeader, queryList, settings, header)
        {
        }
        #endregion
    }
}
