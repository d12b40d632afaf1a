/*
 * Builds the category and status choice lists for this page and fills each query row's display
 * texts from them. Both lists are static, so each construction replaces the lists that every
 * instance sees. Each entry pairs a stored code with a localized label, and the Missing entries
 * have an empty label. The constructor then maps every query's SCategory and SStatus code to its
 * label and clears bUpdated.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.Languages;
using System.Linq;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// WELVEDEXValueAnalysisFullSummarised Status VM
    /// </summary>
    public class AGCOVAFullSummarised_Category_StatusViewModel : VATabPageViewModel
    {
        #region Properties

        /// <summary>
        /// Property to search
        /// </summary>
        public IList<string> PropertiesToSearch
        {
            get
            {
                // Returns a new list on every read, naming the query property to search on.
                return new List<string> { "SSchemaName" };
            }
        }

        /// <summary>
        /// Query List
        /// </summary>
        public ObservableCollection<WELVEDEXValueAnalysisFullSummarisedQuery> QueryList { get; set; }

        /// <summary>
        /// Category List
        /// </summary>
        private static ObservableCollection<ComboBoxItems> categoryList;
        /// <summary>
        /// The list is static, so reads through any instance return the one list set by the most
        /// recent constructor.
        /// </summary>
        public static ObservableCollection<ComboBoxItems> CategoryList
        {
            get { return categoryList; }
            set { categoryList = value; }
        }

        /// <summary>
        /// Status List
        /// </summary>
        private static ObservableCollection<ComboBoxItems> statusList;
        public static ObservableCollection<ComboBoxItems> StatusList
        {
            get { return statusList; }
            set { statusList = value; }
        }

        /// <summary>
        /// CategoryListRepository 
        /// </summary>
        private class CategoryListRepository : ObservableCollection<ComboBoxItems>
        {
            /// <summary>
            /// Constructor
            /// </summary>
            public CategoryListRepository()
            {
                // The first argument is the code stored in SCategory and the second is the label
                // shown, and the constructor's lookup needs the codes to match exactly.
                this.Add(new ComboBoxItems("Header", LanguageManager.GetLanguageString("KeyHeader")));
                this.Add(new ComboBoxItems("Specification", LanguageManager.GetLanguageString("KeySpecification")));
                this.Add(new ComboBoxItems("Engine", LanguageManager.GetLanguageString("KeyEngine")));
                // Missing maps to an empty label, so rows with that code show a blank category.
                this.Add(new ComboBoxItems("Missing", ""));
            }
        }

        /// <summary>
        /// StatusListRepository
        /// </summary>
        private class StatusListRepository : ObservableCollection<ComboBoxItems>
        {
            /// <summary>
            /// Constructor
            /// </summary>
            public StatusListRepository()
            {
                // These codes are matched against SStatus in the same way as the category codes.
                this.Add(new ComboBoxItems("Always", LanguageManager.GetLanguageString("KeyAlwaysShow")));
                this.Add(new ComboBoxItems("Different", LanguageManager.GetLanguageString("KeyShowIfDifferent")));
                this.Add(new ComboBoxItems("Never", LanguageManager.GetLanguageString("KeyNeverShow")));
                this.Add(new ComboBoxItems("Missing", ""));
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="keyHeader">Headerkey</param>
        /// <param name="queryList">Selected Schema list</param>
        public AGCOVAFullSummarised_Category_StatusViewModel(string keyHeader, ObservableCollection<WELVEDEXValueAnalysisFullSummarisedQuery> queryList)
        {
            // Create Status List
            StatusList = new StatusListRepository();

            // Create category list
            CategoryList = new CategoryListRepository();

            // Save schemaList
            QueryList = queryList; 
            // Stores the header key in the field that the base class holds for the page header.
            _header = keyHeader;

            // For each schema set Display properties
            foreach (WELVEDEXValueAnalysisFullSummarisedQuery query in QueryList)
            {
                // Each query's code must be one of the listed names, because otherwise
                // FirstOrDefault returns null and reading DisplayName throws.
                query.SCategoryDisplay = CategoryList.Where(i => i.Name == query.SCategory).FirstOrDefault().DisplayName;
                query.SStatusDisplay = StatusList.Where(i => i.Name == query.SStatus).FirstOrDefault().DisplayName;
                // Every row ends with bUpdated false once its display texts are set.
                query.bUpdated = false;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// IsValid
        /// </summary>
        /// <returns></returns>
        public override bool IsValid()
        {
            // This page applies no checks and always reports valid.
            return true;
        }
        #endregion
    }
}
