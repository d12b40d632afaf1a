/*
 * Prepares the status and category grid for the Value Analysis query items. The two nested
 * repositories pair each allowed internal name with a localized display text for the combo boxes.
 * The constructor stores both lists in static properties, then fills each query item's display
 * fields from its internal category and status. Because the lists are static, every instance
 * shares the pair built by the most recent construction.
 */
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System.Xml.Serialization;
using System.Collections;
using System.Windows.Threading;
using log4net;
using System.Data;
using System.Windows.Forms;
using EVVOTIA.V5.Shared.UI.Languages;
namespace EVVOTIA.V5.Custom.UI
{
	public class TalvedexVA_Category_StatusViewModel : VATabPageViewModel
    {
		private class StatusListRepository : ObservableCollection<ComboBoxItems>
		{
			public StatusListRepository()
			{
				this.Add(new ComboBoxItems("Always", LanguageManager.GetLanguageString("KeyAlwaysShow")));
				this.Add(new ComboBoxItems("Different", LanguageManager.GetLanguageString("KeyShowIfDifferent")));
				this.Add(new ComboBoxItems("Never", LanguageManager.GetLanguageString("KeyNeverShow")));
				// Missing has an empty display text, so an item in that state shows a blank
				// status.
				this.Add(new ComboBoxItems("Missing", ""));
				
			}
		}

		private class CategoryListRepository : ObservableCollection<ComboBoxItems>
		{
			public CategoryListRepository()
			{
				this.Add(new ComboBoxItems("Header", LanguageManager.GetLanguageString("KeyHeader")));
				this.Add(new ComboBoxItems("Specification", LanguageManager.GetLanguageString("KeySpecification")));
				this.Add(new ComboBoxItems("Engine", LanguageManager.GetLanguageString("KeyEngine")));
				// As in the status list, Missing maps to a blank display.
				this.Add(new ComboBoxItems("Missing", ""));
			}
		}

		public TalvedexVA_Category_StatusViewModel(string keyHeader, ObservableCollection<TalvedexValueAnalysisQuery> queryList) : base()
		{
			StatusList = new StatusListRepository();
			CategoryList = new CategoryListRepository();

			QueryList = queryList;

			this._header = keyHeader;

			// Each SCategory and SStatus must equal one of the repository names so that a first
			// match exists to copy the display text from; bUpdated is reset for every item after
			// its display fields are written.
			foreach (TalvedexValueAnalysisQuery oQueryItem in QueryList)
			{
				oQueryItem.SCategoryDisplay = CategoryList.Where(i => i.Name == oQueryItem.SCategory).FirstOrDefault().DisplayName;
				oQueryItem.SStatusDisplay = StatusList.Where(i => i.Name == oQueryItem.SStatus).FirstOrDefault().DisplayName;
				oQueryItem.bUpdated = false;
			}			
		}

		/// <summary>
		/// Should return true when all properties are valid.
		/// </summary>
		/// <returns>bool</returns>
		public override bool IsValid()
		{
			return true;
		}

		#region Properties of the View from this class
		/// <summary>
		/// Properties to search the datagrid
		/// </summary>
		public IList<string> PropertiesToSearch
		{
			get
			{
				// Returns a new list on each call; only the schema name column takes part in the
				// grid search.
				return new List<string>()
					{
						"SSchemaName"
					};
			}
		}

		public static ObservableCollection<ComboBoxItems> CategoryList
		{
			get { return TalvedexVA_Category_StatusViewModel.categoryList; }
			set { TalvedexVA_Category_StatusViewModel.categoryList = value; }
		}
		/// <summary>
		/// Static backing field, so each new view model replaces the category list seen by all
		/// instances, and the status list below behaves the same way.
		/// </summary>
		private static ObservableCollection<ComboBoxItems> categoryList;

		public static ObservableCollection<ComboBoxItems> StatusList
		{
			get { return TalvedexVA_Category_StatusViewModel.statusList; }
			set { TalvedexVA_Category_StatusViewModel.statusList = value; }
		}
		private static ObservableCollection<ComboBoxItems> statusList;

		#endregion Properties of the View from this class

		public ObservableCollection<TalvedexValueAnalysisQuery> QueryList { get; set; }
	}
}
