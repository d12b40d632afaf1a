/*
 * Wraps one segment query for display. The constructor builds one display row per condition and
 * hides the first row's operator. HideOperator, GlobalAND and IsModified are set by the item view
 * model, and each raises notices for the header text and related properties so that bindings
 * refresh together.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.Segmentation.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using System.Collections.ObjectModel;
using System.Linq;

namespace EVVOTIA.V5.Core.UI.Segmentation
{
	public class SegmentQueryViewModel : Notifier
	{
		private ISegmentQuery _segmentQuery;
		private ObservableCollection<SegmentConditionDisplayViewModel> _conditionDisplayViewModels;
		private bool _hideOperator;
		private bool _globalAND;
		private bool _isModified;

		public ObservableCollection<SegmentConditionDisplayViewModel> ConditionsDisplay
		{
			get
			{
				return _conditionDisplayViewModels;
			}

			set
			{
				_conditionDisplayViewModels = value;
				OnPropertyChanged("ConditionsDisplay");
			}
		}

		public ISegmentQuery SegmentQuery
		{
			get
			{
				return _segmentQuery;
			}
		}

		/// <summary>
		/// Wraps the same ISegmentQuery instance rather than a clone, so edits through either
		/// wrapper reach the same query; the flags start reset.
		/// </summary>
		public SegmentQueryViewModel Duplicate()
		{
			SegmentQueryViewModel segmentQuery = new SegmentQueryViewModel(_segmentQuery);
			return segmentQuery;
		}

		public bool HideOperator
		{
			get { return _hideOperator; }
			set 
			{
				_hideOperator = value;
				OnPropertyChanged("GlobalAND");
				OnPropertyChanged("ConditionsDisplay");
				OnPropertyChanged("ConditionHeaderText");
				OnPropertyChanged("IsModified");
			}
		}

        public bool IsModified
        {
            get { return _isModified; }
			set
			{
				_isModified = value; 
				OnPropertyChanged("GlobalAND");
				OnPropertyChanged("ConditionsDisplay");
				OnPropertyChanged("ConditionHeaderText");
				OnPropertyChanged("IsModified");
			}
        }

		/// <summary>
		/// True for the global group, the group joined to it, or a group whose operator is hidden;
		/// ConditionHeaderText then omits the OR label.
		/// </summary>
		public bool HideOrOperator
		{
			get { return IsGlobal || GlobalAND || _hideOperator; }
		}

		public bool IsGlobal
		{
			get { return _segmentQuery.IsGlobal; }
		}

		public bool GlobalAND
		{
			get { return _globalAND; }
			set 
			{ 
				_globalAND = value;
				OnPropertyChanged("GlobalAND");
				OnPropertyChanged("ConditionsDisplay");
				OnPropertyChanged("ConditionHeaderText");
				OnPropertyChanged("IsModified");
			}
		}

		public string ConditionHeaderText
		{
			get
			{
				// IsGlobal is checked first, so a global group that is also GlobalAND still shows
				// the global label. A group with none of these labels shows an empty header.
				if (_segmentQuery.IsGlobal)
					return LanguageManager.GetLanguageString("KeyGlobal");
				else if (_globalAND)
					return LanguageManager.GetLanguageString("KeyGlobalAnd");
				else if (!HideOrOperator)
					return LanguageManager.GetLanguageString("KeyOr");
				
				return "";
			}
		}

		public SegmentQueryViewModel(ISegmentQuery segmentQuery)
		{
			_segmentQuery = segmentQuery;
			_hideOperator = false;
			_globalAND = false;
			_isModified = false;

			_conditionDisplayViewModels = new ObservableCollection<SegmentConditionDisplayViewModel>(_segmentQuery.Conditions.ToEnumerable().Select(item => new SegmentConditionDisplayViewModel(item)));
			
			if (_conditionDisplayViewModels.Count > 0)
				_conditionDisplayViewModels[0].HideOperator = true;
		}
	}
}
