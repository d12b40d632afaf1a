/*
 * Backs a dialog that shows incentives as a checkable tree and, when OK runs, writes the user's
 * choices back onto the incentive records. The constructor copies the display list, wraps the full
 * list and calls GetList. GetList turns the flat full list into one root node with first-level and
 * second-level children. It marks a node as found when the display list holds a record with the
 * same schema id and allowed value. Building depends on list order, because each non-first-level
 * record attaches to the latest first-level node, which is held in the FirstNode field. On OK,
 * SearchIncentiveCheckedUpdate walks the tree and copies each node's IsChecked into BOutput on the
 * matching records, and then OKAction runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Class for SelrozoNAValueAnalysisIncentivesViewModel
    /// </summary>
    public class SelrozoNAValueAnalysisIncentivesViewModel : ViewBaseModel<SelrozoNAValueAnalysisIncentivesViewModel>
    {
        /// <summary>
        /// Current first-level incentive node
        /// </summary>
        SelrozoNATreeNodeIncentive FirstNode;


        /// <summary>
        /// Records shown by default. The list is a copy of the constructor's list but holds the
        /// same record objects, so BOutput changes made here reach the caller.
        /// </summary>
        BindingList<IncentivesList> _IncentivesList;

        /// <summary>
        /// Every record, including those not shown by default; the OK write-back always updates
        /// this list first.
        /// </summary>
        BindingList<IncentivesList> _IncentivesFullList;
        /// <summary>
        /// Holds the single root node built by GetList, and stays empty if building throws.
        /// </summary>
        BindingList<SelrozoNATreeNodeIncentive> _TreeNodeIncentivesFullList;

        public SelrozoNAValueAnalysisIncentivesViewModel(BindingList<IncentivesList> incentivesList, BindingList<IncentivesList> incentivesFullList, SelrozoNAValueAnalysisIncentivesSettings incentivesSettings)
        {
            // _IncentivesList are what display default.
            IncentivesList = new BindingList<IncentivesList>(incentivesList.ToList());
            // A BindingList built over an IList wraps it rather than copying it, so this list
            // shares storage with the caller's incentivesFullList.
            IncentivesFullList = new BindingList<IncentivesList>(incentivesFullList);
            TreeNodeIncentivesFullList = new BindingList<SelrozoNATreeNodeIncentive>();
            // A null settings object is replaced by defaults, so later reads of Settings need no
            // null checks.
            Settings = incentivesSettings ?? new SelrozoNAValueAnalysisIncentivesSettings();
            // Stored as the text Visible or Collapsed, so a view can bind it directly to an
            // element's visibility.
            TakeRateAdjustedEnabled = Settings.bTakeRateAdjustedEnabled ? "Visible" : "Collapsed";
            // Executing the command runs the tree write-back before OKAction, as ExecuteOKCommand
            // shows.
            OKCommand = new RelayCommand<object>(ExecuteOKCommand, CanExecuteOkCommand);
            try
            {
                // Tree building must come after the assignments above, because GetbFound reads
                // IncentivesList and the root's name comes from Settings; any exception that
                // escapes is discarded so construction still completes.
                GetList(incentivesFullList.ToList());
            }
            catch (Exception ex)
            {

            }
        }
        public SelrozoNAValueAnalysisIncentivesSettings Settings { get; set; }

        /// <summary>
        /// Incentive List
        /// </summary>
        public BindingList<IncentivesList> IncentivesList
        {
            get { return _IncentivesList; }
            set { _IncentivesList = value; NotifyPropertyChanged("IncentivesList"); }
        }

        /// <summary>
        /// Incentive Full List
        /// </summary>
        public BindingList<IncentivesList> IncentivesFullList
        {
            get { return _IncentivesFullList; }
            set { _IncentivesFullList = value; NotifyPropertyChanged("IncentivesFullList"); }
        }

        /// <summary>
        /// This is for TreeNodeIncentives Full List
        /// </summary>
        public BindingList<SelrozoNATreeNodeIncentive> TreeNodeIncentivesFullList
        {
            get { return _TreeNodeIncentivesFullList; }
            set { _TreeNodeIncentivesFullList = value; NotifyPropertyChanged("TreeNodeIncentivesFullList"); }
        }

        #region Commands

        /// <summary>
        /// Gets the OK command.
        /// </summary>
        /// <value>
        /// The ok command.
        /// </value>
        public RelayCommand<object> OKCommand { get; private set; }
        /// <summary>
        /// Builds a two-level tree from the flat list in one pass. For example, records A (BItem
        /// true), B, C (BItem false), D (BItem true) and E (BItem false) give root → A → {B, C} and
        /// root → D → {E}. A second-level record belongs to whichever first-level record came last
        /// before it.
        /// </summary>
        private void GetList(List<IncentivesList> list)
        {
            try
            {

                // The root has Id 0, which SearchIncentiveCheckedUpdate uses to skip it. The root
                // is therefore always shown checked and found, and its state is never written
                // back.
                SelrozoNATreeNodeIncentive Parent = new SelrozoNATreeNodeIncentive();
                Parent.Id = 0;
                Parent.Name = Settings.sIncentivesAllCategoriesTypes;
                Parent.IsbFound = true;
                Parent.IsChecked = true;
                Parent.parent = new BindingList<SelrozoNATreeNodeIncentive>();
                Parent.children = new BindingList<SelrozoNATreeNodeIncentive>();
                foreach (var item in list)
                {
                    if (item != null)
                    {
                        // Records with this schema id get no node, so OK never changes their
                        // BOutput.
                        if (item.LSchemaID != 51210)
                        {
                            if (item.BItem == true)
                            {
                                // Replaces the shared FirstNode field, so the non-BItem records
                                // that follow attach to this node.
                                FirstNode = new SelrozoNATreeNodeIncentive();
                                FirstNode.parent = new BindingList<SelrozoNATreeNodeIncentive>();
                                FirstNode.children = new BindingList<SelrozoNATreeNodeIncentive>();
                                FirstNode.Id = item.LSchemaID;
                                FirstNode.Name = item.STranslation;
                                FirstNode.IsChecked = item.BOutput;
                                FirstNode.IsbFound = GetbFound(item.LSchemaID, item.SAllowedValue);
                                FirstNode.parent.Add(Parent);
                                Parent.children.Add(FirstNode);
                            }
                            else
                            {
                                // Needs a BItem record earlier in the list. If none has been seen,
                                // FirstNode is null and the resulting exception ends building
                                // before the root is added.
                                GetChildSecondLevel(FirstNode, item);
                            }

                        }
                    }
                }

                // The root is added only after the loop, so the tree appears whole or, if anything
                // throws, not at all.
                TreeNodeIncentivesFullList.Add(Parent);

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Returns true only when the allowed value is non-null and the default display list holds
        /// a record with both the same schema id and the same allowed value. For example, id 12
        /// with value X is found only if IncentivesList has a record with id 12 and value X; the
        /// full list is not consulted.
        /// </summary>
        private bool GetbFound(int SchemaID, string sAllowedValue)
        {
            if (sAllowedValue != null)
            {
                foreach (var item in IncentivesList)
                {
                    if (item.SAllowedValue != null &&
                        item.LSchemaID == SchemaID &&
                        item.SAllowedValue == sAllowedValue)
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Creates a leaf under the given first-level node, using the same id, name, checked and
        /// found rules as a first-level node; a null record adds nothing.
        /// </summary>
        private void GetChildSecondLevel(SelrozoNATreeNodeIncentive FirstNode, IncentivesList data)
        {
            if (data != null)
            {
                SelrozoNATreeNodeIncentive Child = new SelrozoNATreeNodeIncentive();
                Child.parent = new BindingList<SelrozoNATreeNodeIncentive>();
                Child.children = new BindingList<SelrozoNATreeNodeIncentive>();
                Child.Id = data.LSchemaID;
                Child.Name = data.STranslation;
                Child.IsChecked = data.BOutput;
                Child.IsbFound = GetbFound(data.LSchemaID, data.SAllowedValue);
                Child.parent.Add(FirstNode);
                FirstNode.children.Add(Child);
            }
        }
        private void GetChild(SelrozoNATreeNodeIncentive FirstNode, List<IncentivesList> list)
        {
            FirstNode.parent = new BindingList<SelrozoNATreeNodeIncentive>();
            FirstNode.children = new BindingList<SelrozoNATreeNodeIncentive>();
            try
            {
                if (list != null)
                {
                    SelrozoNATreeNodeIncentive Child;
                    foreach (var item in list)
                    {
                        if (item != null)
                        {
                            Child = new SelrozoNATreeNodeIncentive();
                            Child.parent = new BindingList<SelrozoNATreeNodeIncentive>();
                            Child.children = new BindingList<SelrozoNATreeNodeIncentive>();
                            Child.Id = item.LSchemaID;
                            Child.Name = item.STranslation;
                            Child.parent.Add(FirstNode);
                            FirstNode.children.Add(Child);

                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Visibility text set from Settings.bTakeRateAdjustedEnabled in the constructor; the
        /// setter raises change notification so bindings refresh.
        /// </summary>
        private string _TakeRateAdjustedEnabled;
        public string TakeRateAdjustedEnabled
        {
            get
            {
                return _TakeRateAdjustedEnabled;
            }
            set
            {
                _TakeRateAdjustedEnabled = value;
                this.NotifyPropertyChanged("TakeRateAdjustedEnabled");
            }

        }
        public override void ExecuteOKCommand(object parameter)
        {
            // The write-back runs first, so whatever OKAction does sees the updated BOutput
            // values.
            IncentiveCheckedUpdate();
            if (OKAction != null)
                OKAction();
        }
        private void IncentiveCheckedUpdate()
        {
            SearchIncentiveCheckedUpdate(TreeNodeIncentivesFullList);
        }
        /// <summary>
        /// Walks the tree depth first. For each node except the root, it sets BOutput to the node's
        /// IsChecked on the first IncentivesFullList record with the same schema id and
        /// translation, and also on the first such IncentivesList record if one exists. For
        /// example, an unchecked child with id 11 sets BOutput false on its full-list record, and
        /// on its display-list record when the display list holds it.
        /// </summary>
        private void SearchIncentiveCheckedUpdate(BindingList<SelrozoNATreeNodeIncentive> nodelist)
        {
            foreach (SelrozoNATreeNodeIncentive nodeMain in nodelist)
            {
                // Id 0 marks the root built in GetList, which has no matching record.
                if (nodeMain.Id != 0)
                {
                    if (nodeMain.IsChecked == false)
                    {
                        // Only the first record that matches both id and translation is updated;
                        // other records sharing that pair keep their BOutput.
                        IncentivesFullList.Where(x => x.LSchemaID == nodeMain.Id && x.STranslation == nodeMain.Name).FirstOrDefault().BOutput = false;
                        // The display list holds only some of the records, so it is checked for a
                        // match before writing.
                        if (this.IncentivesList.Where(x => x.LSchemaID == nodeMain.Id && x.STranslation == nodeMain.Name).Count() > 0)
                        {
                            this.IncentivesList.Where(x => x.LSchemaID == nodeMain.Id && x.STranslation == nodeMain.Name).FirstOrDefault().BOutput = false;
                        }
                    }

                    else
                    {
                        IncentivesFullList.Where(x => x.LSchemaID == nodeMain.Id && x.STranslation == nodeMain.Name).FirstOrDefault().BOutput = true;
                        if (this.IncentivesList.Where(x => x.LSchemaID == nodeMain.Id && x.STranslation == nodeMain.Name).Count() > 0)
                        {
                            this.IncentivesList.Where(x => x.LSchemaID == nodeMain.Id && x.STranslation == nodeMain.Name).FirstOrDefault().BOutput = true;
                        }
                    }
                }
                // Recursion covers the second-level nodes; afterwards the node's own IsChecked is
                // written once more to its records in both lists.
                if (nodeMain.children != null)
                {
                    SearchIncentiveCheckedUpdate(nodeMain.children);
                    if (nodeMain.Id != 0)
                    {
                        if (nodeMain.IsChecked == false)
                        {
                            IncentivesFullList.Where(x => x.LSchemaID == nodeMain.Id && x.STranslation == nodeMain.Name).FirstOrDefault().BOutput = false;
                            if (this.IncentivesList.Where(x => x.LSchemaID == nodeMain.Id && x.STranslation == nodeMain.Name).Count() > 0)
                            {
                                this.IncentivesList.Where(x => x.LSchemaID == nodeMain.Id && x.STranslation == nodeMain.Name).FirstOrDefault().BOutput = false;
                            }

                        }

                        else
                        {
                            IncentivesFullList.Where(x => x.LSchemaID == nodeMain.Id && x.STranslation == nodeMain.Name).FirstOrDefault().BOutput = true;
                            if (this.IncentivesList.Where(x => x.LSchemaID == nodeMain.Id && x.STranslation == nodeMain.Name).Count() > 0)
                            {
                                this.IncentivesList.Where(x => x.LSchemaID == nodeMain.Id && x.STranslation == nodeMain.Name).FirstOrDefault().BOutput = true;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
