/*
 * Wraps one segment from the store as an editable list item. The constructor copies the name,
 * description, type and queries into local fields. Edits to these fields mark the item as modified
 * by comparing them with the stored segment. Condition groups are added, or edited on a clone,
 * through a modal conditions dialog, and the list changes only when that dialog returns true.
 * After each change to the group list, the global group is moved to the top and the leading
 * operators are hidden. Saving and deleting go through the owning ManagerViewModel, which also
 * decides at construction whether the item counts as new.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.Models;
using EVVOTIA.V5.Core.UI.Segmentation.ViewModel;
using EVVOTIA.V5.Core.UI.Segmentation.View;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using UtiHelper = EVVOTIA.V5.Shared.UI.Styles.UtiHelper;
using System.Collections.ObjectModel;

namespace EVVOTIA.V5.Core.UI.Segmentation
{
	public class SegmentItemViewModel : ViewBaseModel<ManagerViewModel>
	{
		private ManagerViewModel _managerVM;
        private bool? _isSelected = false;
        /// <summary>
        /// Starts as InDB or Added from the constructor. IsSegmentModified promotes InDB to
        /// Modified, and DeleteSegment calls the store only when the state is not Added.
        /// </summary>
        public SegmentState segmentState;
        private ISegmentManager _segmentManager;
        /// <summary>
        /// Baseline for HasSegmentModified: the local fields are compared with this object's
        /// values, which are not written in this class.
        /// </summary>
        private ISegment _segmentInDB;
		private ISession _sessionObj;
		private ISubjectGroup _subjGrp;

		private string _name;
		private string _description;
		private SegmentType _segmentType;
        private ISegmentQuery _selectedSegmentQueryDB;

        private ObservableCollection<SegmentQueryViewModel> _segmentQueries;
        public SegmentQueryViewModel _selectedSegmentQuery;
        private SegmentManagerConditionsViewModel _segmentQuery;

        /// <summary>
        /// Set when a group is added, removed through the dialog, or reports changes after editing.
        /// Comparing group counts alone cannot reveal edits made inside a group.
        /// </summary>
        private bool _isSegmentQueryConditionsModified;

		/// <summary>
		/// Does nothing when there is no stored segment.
		/// </summary>
		public void ExecuteSegment()
		{
			if (_segmentInDB != null)
				_segmentInDB.Execute();
		}

        public ManagerViewModel ManagerVM
        {
			get { return _managerVM; }
        }

		public string UpToDateStatus
		{
			get {
                if (!_segmentInDB.IsUpToDate)
					return LanguageManager.GetLanguageString("KeyOutofdate");
				return LanguageManager.GetLanguageString("KeyUptodate");
			}
		}

		/// <summary>
		/// Reading the colour also raises a change notice for UpToDateStatus, so a view bound to
		/// the colour refreshes the status text too. Returns Orange when the stored segment is out
		/// of date, Green otherwise.
		/// </summary>
		public string SegmentStatusFillColour
		{
			get { 
               NotifyPropertyChanged("UpToDateStatus");
				if (!_segmentInDB.IsUpToDate)
					return "Orange";
				return "Green";
			}
		}

		public int SegmentID
		{
			get { return _segmentInDB.Id; }
		}

        /// <summary>
        /// Replacing the stored segment changes the baseline that HasSegmentModified compares
        /// against, hence the IsSegmentModified notice.
        /// </summary>
        public ISegment SegmentInDB
        {
            get { return _segmentInDB; }
            set
            {
                _segmentInDB = value;
                NotifyPropertyChanged("IsSegmentModified");
            }
        }

		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				NotifyPropertyChanged("Name");
				NotifyPropertyChanged("IsSegmentModified");
			}
		}

		public string Description
		{
			get { return _description; }
			set
			{
				_description = value;
				NotifyPropertyChanged("Description");
				NotifyPropertyChanged("IsSegmentModified");
			}
		}

        public bool? IsSelected
        {
            get { return this._isSelected; }
            set
            {
                this._isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

		/// <summary>
		/// Localized label for _segmentType; a type not listed gives an empty string. The setter
		/// stores nothing, so changes go through SegmentType.
		/// </summary>
		public string Type
		{
			get { 
				string result =  "";
				switch (_segmentType)
                {
                    case SegmentType.Premark:
                        result = LanguageManager.GetLanguageString("KeyPremark");
						break;
                    case SegmentType.PremarkTotalled:
                        result = LanguageManager.GetLanguageString("KeyPremarkTotalled");
						break;
                    case SegmentType.Run:
                        result = LanguageManager.GetLanguageString("KeyRuntime");
						break;
                    case SegmentType.RunTotalled:
                        result = LanguageManager.GetLanguageString("KeyRuntimeTotalled");
						break;
                 }
				return result;
			}
			set
			{
		      
			}
		}

        public SegmentType SegmentType
        {
            get { return _segmentType; }
            set
            {
                _segmentType = value;
                NotifyPropertyChanged("SegmentType");
                NotifyPropertyChanged("IsSegmentModified");
            }
        }

        public ISegmentQuery SelectedSegmentQueryDB
        {
            get { return _selectedSegmentQueryDB; }
            set
            {
                _selectedSegmentQueryDB = value;
                NotifyPropertyChanged("SelectedSegmentQueryDB");
                NotifyPropertyChanged("IsSegmentModified");
            }
        }
        
        public ObservableCollection<SegmentQueryViewModel> SegmentQueries
        {
			get { return _segmentQueries; }
            set
                {
                    _segmentQueries = value;
                    NotifyPropertyChanged("SegmentQueries");                   
                    NotifyPropertyChanged("IsSegmentModified");
                }
		}
       
        public SegmentQueryViewModel SelectedSegmentQuery
        {
            get { return _selectedSegmentQuery; }
            set
            {
                _selectedSegmentQuery = value;
                NotifyPropertyChanged("SelectedSegmentQuery");
                NotifyPropertyChanged("IsSegmentModified");
            }
        }

        public bool SegmentQueryConditionsModified
        {
            get { return _isSegmentQueryConditionsModified; }
            set
            {
                _isSegmentQueryConditionsModified = value;
                NotifyPropertyChanged("SegmentQueryConditionsModified");
                NotifyPropertyChanged("IsSegmentModified");
            }
        }

        public RelayCommand<object> AddCondition { get; set; }
        public RelayCommand<object> EditCondition { get; set; }
        public RelayCommand RemoveCondition { get; set; }

        public DelegateCommand<object> DeleteCommand { get; set; }
        public RelayCommand SaveCommand { get; set; }
      
        #region SegmentViewItem

		/// <summary>
		/// A non-null segment counts as stored unless the manager reports that a new segment was
		/// just created; in that case the item is Added, and deleting it never touches the store.
		/// </summary>
		public SegmentItemViewModel(ISegment segment, ISegmentManager segmentManager, ISession sessionObj, ISubjectGroup subjGrp, ManagerViewModel managerVM)
		{
            _managerVM = managerVM;
			_segmentInDB = segment;
            
            if (_segmentInDB != null && !_managerVM.CreatedNewSegment)
			{		
				_segmentInDB = segment;
				segmentState = SegmentState.InDB;
			}
			else
				segmentState = SegmentState.Added;

			_isSegmentQueryConditionsModified = false;
			_selectedSegmentQuery = null;

			// These copies are the baseline that edits are compared with. Each stored query
			// becomes one SegmentQueryViewModel, in the same order.
			_name = _segmentInDB.Name;
			_description = _segmentInDB.Description;
			_segmentType = _segmentInDB.Type;
			_segmentQueries = new ObservableCollection<SegmentQueryViewModel>(_segmentInDB.SegmentQueries.Select(item => new SegmentQueryViewModel(item)));

			HideFirstOperators();

			_segmentManager = segmentManager;
			_sessionObj = sessionObj;
			_subjGrp = subjGrp;

            // Each command forwards to a method below; Save is enabled only while CanSaveSegment
            // holds.
            DeleteCommand = new DelegateCommand<object>((object w) => { this.DeleteSegment(w); });

            AddCondition = new RelayCommand<object>((object w) => { this.AddSegmentQueryConditions(w); });
            EditCondition = new RelayCommand<object>((object w) => { this.EditSegmentQueryConditions(w); });
            RemoveCondition = new RelayCommand(() => { this.RemoveSegmentQueryConditions(); });
            SaveCommand = new RelayCommand(() => SaveSegment(), () => CanSaveSegment());
			
			// Picks the first stored query, or null when there are none; going through the
			// property raises the modified notice.
			SelectedSegmentQueryDB = _segmentInDB.SegmentQueries.FirstOrDefault();

			// Moving the global group can put a different group first, so operators are hidden
			// again afterwards.
			MoveGlobalSegmentQueryOnTop();
			HideFirstOperators();
		}


		/// <summary>
		/// Save stays disabled until there is a name, a change from the stored segment, and at
		/// least one group whose first group holds a condition. Example: a renamed segment with one
		/// empty group fails at the last check.
		/// </summary>
		public bool CanSaveSegment()
		{
			if (Name.Length == 0)
				return false;

			if (!HasSegmentModified())
				return false;

			if (_segmentQueries.Count == 0)
				return false;

			if (_segmentQueries.Count > 0 && _segmentQueries[0].ConditionsDisplay.Count == 0)
				return false;

			return true;
		}

		/// <summary>
		/// The first group and the first condition of every group have nothing before them to join
		/// to, so their operators are hidden. This method only sets these flags to true and never
		/// clears them.
		/// </summary>
		public void HideFirstOperators()
		{
			if (_segmentQueries.Count > 0)
				_segmentQueries[0].HideOperator = true;

			foreach (var query in _segmentQueries)
			{
				if (query.ConditionsDisplay.Count > 0)
					query.ConditionsDisplay[0].HideOperator = true;
			}
		}

		/// <summary>
		/// Only the first global group found is moved. The group now second is marked GlobalAND so
		/// that its header reads as joined to the global group. Example: [A, G, B] becomes [G, A,
		/// B] with A.GlobalAND true.
		/// </summary>
		public void MoveGlobalSegmentQueryOnTop()
		{
			var globalSegmentQuery = SegmentQueries.FirstOrDefault(c => c.IsGlobal);
			if (globalSegmentQuery == null)
				return;

			SegmentQueries.Remove(globalSegmentQuery);
			SegmentQueries.Insert(0, globalSegmentQuery);
			if (SegmentQueries.Count > 1)
				SegmentQueries[1].GlobalAND = true;
		}

		/// <summary>
		/// obj is the owner passed to the dialog; null does nothing. The new query is created on
		/// the stored segment. The dialog's last argument is true only when no global group exists
		/// yet.
		/// </summary>
		public void AddSegmentQueryConditions(object obj)
		{
			if (obj == null)
				return;

			SegmentQueryViewModel segmentQueryVM = new SegmentQueryViewModel(_segmentInDB.CreateSegmentQuery());
			_segmentQuery = new SegmentManagerConditionsViewModel(_sessionObj, _subjGrp, segmentQueryVM, SegmentQueries.FirstOrDefault(c => c.IsGlobal) == null);

			if (StylesManager.Show<SegmentManagerConditionsViewModel, ConditionsMainWindow>(obj, _segmentQuery, true, false))
			{
                // Display rows are rebuilt from the conditions the dialog left in the query. The
                // group joins the list only on a true result.
                segmentQueryVM.ConditionsDisplay = new ObservableCollection<SegmentConditionDisplayViewModel>(segmentQueryVM.SegmentQuery.Conditions.ToEnumerable().Select(item => new SegmentConditionDisplayViewModel(item)));
				SegmentQueries.Add(segmentQueryVM);
				_isSegmentQueryConditionsModified = true;

				MoveGlobalSegmentQueryOnTop();
				HideFirstOperators(); 

				NotifyPropertyChanged("IsSegmentModified");
				NotifyPropertyChanged("SegmentQueries");
				NotifyPropertyChanged("SegmentStatusFillColour");
			}
		}

		public void EditSegmentQueryConditions(object obj)
		{
			if (obj == null || SelectedSegmentQuery == null)
				return;
			
			// Nothing happens if no group is selected. When a condition refers to values that are no longer
			// present, the user confirms before those criteria are dropped.
			if (SelectedSegmentQuery.ConditionsDisplay.Any(cd => cd.ValuesNotPresent))
				if (StylesManager.ShowNotification<Window>(null, 61049) == MessageBoxResult.No)
					return;
			
			// The dialog edits a cleaned clone, so cancelling leaves the selected group untouched.
			SegmentQueryViewModel tempSelectedSegmentQuery = PrepareTempSegmentQuery();
			_segmentQuery = new SegmentManagerConditionsViewModel(_sessionObj, _subjGrp, tempSelectedSegmentQuery, SegmentQueries.FirstOrDefault(c => c.IsGlobal) == null);
			ShowSegmentConditionsDialog(obj, tempSelectedSegmentQuery);
            
			NotifyPropertyChanged("SegmentStatusFillColour"); 
		}

        /// <summary>
        /// On a true result, a group left with no conditions is removed:
        /// RemoveSegmentQueryConditions drops the still-selected original. Otherwise the modified
        /// flag takes on the clone's IsModified without clearing an earlier true.
        /// </summary>
        private void ShowSegmentConditionsDialog(object obj, SegmentQueryViewModel tempSelectedSegmentQuery)
        {
			if (StylesManager.Show<SegmentManagerConditionsViewModel, ConditionsMainWindow>(obj, _segmentQuery, true, false))
			{
				tempSelectedSegmentQuery.ConditionsDisplay = new ObservableCollection<SegmentConditionDisplayViewModel>(tempSelectedSegmentQuery.SegmentQuery.Conditions.ToEnumerable().Select(item => new SegmentConditionDisplayViewModel(item)));

				if (tempSelectedSegmentQuery.SegmentQuery.Conditions.GetKeys().Count == 0)
				{
					RemoveSegmentQueryConditions();
					_isSegmentQueryConditionsModified = true;
				}
                else
                    _isSegmentQueryConditionsModified = _isSegmentQueryConditionsModified || tempSelectedSegmentQuery.IsModified;

				// If the group was just removed, IndexOf finds nothing and the swap returns early.
				// Otherwise the clone takes the original's position and becomes the selection.
				SwitchModifiedSelectedSegmentQuery(tempSelectedSegmentQuery);
				MoveGlobalSegmentQueryOnTop();
				HideFirstOperators();

				NotifyPropertyChanged("IsSegmentModified");
                NotifyPropertyChanged("SegmentQueries");
                NotifyPropertyChanged("SegmentStatusFillColour");
            }
        }
        
		/// <summary>
		/// The order matters: unknown criteria are stripped first, so conditions left empty by that
		/// step are dropped by the second.
		/// </summary>
		private SegmentQueryViewModel PrepareTempSegmentQuery()
		{
			SegmentQueryViewModel tempSelectedSegmentQuery = new SegmentQueryViewModel(SelectedSegmentQuery.SegmentQuery.Clone());
			RemoveUnknownCriteria(tempSelectedSegmentQuery);
			RemoveConditionsWhenNoValidCriteria(tempSelectedSegmentQuery);

			return tempSelectedSegmentQuery;
		}

		/// <summary>
		/// Matches are copied to a list before removal, so the conditions collection is not changed
		/// while it is being enumerated.
		/// </summary>
		private void RemoveConditionsWhenNoValidCriteria(SegmentQueryViewModel segmentQueryVM)
		{
			segmentQueryVM.SegmentQuery.Conditions.ToEnumerable().Where(c => c.Value.Criteria.ToList().Count() == 0).ToList().ForEach(c => segmentQueryVM.SegmentQuery.Conditions.Remove(c.Key, c.Value));
		}

		/// <summary>
		/// Applies to response conditions except four excluded ids. It keeps only criteria whose
		/// text equals the string form of an allowed or query value, with values deduplicated by
		/// Value first. Example: criteria ["1","9"] with allowed values 1 and 2 becomes ["1"].
		/// </summary>
		private void RemoveUnknownCriteria(SegmentQueryViewModel segmentQueryVM)
		{
			segmentQueryVM.SegmentQuery.Conditions.ToEnumerable().Where(c => (c.Key.ConditionType == ConditionType.Responses) && (c.Key.Id != 112) && (c.Key.Id != 111) && (c.Key.Id != 500006) && (c.Key.Id != 500007)).ToList().ForEach(c =>
			{
				List<string> components = c.Value.Criteria.ToList();
				var allValues = c.Key.AllowValues.ValuesForQuery.Union(c.Key.AllowValues.Values).GroupBy(v => v.Value).Select(v => v.FirstOrDefault()).OrderBy(v => v.Description).ToList();
				c.Value.Criteria = new List<string>(components.Where(v => allValues.Any(av => av.Value.ToString().Equals(v))));
                });
        }

        private void SwitchModifiedSelectedSegmentQuery(SegmentQueryViewModel tempSelectedSegmentQuery)
        {
            int index = SegmentQueries.IndexOf(SelectedSegmentQuery);
            if (index < 0)
                return;
            SegmentQueries.RemoveAt(index);
            SegmentQueries.Insert(index, tempSelectedSegmentQuery);
			SelectedSegmentQuery = tempSelectedSegmentQuery;
		}

		/// <summary>
		/// Removes the selected group and re-hides the leading operators; SelectedSegmentQuery
		/// itself keeps pointing at the removed group.
		/// </summary>
		public void RemoveSegmentQueryConditions()
		{
			if (SelectedSegmentQuery != null)
			{
                _segmentQueries.Remove(SelectedSegmentQuery);
				HideFirstOperators();
			}
		}

        /// <summary>
        /// After a Yes, a stored segment is deleted from the store by id, while an Added item is
        /// only removed from the manager's list. Name fills the status message.
        /// </summary>
        public void DeleteSegment(object window)
        {
			if (_managerVM == null)
				return;

			if (StylesManager.ShowNotification(window as Window, (int)EnumMessage.MessageKeys.CONFIRM_DELETE_CONFIRMATION, new object[] { "Segment" }) == MessageBoxResult.Yes)
			{
				if (segmentState != SegmentState.Added)
                	_segmentManager.DeleteSegment(_segmentInDB.Id);
                
                _managerVM.RemoveSegmentViewItem(this);
				_managerVM.StatusMessage = string.Format(LanguageManager.GetLanguageString("KeyDeletedSegment"), Name);
			}
        }

        /// <summary>
        /// The manager performs the save. The notices afterwards refresh the modified flag, the
        /// type label and the status colour, which all depend on the stored segment.
        /// </summary>
        public void SaveSegment()
        {
			if (_managerVM == null)
				return;

			_managerVM.StatusMessage = string.Format(LanguageManager.GetLanguageString("KeySavingSegments"));
			UtiHelper.UiServices.SetBusyState();
			
			_managerVM.SaveSelectedSegment(this);
			NotifyPropertyChanged("IsSegmentModified");
            NotifyPropertyChanged("Type");
			NotifyPropertyChanged("SegmentStatusFillColour");
        }

		/// <summary>
		/// Reading this has a side effect: a detected change moves an InDB item to Modified. Added
		/// items keep their state, and nothing here resets the state to InDB.
		/// </summary>
		public bool IsSegmentModified
		{
			get 
			{
                if (HasSegmentModified())
            	{
					segmentState = segmentState == SegmentState.InDB ? SegmentState.Modified : segmentState;
					return true;
				}
				return false;
			}
		}
        
		/// <summary>
		/// Checks name, description and type against the stored segment, then the two group counts,
		/// then the flag for edits inside groups.
		/// </summary>
		private bool HasSegmentModified()
		{
			if (_segmentInDB.Name != _name || _segmentInDB.Description != _description || _segmentInDB.Type != _segmentType)
				return true;

            if(_segmentInDB.SegmentQueries.Count() != _segmentQueries.Count())
				return true;

			if (_isSegmentQueryConditionsModified)
				return true;

			return false;
		}
        #endregion
	}
}
