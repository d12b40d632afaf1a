using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System.Windows.Controls;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.V5Monitor.Shared;
using log4net;

namespace EVVOTIA.V5.Core.UI.Segmentation.ViewModel
{
    /// <summary>
    /// View model for the Segment Manager Conditions View
    /// </summary>
    public class SegmentManagerConditionsViewModel : ViewBaseModel<ManagerViewModel>
    {
        #region Fields :


        /// <summary>
        /// Field use to access the subjectgroup to access subject
        /// </summary>
        private ISubjectGroup _subjGrp;

        private ISession _session;

        private SegmentQueryViewModel _segmentQueryVM;

        private ObservableCollection<SchemaItem> _schemaItems;
        private SchemaItem _selectedSchemaItem;

        /// <summary>
        /// This Global Needs field is use to set editable Global Needs 
        /// if the subjectgroup has child
        /// </summary>
        private bool _globalNeedsEnabling;

        /// <summary>
        /// This field is use to expand /collapse SchemaItems
        /// </summary>
        private bool _schemaItems_IsExpanded;

        private List<SchemaItem> _flatSchemaItems;

        private ConditionViewModelBase _selectedCondition;

        // This field is use to capture the schema item conditions
        private SchemaItemConditionsViewModel _selectedSchemaItemCondition;


        #endregion

        #region Properties

        public ObservableCollection<SchemaItemConditionsViewModel> Conditions { get; private set; }


        /// <summary>
        /// Backing field for ApplyConditionCommand
        /// </summary>
        public RelayCommand<object> ApplyConditionCommand { get; protected set; }

        /// <summary>
        /// Backing field for OkCommand
        /// </summary>
        public RelayCommand<object> OKSegmentQueryConditionCommand { get; protected set; }

        /// <summary>
        /// Backing field for CancelCommand
        /// </summary>
        public RelayCommand<object> CancelSegmentQueryConditionCommand { get; protected set; }

        /// <summary>
        /// Backing field for DeleteConditionCommand
        /// </summary>
        public RelayCommand<SchemaItemConditionsViewModel> DeleteConditionCommand { get; private set; }

        /// <summary>
        /// Backing field for ClearConditionCommand
        /// </summary>
        public RelayCommand ClearConditionCommand { get; protected set; }

        /// <summary>
        /// Backing field for ClearAllConditionCommand
        /// </summary>
        public RelayCommand ClearAllConditionCommand { get; protected set; }

        /// <summary>
        /// Property to expand/collapse the SchemaTree
        /// </summary>
        public bool SchemaItems_IsExpanded
        {
            get { return _schemaItems_IsExpanded; }
            set
            {
                _schemaItems_IsExpanded = value;
                NotifyPropertyChanged("SchemaItems_IsExpanded");
                ExpandCollapseSchemaItems();
            }
        }


        /// <summary>
        /// Use when logical not enabled, for query is Global
        /// </summary>
        public bool IsGlobalNeedsEnabling
        {
            get
            {
                // Enabled when the caller allowed it or when the query is already global, so an
                // existing global flag can always be switched off again.
                return _globalNeedsEnabling || _segmentQueryVM.SegmentQuery.IsGlobal;
            }
        }


        /// <summary>
        /// An Condition in a Segment Template is set to Global 
        /// </summary>
        public bool IsSegmentQueryGlobalCondition
        {
            get
            {
                return _segmentQueryVM.SegmentQuery.IsGlobal;
            }
            set
            {
                _segmentQueryVM.SegmentQuery.IsGlobal = value;
                // Any change to the global flag marks the whole query as modified.
                _segmentQueryVM.IsModified = true;
                NotifyPropertyChanged("IsSegmentQueryGlobalCondition");
            }
        }

        /// <summary>
        /// Returns list of Schema items i.e., surveys , Questions in this group
        /// </summary>
        public ObservableCollection<SchemaItem> SchemaItems
        {
            get { return _schemaItems; }
        }

        /// <summary>
        /// Schema Item selected from the SchemaTree, use for the Condition item
        /// </summary>
        public SchemaItem SelectedSchemaItem
        {
            get
            {
                return _selectedSchemaItem;
            }
            set
            {
                // Same item again does nothing, so the condition editor is not rebuilt and unsaved
                // edits in it are kept.
                if (_selectedSchemaItem == value) return;
                if (_selectedSchemaItem != null)
                {
                    // Clears the tree highlight on the old item before switching, so only one item
                    // shows as selected for conditions.
                    _selectedSchemaItem.IsSelectedForConditions = false;
                }

                _selectedSchemaItem = value;
                NotifyPropertyChanged("SelectedSchemaItem");

                // Null only clears the selection; SelectedCondition keeps its last value.
                if (_selectedSchemaItem == null) return;
                _selectedSchemaItem.IsSelectedForConditions = true;
                // Each new selection builds a fresh condition editor for that element against the
                // current query.
                SelectedCondition = ConditionViewModelBase.Get(_selectedSchemaItem.Data, _segmentQueryVM.SegmentQuery, _session.SegmentManager);
            }
        }

        /// <summary>
        /// Condition use to edit by the user e.g., Code field - equalto "V23"
        /// </summary>
        public ConditionViewModelBase SelectedCondition
        {
            get
            {
                return _selectedCondition;
            }
            set
            {
                if (_selectedCondition == value) return;
                _selectedCondition = value;
                NotifyPropertyChanged("SelectedCondition");
            }

        }

        /// <summary>
        /// Schema Item Condition selected in the Data grid by the user
        /// </summary>
        public SchemaItemConditionsViewModel SelectedSchemaItemCondition
        {

            get
            {

                return _selectedSchemaItemCondition;
            }
            set
            {
                _selectedSchemaItemCondition = value;
                NotifyPropertyChanged("SelectedSchemaItemCondition");
                // Null is ignored, so clearing the grid selection leaves the tree selection alone.
                if (value != null)
                {
                    SelectSchemaItem_AfterSelectingACondition();
                }
            }
        }

        /// <summary>
        /// List of fields to search in the tree
        /// </summary>
        public IList<string> PropertiesToSearch
        {
            get
            {
                return new List<string> { "SchemaItemCode" };
            }
        }

        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="SegmentManagerConditionsViewModel"/> class.
        /// </summary>
        /// <param name="subjGrp">The subj GRP.</param>
        public SegmentManagerConditionsViewModel(ISession session, ISubjectGroup subjGrp, SegmentQueryViewModel segmentQueryVM, bool GlobalNeedsEnabling)
        {
            _subjGrp = subjGrp;
            _session = session;
            _segmentQueryVM = segmentQueryVM;
            _globalNeedsEnabling = GlobalNeedsEnabling;
            // The grid list is built once from the query's conditions; later changes must update
            // both this list and the query to keep them in step.
            Conditions = new ObservableCollection<SchemaItemConditionsViewModel>(_segmentQueryVM.SegmentQuery.Conditions.ToEnumerable().Select(condition => new SchemaItemConditionsViewModel(condition.Key, condition.Value)));
            LoadSchemaItems();
            InitialiseCommands();
        }

        #region Private Methods
        /// <summary>
        /// Load schema item list for the Tree view
        /// </summary>
        private void LoadSchemaItems()
        {
            try
            {
                if (_subjGrp == null)
                {
                    _schemaItems = new ObservableCollection<SchemaItem>();
                    _flatSchemaItems = new List<SchemaItem>();
                    return;
                }

                _schemaItems = new ObservableCollection<SchemaItem>(_subjGrp.Subjects.Select(subject => SchemaItem.GetWithChildren(subject)));

                // With no subjects the flat list stays empty, so expand/collapse and
                // selecting from the grid find nothing.
                if (_schemaItems.Count < 1)
                {
                    _flatSchemaItems = new List<SchemaItem>();
                    return;
                }

                // Drops a leading session-parts list node under the first subject, and after it a
                // leading views node, so neither can take a condition; order matters because the
                // views check looks at the new first child.
                if (_schemaItems[0].Children != null && _schemaItems[0].Children.Count > 0 && _schemaItems[0].Children[0].Data.SchemaType == SchemaType.SessionPartsList)
                {
                    _schemaItems[0].Children.Remove(_schemaItems[0].Children[0]);
                }
                if (_schemaItems[0].Children != null && _schemaItems[0].Children.Count > 0 && _schemaItems[0].Children[0].Data.SchemaType == SchemaType.Views)
                {
                    _schemaItems[0].Children.Remove(_schemaItems[0].Children[0]);
                }


                // Flattens three levels: each subject, then its children, then their children,
                // each parent placed before its own children.
                _flatSchemaItems = SchemaItems.SelectMany(subject => { List<SchemaItem> l = subject.Children.ToList(); l.Insert(0, subject); return l; })
                    .SelectMany(item => { List<SchemaItem> l = item.Children.ToList(); l.Insert(0, item); return l; }).ToList();


                // Reset first, then mark only elements that have a condition in the query.
                _flatSchemaItems.ForEach(sI => sI.HasCondition = false);

                Conditions.ToList().ForEach(c =>
                {
                 (FindItem(c.SchemaElement.Code)).IfNotNull(i=> i.HasCondition=true);
                });


            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Schema Items", ex);
                // On failure the tree is empty while the flat list may stay null or partly built.
                _schemaItems = new ObservableCollection<SchemaItem>();
            }

        }

        /// <summary>
        /// Initialises the commands.
        /// </summary>
        private void InitialiseCommands()
        {
            OKSegmentQueryConditionCommand = new RelayCommand<object>(ExecuteOkSegmentQueryCondition, CanOkSegmentQueryCondition);

            CancelSegmentQueryConditionCommand = new RelayCommand<object>(ExecuteCancelCommand, CanExecuteCancelCommand);

            DeleteConditionCommand = new RelayCommand<SchemaItemConditionsViewModel>(DeleteConditionHandler, CanDeleteConditionHandler);

            ClearConditionCommand = new RelayCommand(() => ClearConditions(), () => CanClearConditios());

            // Applying happens in the can-execute check, so every re-query of the command's state
            // adds or removes the selected condition; the execute action does nothing.
            ApplyConditionCommand = new RelayCommand<object>(o => { }, o => AddRemoveConditions());

            ClearAllConditionCommand = new RelayCommand(() => ClearAllConditions(), () => Conditions != null && Conditions.Count > 0);

        }

        /// <summary>
        /// Clears the conditions.
        /// </summary>
        private void ClearAllConditions()
        {
            SelectedCondition = null;
            SelectedSchemaItem = null;
            if (this.Conditions == null) return;
            // Iterates over a copy because RemoveACondition removes from Conditions.
            this.Conditions.ToList().ForEach(c =>
            {
                RemoveACondition(c);
            });

        }

        /// <summary>
        /// Adds the selected condition when it can be applied, otherwise removes it.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the selected condition can be applied; otherwise, <c>false</c>.
        /// </returns>
        private bool AddRemoveConditions()
        {
            // Adds when the editor can apply, otherwise removes any grid entry holding the same
            // condition object.
            var isAdd = SelectedCondition != null && _segmentQueryVM.SegmentQuery != null && SelectedCondition.CanApply();
            if (isAdd)
            {
                if (SelectedCondition != null && _segmentQueryVM.SegmentQuery != null && SelectedCondition.Apply() && SelectedCondition.Condition != null)
                {
                    // An element already in the grid (same Id and Code) is not added again; only
                    // its row is told to refresh its text.
                    if (Conditions.FirstOrDefault(co => (co.SchemaElement.Id == SelectedSchemaItem.Data.Id) && co.SchemaElement.Code == SelectedSchemaItem.Data.Code) == null)
                    {
                        SelectedSchemaItem.HasCondition = true;
                        // The query and the grid list get the same element and condition, keeping
                        // them matched for later removal.
                        _segmentQueryVM.SegmentQuery.Conditions.Add(SelectedSchemaItem.Data, SelectedCondition.Condition);
                        Conditions.Add(new SchemaItemConditionsViewModel(SelectedSchemaItem.Data, SelectedCondition.Condition));
                    }
                    else
                    {
                        var c = Conditions.FirstOrDefault(co => co.Condition == SelectedCondition.Condition);
                        if (c != null)
                        {
                            c.NotifyConditionChanged();
                        }
                    }
                    NotifyPropertyChanged("Conditions");
                    _segmentQueryVM.IsModified = true;
                }
            }
            else if (Conditions != null && SelectedCondition != null && SelectedCondition.Condition != null)
            {
                // ToList gives a copy, since each removal changes Conditions.
                Conditions.Where(c => c.Condition == SelectedCondition.Condition).ToList().ForEach(c =>
                {
                    RemoveACondition(c);
                });
                NotifyPropertyChanged("Conditions");

            }
            return isAdd;
        }

        /// <summary>
        /// Determines whether this instance [can clear conditios].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance [can clear conditios]; otherwise, <c>false</c>.
        /// </returns>
        private bool CanClearConditios()
        {
            return SelectedSchemaItem != null && _segmentQueryVM.SegmentQuery != null && _segmentQueryVM.SegmentQuery.Conditions != null && _segmentQueryVM.SegmentQuery.Conditions.ToEnumerable().Count() > 0 && _segmentQueryVM.SegmentQuery.Conditions.Has(SelectedSchemaItem.Data);
        }

        /// <summary>
        /// Clears the conditions.
        /// </summary>
        private void ClearConditions()
        {

            if (SelectedSchemaItem != null && _segmentQueryVM.SegmentQuery != null && _segmentQueryVM.SegmentQuery.Conditions != null && _segmentQueryVM.SegmentQuery.Conditions.ToEnumerable().Count() > 0 && _segmentQueryVM.SegmentQuery.Conditions.Has(SelectedSchemaItem.Data))
            {
                var condition = _segmentQueryVM.SegmentQuery.Conditions.Get(SelectedSchemaItem.Data);
                _segmentQueryVM.SegmentQuery.Conditions.Remove(SelectedSchemaItem.Data, condition);
                // Matches the grid row by Id only, whereas adding matches by Id and Code.
                var conditionToRemove = Conditions.FirstOrDefault(c => (c.SchemaElement.Id == SelectedSchemaItem.Data.Id));
                Conditions.Remove(conditionToRemove);
                SelectedSchemaItem.HasCondition = false;
                NotifyPropertyChanged("Conditions");
            }
           
         
        }

        /// <summary>
        /// Removes one condition from the tree marker, the query and the grid, in that order.
        /// </summary>
        private void RemoveACondition(SchemaItemConditionsViewModel item)
        {

            (FindItem(item.SchemaElement.Code)).IfNotNull(i => i.HasCondition = false);
            _segmentQueryVM.SegmentQuery.Conditions.Remove(item.SchemaElement, item.Condition);            
            Conditions.Remove(item);
          
        }

        /// <summary>
        /// Determines whether this instance [can execute delete condition handler] the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can execute delete condition handler] the specified object; otherwise, <c>false</c>.
        /// </returns>
        private bool CanDeleteConditionHandler(object obj)
        {
            return true;
        }

        private void DeleteConditionHandler(SchemaItemConditionsViewModel item)
        {
            if (item == null) return;            
            // Drops the editor first when it holds the deleted condition, so it cannot be
            // reapplied afterwards.
            if (SelectedCondition != null && SelectedCondition.Condition == item.Condition) SelectedCondition = null;

            RemoveACondition(item);

            // Clears the tree selection after deleting so no stale editor stays linked to it.
            SelectedSchemaItem = null;
            SelectedCondition = null;
            
            _segmentQueryVM.IsModified = true;

            // Raised after a delete so the global flag binding is read again.
            NotifyPropertyChanged("IsSegmentQueryGlobalCondition");
            NotifyPropertyChanged("Conditions");

        }

        /// <summary>
        /// Determines whether this instance [can ok segment query condition] the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns></returns>
        private bool CanOkSegmentQueryCondition(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Executes the ok segment query condition.
        /// </summary>
        /// <param name="obj">The obj.</param>
        private void ExecuteOkSegmentQueryCondition(object obj)
        {
            ExecuteOKCommand(obj);
        }


        /// <summary>
        /// Determines whether this instance [can execute cancel command] the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can execute cancel command] the specified parameter; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteCancelCommand(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Finds the item.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns></returns>
        private SchemaItem FindItem(string code)
        {
           
            foreach(var sub in SchemaItems)
            {
                // Searches the two levels below each subject, returning the first code match;
                // subjects themselves are never matched.
                foreach(var item in sub.Children)
                {

                    if (item.Data.Code == code) return item;

                    foreach(var item1 in item.Children)
                    {
                        if (item1.Data.Code == code) return item1;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Expands the collapse schema items.
        /// </summary>
        private void ExpandCollapseSchemaItems()
        {
            // Only expandable items are touched; with an empty flat list nothing changes.
            _flatSchemaItems.Where(sI => sI.CanExpand).ToList().ForEach(sI => { sI.IsExpanded = SchemaItems_IsExpanded; });
        }

        /// <summary>
        /// Selects the schema item_ ater selecting a condition.
        /// </summary>
        private void SelectSchemaItem_AfterSelectingACondition()
        {

            // Matches tree items by Equals against the condition's schema element; no match sets
            // the selection to null.
            SelectedSchemaItem = _flatSchemaItems.Find(sI => sI.Equals(SelectedSchemaItemCondition.SchemaElement));

        }


        #endregion
    }
}
