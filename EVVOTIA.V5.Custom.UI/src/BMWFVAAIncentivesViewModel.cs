/*
 * Builds a check tree of incentive categories from a flat incentive list for a dialog, and on OK
 * writes each node's checked state back to the matching incentive entries. The constructor copies
 * the incoming lists and fills Settings. GetList then walks the full list in order: rows with
 * BItem set become first-level nodes under one root, and other rows attach to the most recent such
 * node through the FirstNode field. GetbFound marks a node when the short IncentivesList holds the
 * same schema ID and allowed value. ExecuteOKCommand walks TreeNodeIncentivesFullList recursively
 * and sets BOutput on entries of both lists, whose item objects are the caller's own.
 */
namespace EVVOTIA.V5.Custom.UI
{
    using System.ComponentModel;
    using EVVOTIA.V5.Shared.UI.BaseVM.Command;
    using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
    using System.Collections.Generic;
    using System.Linq;
    using System;

    public class BMWFVAAIncentivesViewModel : ViewBaseModel<BMWFVAAIncentivesViewModel>
    {
        /// <summary>
        /// Most recently created first-level node. GetList keeps it between loop iterations so that
        /// every following non-item row is parented to it.
        /// </summary>
        BMWFVAATreeNodeIncentive FirstNode;
        private BindingList<IncentivesList> _IncentivesList;
        public BMWFVAAIncentivesSettings Settings { get; set; }
        /// <summary>
        /// The subset GetbFound searches; on OK its entries are updated only when they match a tree
        /// node.
        /// </summary>
        public BindingList<IncentivesList> IncentivesList
        {
            get
            {
                return _IncentivesList;
            }
            set
            {
                _IncentivesList = value;
                NotifyPropertyChanged("IncentivesList");
            }
        }

        private BindingList<IncentivesList> _IncentivesFullList;
        /// <summary>
        /// The complete list the tree is built from; on OK every non-root node's check state is
        /// written back here.
        /// </summary>
        public BindingList<IncentivesList> IncentivesFullList
        {
            get
            {
                return _IncentivesFullList;
            }
            set
            {
                _IncentivesFullList = value;
                NotifyPropertyChanged("IncentivesFullList");
            }
        }

        /// <summary>
        /// After construction this holds the single root node; the categories and their entries
        /// live in its children.
        /// </summary>
        private BindingList<BMWFVAATreeNodeIncentive> _TreeNodeIncentivesFullList;
        public BindingList<BMWFVAATreeNodeIncentive> TreeNodeIncentivesFullList
        {
            get
            {
                return _TreeNodeIncentivesFullList;
            }
            set
            {
                _TreeNodeIncentivesFullList = value;
                NotifyPropertyChanged("TreeNodeIncentivesFullList");
            }
        }

        public RelayCommand<object> OKCommand { get; private set; }
       
        public BMWFVAAIncentivesViewModel(BindingList<IncentivesList> incentivesList, BindingList<IncentivesList> incentivesFullList, BMWFVAAIncentivesSettings incentivesSettings)
        {
            // ToList copies the references into a new list, so adding or removing items here
            // leaves the caller's list unchanged, while BOutput changes on an item reach the
            // caller's object.
            IncentivesList = new BindingList<IncentivesList>(incentivesList.ToList());
            // The BindingList(IList) constructor wraps incentivesFullList itself rather than
            // copying it, so this property and the caller's list share one underlying collection.
            IncentivesFullList = new BindingList<IncentivesList>(incentivesFullList);
            TreeNodeIncentivesFullList = new BindingList<BMWFVAATreeNodeIncentive>();
            // A null settings argument is replaced by a default instance, so the reads below and
            // in GetList do not see null.
            Settings = incentivesSettings != null ? incentivesSettings : new BMWFVAAIncentivesSettings();
            // The strings match WPF Visibility value names, so a view element bound to this
            // property can be shown or hidden.
            TakeRateAdjustedEnabled = Settings.bTakeRateAdjustedEnabled ? "Visible" : "Collapsed";
            OKCommand = new RelayCommand<object>(ExecuteOKCommand, CanExecuteOkCommand);
            try 
            { 
            // The tree is built from a snapshot of the full list taken with ToList.
            GetList(incentivesFullList.ToList());
            }
            catch(Exception) { }
        }

        /// <summary>
        /// Builds the tree in one pass, so row order decides the nesting: for rows [A (BItem), a1,
        /// a2, B (BItem), b1], a1 and a2 go under A and b1 goes under B. The root gets Id 0, which
        /// SearchIncentiveCheckedUpdate uses to skip it, and takes its label from
        /// Settings.sIncentivesAllCategoriesTypes.
        /// </summary>
        private void GetList(List<IncentivesList> list)
        {
            try
            {
                BMWFVAATreeNodeIncentive RootNode = new BMWFVAATreeNodeIncentive();
                RootNode.Id = 0;
                RootNode.Name = Settings.sIncentivesAllCategoriesTypes;
                // The root starts checked and marked found, whatever the rows contain.
                RootNode.IsbFound = true;
                RootNode.IsChecked = true;
                RootNode.parent = new BindingList<BMWFVAATreeNodeIncentive>();
                RootNode.children = new BindingList<BMWFVAATreeNodeIncentive>();
                foreach (var data in list)
                {
                    // Null rows and rows with schema ID 51210 get no node, so the OK write-back
                    // does not change their BOutput.
                    if (data != null && data.LSchemaID != 51210)
                    {
                        if (data.BItem)
                        {
                            FirstNode = new BMWFVAATreeNodeIncentive();
                            FirstNode.parent = new BindingList<BMWFVAATreeNodeIncentive>();
                            FirstNode.children = new BindingList<BMWFVAATreeNodeIncentive>();
                            FirstNode.Id = data.LSchemaID;
                            FirstNode.Name = data.STranslation;
                            // A node starts checked when its row's BOutput is set, so the tree
                            // opens showing the current output state.
                            FirstNode.IsChecked = data.BOutput;
                            FirstNode.IsbFound = GetbFound(data.LSchemaID, data.SAllowedValue);
                            FirstNode.parent.Add(RootNode);
                            RootNode.children.Add(FirstNode);
                        }
                        else
                        {
                            // Non-item rows become children of the latest first-level node and
                            // never get children of their own here, so the tree stops two levels
                            // below the root.
                            GetChildSecondLevel(FirstNode, data);
                        }
                    }
                }

                // The root is added only after the loop, so the bound list receives the finished
                // tree as one added item.
                TreeNodeIncentivesFullList.Add(RootNode);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Returns true only when sAllowedValue is non-null and IncentivesList has an entry with
        /// the same schema ID and an equal, non-null allowed value. For example, (7, "A") checked
        /// against a list containing (7, "A") gives true, while (7, null) gives false even if the
        /// list holds (7, null).
        /// </summary>
        private bool GetbFound(Int32 SchemaID, string sAllowedValue)
        {
            if (sAllowedValue != null)
            {
                foreach (var item in IncentivesList)
                {
                    if (item.SAllowedValue != null)
                    {
                        if (item.LSchemaID == SchemaID && item.SAllowedValue == sAllowedValue)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds one second-level node from a row. The parameter shadows the FirstNode field, and
        /// a null row adds nothing.
        /// </summary>
        private void GetChildSecondLevel(BMWFVAATreeNodeIncentive FirstNode, IncentivesList data)
        {
            if (data !=null) 
            {
                BMWFVAATreeNodeIncentive SecoundNode = new BMWFVAATreeNodeIncentive();
                SecoundNode.parent = new BindingList<BMWFVAATreeNodeIncentive>();
                SecoundNode.children = new BindingList<BMWFVAATreeNodeIncentive>();
                SecoundNode.Id = data.LSchemaID;
                SecoundNode.Name = data.STranslation;
                SecoundNode.IsChecked = data.BOutput;
                SecoundNode.IsbFound = GetbFound(data.LSchemaID, data.SAllowedValue);
                SecoundNode.parent.Add(FirstNode);
                FirstNode.children.Add(SecoundNode);
            }
        }
        private void GetChild(BMWFVAATreeNodeIncentive FirstNode, List<IncentivesList> list)
        {
            FirstNode.parent = new BindingList<BMWFVAATreeNodeIncentive>();
            FirstNode.children = new BindingList<BMWFVAATreeNodeIncentive>();
            try
            {
            if (list != null)
            {
                foreach (var data in list)
                {
                    if (data != null)
                    {
                        BMWFVAATreeNodeIncentive SecoundNode = new BMWFVAATreeNodeIncentive();
                        SecoundNode.parent = new BindingList<BMWFVAATreeNodeIncentive>();
                        SecoundNode.children = new BindingList<BMWFVAATreeNodeIncentive>();
                        SecoundNode.Id = data.LSchemaID;
                        SecoundNode.Name = data.STranslation;
                        SecoundNode.parent.Add(FirstNode);
                        FirstNode.children.Add(SecoundNode);
                    }
                }
            }
            }
            catch(Exception)
            {

            }
            
        }
          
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
                NotifyPropertyChanged("TakeRateAdjustedEnabled");
            }
        } 

        /// <summary>
        /// Commits the tree's check states into both incentive lists before OKAction runs, so the
        /// caller's items already carry the new BOutput values.
        /// </summary>
        public override void ExecuteOKCommand(object parameter)
        {
            IncentiveCheckedUpdate();

            if (OKAction != null)
                OKAction();
        }

        private void IncentiveCheckedUpdate()
        {
            SearchIncentiveCheckedUpdate(TreeNodeIncentivesFullList);
        }

        /// <summary>
        /// Depth-first walk. For each node except those with Id 0, it finds the first entry in
        /// IncentivesFullList with the same LSchemaID and STranslation and sets its BOutput to the
        /// node's IsChecked, then does the same in IncentivesList. Every non-root node was built
        /// from a row of the full list, so the full-list lookup finds that row or an earlier one
        /// with the same pair.
        /// </summary>
        private void SearchIncentiveCheckedUpdate(BindingList<BMWFVAATreeNodeIncentive> nodelist)
        {
            foreach (var nodeMain in nodelist)
            {
                if (nodeMain.Id != 0)
                {
                    if (nodeMain.IsChecked == false)
                    {
                        IncentivesFullList.Where(x => x.LSchemaID == nodeMain.Id && x.STranslation == nodeMain.Name).FirstOrDefault().BOutput = false;
                        // IncentivesList may lack a pair that the full list has, so it is checked
                        // for a match before it is updated.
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
                // Children are processed before the node's own value is written again. If a child
                // shares the node's LSchemaID and STranslation, the parent's IsChecked is
                // therefore the value that remains.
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
    }
}
