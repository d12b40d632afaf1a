/*
 * Builds one year node per year that has history entries, with one period item per entry, and
 * expands and focuses the current year's node. The clear command deselects every period and is
 * enabled only while a year or a period is selected. SetPeriod marks a single period as selected
 * by year and period number, so callers can preselect entries after construction. The OK command
 * is always allowed and passes through to the base class.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using System.Collections.Generic;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Groups history entries by year, from the earliest year present up to the later of the current
    /// year and the last year present, for period selection.
    /// </summary>
    public class VolumesHistoryViewModel : ViewBaseModel<VolumesHistoryViewModel>
    {
        #region Globals
        IEnumerable<IHistoryValue> _history;
        string _description;
        #endregion Globals

        #region Constructor

        public VolumesHistoryViewModel(IEnumerable<IHistoryValue> history,  string description)
        {
            _history = history;            
            _description = description;
            var now = DateTime.Now;
            Years = new ObservableCollection<YearItem>();
            // History must not be empty, because Min throws InvalidOperationException on an empty
            // sequence.
            var firstYear = _history.Select(h => h.Year).Min();
            // For entries in 2019 and 2021 with a current year of 2024, the loop runs from 2019 to
            // 2024. Only 2019 and 2021 survive the check below, so the current year's node appears
            // only if it has entries.
            var lastYear = Math.Max(_history.Select(h => h.Year).Max(), now.Year);
            for (int y = firstYear; y <= lastYear; ++y)
            {
                var yearItem = new YearItem { Year = y };
                if (y == now.Year)
                {
                    yearItem.IsExpanded = true;
                    yearItem.HasFocus = true;
                 }
                foreach (IHistoryValue item in _history.Where(h => h.Year == y))
                {
                    yearItem.Periods.Add(new PeriodItem(item, description));
                }
                // Nodes for years without entries are built but not added to Years.
                if (_history.Any(h => h.Year == y))
                    Years.Add(yearItem);
              }
            ClearHistoryCommand = new RelayCommand<object>(o =>
            {
                // Clears only the periods' selection; the years' own IsSelected values are left
                // unchanged.
                foreach (var y in Years)
                {
                    foreach (var m in y.Periods)
                    {
                        m.IsSelected = false;
                    }
                }
            }, o => Years.Any(y => y.IsSelected == true || y.Periods.Any(m => m.IsSelected)));
        }


        #endregion Constructor

        #region Public Properties

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }
        #endregion

        #region Methods
        public override bool CanExecuteOkCommand(object parameter)
        {
            return true;
        }

        public override void ExecuteOKCommand(object parameter)
        {            
            base.ExecuteOKCommand(parameter);
        }

        #endregion
        #region Public Properties

        public ObservableCollection<YearItem> Years { get; private set; }
        public RelayCommand<object> ApplyHistoryCommand { get; private set; }

        public RelayCommand<object> ClearHistoryCommand { get; private set; }
        #endregion Public Properties

        #region public Methods
        public void SetPeriod(IHistoryValue date)
        {
            YearItem year = Years.FirstOrDefault(y => y.Year == date.Year);
            if (year != null)
            {
                // Matches PeriodNumber against the entry's Period. An unknown year or period
                // leaves the selection unchanged.
                PeriodItem month = year.Periods.FirstOrDefault(m => m.PeriodNumber == date.Period);
                if (month != null)
                {
                    month.IsSelected = true;
                }
            }
        }
        #endregion public Methods
    }
}
