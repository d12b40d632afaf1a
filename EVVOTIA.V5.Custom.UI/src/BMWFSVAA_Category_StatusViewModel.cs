/*
 * Gives a tab page the category and status choices for a list of queries, and fills in each
 * query's display text from those choices. The constructor builds both choice lists and stores
 * them in static properties that every instance shares. It then matches each query's SCategory and
 * SStatus against entry names and copies the matching DisplayName. IsValid always returns true, so
 * this page never blocks validation.
 */
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System.Collections.ObjectModel;
using EVVOTIA.V5.Shared.UI.Styles.Controls;
using EVVOTIA.V5.Shared.UI.BaseVM;
using EVVOTIA.V5.Shared.Settings;
using System.ComponentModel;
using System.Collections;
using System.Windows;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.Configuration;




namespace EVVOTIA.V5.Custom.UI
{
    #region Enums

    #endregion

    #region ViewModel

    /// <summary>
    /// provide the data context for the category and status view
    /// </summary>
    public class BMWFSVAA_Category_StatusViewModel : VATabPageViewModel
    {
        #region private properties
        /// <summary>
        /// Static, so constructing another instance replaces the list that every instance sees.
        /// </summary>
        private static ObservableCollection<ComboBoxItems> categoryList;
        private static ObservableCollection<ComboBoxItems> statusList;
        #endregion

        #region ctor
        public BMWFSVAA_Category_StatusViewModel(string keyHeader, ObservableCollection<BMWFSVAAQuery> queryList)
        {
            StatusList = new StatusListRepository();
            CategoryList = new CategoryListRepository();
            QueryList = queryList;
            _header = keyHeader;

            // Lookups use exact, case-sensitive string equality and take the first matching entry.
            foreach (var v in QueryList)
            {
                v.SCategoryDisplay = CategoryList.Where(i => i.Name == v.SCategory).FirstOrDefault().DisplayName;
                v.SStatusDisplay = StatusList.Where(i => i.Name == v.SStatus).FirstOrDefault().DisplayName;
                // Cleared after the display fields are written, so every query enters the page
                // with bUpdated false.
                v.bUpdated = false;
            }
        }

        #endregion

        #region override methods

        public override bool IsValid()
        {
            return true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Builds a new one-element list on each read, naming SSchemaName as the only searchable
        /// property.
        /// </summary>
        public IList<string> PropertiesToSearch
        {
            get
            {
                return new List<string> { "SSchemaName" };
            }
        }

        /// <summary>
        /// Representing the list of query
        /// </summary>
        public ObservableCollection<BMWFSVAAQuery> QueryList { get; set; }


        public static ObservableCollection<ComboBoxItems> CategoryList
        {
            get { return BMWFSVAA_Category_StatusViewModel.categoryList; }
            set { BMWFSVAA_Category_StatusViewModel.categoryList = value; }
        }

        public static ObservableCollection<ComboBoxItems> StatusList
        {
            get { return BMWFSVAA_Category_StatusViewModel.statusList; }
            set { BMWFSVAA_Category_StatusViewModel.statusList = value; }
        }
        #endregion
        /// <summary>
        /// Holds four entries in a fixed order. The first three get their text from LanguageManager
        /// when the list is built, and the fourth, "Missing", gets an empty string.
        /// </summary>
        class CategoryListRepository : ObservableCollection<ComboBoxItems>
        {
            public CategoryListRepository()
            {
                Add(new ComboBoxItems("Header", LanguageManager.GetLanguageString("KeyHeader")));
                Add(new ComboBoxItems("Specification", LanguageManager.GetLanguageString("KeySpecification")));
                Add(new ComboBoxItems("Engine", LanguageManager.GetLanguageString("KeyEngine")));
                Add(new ComboBoxItems("Missing", ""));
            }
        }
        /// <summary>
        /// Same shape as the category list: Always, Different and Never with localized text, then
        /// "Missing" with an empty string.
        /// </summary>
        class StatusListRepository : ObservableCollection<ComboBoxItems>
        {
            public StatusListRepository()
            {
                Add(new ComboBoxItems("Always", LanguageManager.GetLanguageString("KeyAlwaysShow")));
                Add(new ComboBoxItems("Different", LanguageManager.GetLanguageString("KeyShowIfDifferent")));
                Add(new ComboBoxItems("Never", LanguageManager.GetLanguageString("KeyNeverShow")));
                Add(new ComboBoxItems("Missing", ""));
            }
        }

    }
    #endregion
}
