/*
 * Builds a year-by-year tree of history periods for selection, and exposes commands that mark or
 * clear the selected periods. The constructor groups the supplied history values into YearItem
 * entries, each filled with one PeriodItem per value of that year, and keeps only the years that
 * have values. ApplyHistoryCommand passes each value it receives to SetPeriod, which finds the
 * matching year in Years and marks its month as selected. ClearHistoryCommand unselects every
 * period again.
 */
namespace EVVOTIA.V5.Core.UI
{
    using EVVOTIA.V5.Core.Api.Interface;
    using EVVOTIA.V5.Shared.UI.BaseVM.Command;
    using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class HistoryViewModel : ViewBaseModel<HistoryViewModel>
    {
        private IEnumerable<IHistoryValue> _history;

        /// <summary>
        /// Init History View Model
        /// </summary>
        /// <param name="history">The history values</param>
        public HistoryViewModel(IEnumerable<IHistoryValue> history)
        {
            // The history is enumerated several times below (Min, Max, and once or twice per
            // year), so a lazily evaluated sequence is re-run on each pass.
            _history = history;

            OtherHistories = new Dictionary<string, IEnumerable<IHistoryValue>>();

            DateTime now = DateTime.Now;

            this.Years = new ObservableCollection<YearItem>();

            // Year is a non-nullable int here, so Min and Max throw InvalidOperationException on
            // an empty history; the constructor needs at least one value.
            var firstYear = this._history.Min(h => h.Year);

            // Runs up to the later of the current year and the last history year, but only years that
            // have entries are added, so gaps are skipped.
            var lastYear = Math.Max(this._history.Max(h => h.Year), now.Year);
            for (int y = firstYear; y <= lastYear; y++)
            {
                YearItem year = new YearItem() 
                {
                    Year = y
                };

                // The current year is marked expanded and focused, but if it has no history values
                // the item is dropped by the check below.
                if (y == now.Year)
                {
                    year.IsExpanded = true;
                    year.HasFocus = true;
                }

                foreach (var h in this._history.Where(h => h.Year == y))
                    year.Periods.Add(new PeriodItem(h));

                if (this._history.Any(h => h.Year == y))
                    this.Years.Add(year);
            }

            // The parameter must be a sequence of history values; anything else fails the
            // can-execute test and is ignored by the action.
            this.ApplyHistoryCommand = new RelayCommand<object>((o) =>
            {
                if (o != null && o is IEnumerable<IHistoryValue>)
                    foreach (IHistoryValue date in (IEnumerable<IHistoryValue>)o)
                        this.SetPeriod(date);
            }, (o) =>
            {
                return o != null && o is IEnumerable<IHistoryValue>;
            });

            this.ClearHistoryCommand = new RelayCommand<object>((o) =>
            {
                foreach (YearItem year in this.Years)
                {
                    foreach (PeriodItem month in year.Periods)
                        month.IsSelected = false;
                }
            }, (o) =>
            {
                // The command is enabled while any year item, or any period inside one, is
                // selected.
                return this.Years.Any(y => (y.IsSelected == true) || y.Periods.Any(m => m.IsSelected));
            });
        }

        public string Description { get; set; }

        public Dictionary<String, IEnumerable<IHistoryValue>> OtherHistories { get; set; }

        public bool IsOtherHistoriesEnabled
        {
            get
            {
                // This is true only after a non-empty dictionary is assigned, since the
                // constructor starts with an empty one.
                return this.OtherHistories != null && this.OtherHistories.Count > 0;
            }
        }

        public override bool CanExecuteOkCommand(object parameter)
        {
            return true;
        }

        public override void ExecuteOKCommand(object parameter)
        {
            base.ExecuteOKCommand(parameter);
        }

        public ObservableCollection<YearItem> Years { get; private set; }

        public RelayCommand<object> ApplyHistoryCommand { get; private set; }

        public RelayCommand<object> ClearHistoryCommand { get; private set; }


        /// <summary>
        /// Select the month of the given history value
        /// </summary>
        /// <param name="date">The date to set</param>
        public void SetPeriod(IHistoryValue date)
        {
            var year = this.Years.FirstOrDefault(y => y.Year == date.Year);

            if (year != null)
            {
                // The value's Period is matched against MonthNumber; a value whose year or month
                // is not present is silently ignored.
                var month = year.Months.FirstOrDefault(m => m.MonthNumber == date.Period);

                if (month != null)
                {
                    month.IsSelected = true;
                }
            }
        }
    }
}
