/*
 * Represents a year whose selection is derived from its MonthItem and PeriodItem children. Both
 * collections are watched through their OnChanged events, and each event re-raises IsSelected, so
 * a bound view reads the recomputed tri-state value. Setting IsSelected writes the same value into
 * every month and period, and Type merges the types of all periods.
 */
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using HistoryValueType = EVVOTIA.V5.Core.Api.Interface.HistoryValueType;

namespace EVVOTIA.V5.Core.UI
{
    public class YearItem : Notifier
    {
        private int _year = 1;

	    private bool _isExpanded;

        private bool _hasFocus;

        public YearItem()
        {
            Months = new TrulyObservableCollection<MonthItem>();
            Months.OnChanged += OnPeriodsChanged;

            Periods = new TrulyObservableCollection<PeriodItem>();
            Periods.OnChanged += OnPeriodsChanged;
        }

        ~YearItem()
        {
            Months.OnChanged -= OnPeriodsChanged;
            Periods.OnChanged -= OnPeriodsChanged;
        }

        private void OnPeriodsChanged()
        {
            OnPropertyChanged("IsSelected");
        }

        public bool? IsSelected
        {
            get
            {
                // True when every month is selected or every period is selected, with each test
                // needing a non-empty collection; null when at least one of either is selected;
                // false otherwise. For example, 12 selected months and 2 unselected periods give
                // true.
                if ((Months.Count > 0 && Months.All(m => m.IsSelected)) ||
                    (Periods.Count > 0 && Periods.All(p => p.IsSelected)))
                    return true;
                if ((Months.Count(m => m.IsSelected) > 0) ||
                    (Periods.Count(p => p.IsSelected) > 0))
                    return null;
                return false;
            }
            set
            {
                // value must be non-null, since the cast to bool throws InvalidOperationException
                // on null.
                foreach (MonthItem m in Months)
                    m.IsSelected = (bool)value;
                foreach (PeriodItem p in Periods)
                    p.IsSelected = (bool)value;

                OnPropertyChanged("IsSelected");
            }
        }
        public bool HasFocus
        {
            get
            {
                return _hasFocus;
            }
            set
            {
                if (value != _hasFocus)
                {
                    _hasFocus = value;
                    OnPropertyChanged("HasFocus");
                }
            }
        }

        public bool IsExpanded
        {
            get 
            { 
                return _isExpanded; 
            }
            set 
            { 
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

		public int Year
		{
			get
			{
				return _year;
			}
			set
			{
				_year = value;
				OnPropertyChanged("Year");
			}
		}

        public HistoryValueType Type 
        {
            get
            {
                // The periods' types are OR-ed together, so the result carries every flag any
                // period has; with no periods it stays NotSet.
                HistoryValueType type = HistoryValueType.NotSet;
                foreach (PeriodItem p in Periods)
                {
                    type |= p.Type;
                }
                return type;
            }
        }

        public TrulyObservableCollection<MonthItem> Months { get; set; }

        public TrulyObservableCollection<PeriodItem> Periods { get; set; }
    }
}
