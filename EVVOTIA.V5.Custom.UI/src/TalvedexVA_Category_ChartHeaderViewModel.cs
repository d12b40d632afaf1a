using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using System.Collections.ObjectModel;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
namespace EVVOTIA.V5.Custom.UI
{
	/// <summary>
	/// Chart header editor. It reuses all of the page header's token editing and preview behaviour
	/// unchanged and only supplies a distinct type for its own tab.
	/// </summary>
	public class TalvedexVA_Category_ChartHeaderViewModel : TalvedexVA_Category_PageHeaderViewModel
    {

		#region Constructors
		/// <summary>
		/// Constructor for the header view of the Value Analysis schema editor
		/// </summary>
		/// <param name="keyHeader">Header of the page</param>
		/// <param name="queryList">Query items of the schema</param>
		/// <param name="settings">Settings of the Value Analysis</param>
		/// <param name="header">Header template being edited</param>
		public TalvedexVA_Category_ChartHeaderViewModel(string keyHeader, ObservableCollection<TalvedexValueAnalysisQuery> queryList, TalvedexValueAnalysisSettings settings, TalvedexValueAnalysisHeader header)
			: base(keyHeader, queryList, settings, header)
		{

		}

		#endregion Constructors


    }
}
