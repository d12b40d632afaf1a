/*
 * Edits a date condition in one of three modes: one exact day, a from–to range, or a set of whole
 * months picked from a year/month tree. The constructor builds the tree from the element's query
 * bounds. Init then loads the mode, the dates and the ticked months from the existing condition,
 * and the all-months flag from the query. Apply writes the edited state back into the same
 * condition object, setting its operator and string criteria, and does so only when CanApply
 * passes. Mode changes go through Selection, which keeps the three IsSelectedBy flags in step for
 * binding.
 */
namespace EVVOTIA.V5.Core.UI
{
    using EVVOTIA.V5.Core.Api.Interface;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class DateConditionViewModel : ConditionViewModelBase
    {
        /// <summary>
        /// Init and Apply map each mode to one operator: ByDate to Equals, ByRange to Between,
        /// ByMonth to In.
        /// </summary>
        public enum SelectionMode : int
        {
            ByDate,
            ByRange,
            ByMonth
        }

        private SelectionMode _selection;

        private DateTime _date;
        private DateTime _endDate;

        private bool _showAllMonths;
        private bool _allMonths;
        /// <summary>
        /// Supplies and receives the AllMonths flag; when it is null that flag is neither read nor
        /// written.
        /// </summary>
        private IQuery _query;

        public DateConditionViewModel(IQuery query, string schemaDescription, int id, ICondition condition, ISchemaElement element, bool showAllMonths = false)
            : base(schemaDescription, id, condition)
        {
            _query = query;
            _showAllMonths = showAllMonths;

            var today = DateTime.Now;

            // Month starts at 1, so minDate is January of the lower-bound year.
            int year, month = 1;
            try
            {
                // The lower-bound year is the first four characters of the bound's text. Any
                // failure here (no bound, text too short, non-digits) falls back to the fixed year
                // 1979.
                year = int.Parse(element.AllowValues.MinForQuery.Value.ToString().Substring(0, 4));
            }
            catch
            {
                year = 1979;
            }
            var minDate = new DateTime(year, month, 1);

            try
            {
                year = int.Parse(element.AllowValues.MaxForQuery.Value.ToString().Substring(0, 4));
            }
            catch
            {
                year = DateTime.Now.Year;
            }

            try
            {
                // Characters 4–5 of the upper bound give its month, so an upper bound of
                // "20240315" ends the tree at March 2024. Year and month fall back separately, so
                // a bound with a readable year but no month uses the current month.
                month = int.Parse(element.AllowValues.MaxForQuery.Value.ToString().Substring(4, 2));
            }
            catch
            {
                month = DateTime.Now.Month;
            }
            var maxDate = new DateTime(year, month, 1);

            Years = new ObservableCollection<YearItem>();
            for (var y = minDate.Year; y <= maxDate.Year; y++)
            {
                var yearItem = new YearItem { Year = y };

                // The current year opens expanded and focused. When the upper bound lies in an
                // earlier year, the last year is opened instead.
                if (y == today.Year || (y == maxDate.Year && maxDate.Year < today.Year))
                {
                    yearItem.IsExpanded = true;
                    yearItem.HasFocus = true;
                }

                for (var m = 1; m <= 12; m++)
                {
                    // Only the upper-bound year is cut short; every earlier year gets all twelve
                    // months.
                    if (y == maxDate.Year && m > maxDate.Month)
                    {
                        break;
                    }

                    yearItem.Months.Add(new MonthItem { MonthNumber = m });
                }

                Years.Add(yearItem);
            }


            // Init runs last because it ticks months by searching Years.
            Init();
        }

        /// <summary>
        /// Returns defaultValue only when value is null. Otherwise TryParseExact assigns its out
        /// parameter, so text not in yyyyMMdd form yields DateTime.MinValue.
        /// </summary>
        private DateTime GetDate(object value, DateTime defaultValue)
        {
            DateTime result = defaultValue;
            if (value != null)
            {
                DateTime.TryParseExact(value.ToString(), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out result);
            }

            return result;
        }

        /// <summary>
        /// Ticks the month matching date's year and month. Dates outside the tree, such as
        /// DateTime.MinValue from a failed parse, change nothing.
        /// </summary>
        private void SetPeriod(ObservableCollection<YearItem> years, DateTime date)
        {
            var year = years.FirstOrDefault(y => y.Year == date.Year);
            if (year != null)
            {
                var month = year.Months.FirstOrDefault(m => m.MonthNumber == date.Month);
                if (month != null)
                {
                    month.IsSelected = true;
                }
            }
        }

        protected override void Init()
        {
            // Defaults are set first and replaced only for a known operator: mode ByMonth, with
            // Date and EndDate spanning the current month, e.g. 1 and 29 February in February
            // 2024.
            Selection = SelectionMode.ByMonth;

            var today = DateTime.Now;
            Date = new DateTime(today.Year, today.Month, 1);
            EndDate = new DateTime(today.Year, today.Month, DateTime.DaysInMonth(today.Year, today.Month));

            foreach (var year in Years)
            {
                year.IsSelected = false;
            }

            if (_query != null)
            {
                // Read from the query even when ShowAllMonths is false, but Apply writes it back
                // only when ShowAllMonths is true.
                AllMonths = _query.AllMonths;
            }

            if (_condition != null)
            {
                switch (_condition.OperatorType)
                {
                    case OperatorType.Equals:
                        Selection = SelectionMode.ByDate;

                        Date = GetDate(_condition.Criteria.FirstOrDefault(), Date);
                        break;

                    case OperatorType.Between:
                        Selection = SelectionMode.ByRange;

                        Date = GetDate(_condition.Criteria.FirstOrDefault(), Date);
                        // A missing or null second criterion gives an EndDate equal to the Date
                        // just parsed.
                        EndDate = GetDate(_condition.Criteria.ElementAtOrDefault(1), Date);
                        break;

                    case OperatorType.In:
                        Selection = SelectionMode.ByMonth;

                        foreach (var val in _condition.Criteria)
                        {
                            // Each stored month keeps its first six characters and gets day 01
                            // appended, so "20240300" written by Apply parses as 1 March 2024.
                            SetPeriod(Years, GetDate(val.Substring(0, 6) + "01", default(DateTime)));
                        }

                        break;
                }
            }
        }

        public bool ShowAllMonths
        {
            get
            {
                return _showAllMonths;
            }
        }

        public bool AllMonths
        {
            get
            {
                return _allMonths;
            }
            set
            {
                if (_allMonths != value)
                {
                    _allMonths = value;
                    OnPropertyChanged("AllMonths");
                }
            }
        }

        /// <summary>
        /// Also raises change notices for the three IsSelectedBy flags, since all of them are
        /// derived from this one field.
        /// </summary>
        public SelectionMode Selection
        {
            get
            {
                return _selection;
            }
            set
            {
                if (_selection != value)
                {
                    _selection = value;
                    OnPropertyChanged("Selection");
                    OnPropertyChanged("IsSelectedByDate");
                    OnPropertyChanged("IsSelectedByRange");
                    OnPropertyChanged("IsSelectedByMonth");
                }
            }
        }

        /// <summary>
        /// The assigned value is not used: any assignment, true or false, switches Selection to
        /// ByDate.
        /// </summary>
        public bool IsSelectedByDate
        {
            get
            {
                return _selection.Equals(SelectionMode.ByDate);
            }
            set
            {
                Selection = SelectionMode.ByDate;
                OnPropertyChanged("IsSelectedByDate");
            }
        }

        public bool IsSelectedByRange
        {
            get
            {
                return _selection.Equals(SelectionMode.ByRange);
            }
            set
            {
                Selection = SelectionMode.ByRange;
                OnPropertyChanged("IsSelectedByRange");
            }
        }

        public bool IsSelectedByMonth
        {
            get
            {
                return _selection.Equals(SelectionMode.ByMonth);
            }
            set
            {
                Selection = SelectionMode.ByMonth;
                OnPropertyChanged("IsSelectedByMonth");
            }
        }

        public DateTime Date
        {
            get
            {
                return _date;
            }
            set
            {
                if (_date != value)
                {
                    _date = value;
                    OnPropertyChanged("Date");
                }
            }
        }

        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                if (_endDate != value)
                {
                    _endDate = value;
                    OnPropertyChanged("EndDate");
                }
            }
        }

        public ObservableCollection<YearItem> Years { get; private set; }

        /// <summary>
        /// Returns false and leaves the condition untouched when CanApply fails. Otherwise the
        /// condition's criteria are replaced with a newly built list.
        /// </summary>
        public override bool Apply()
        {
            if (CanApply())
            {
                var criteria = new List<string>();
                switch (Selection)
                {
                    case SelectionMode.ByDate:
                        _condition.OperatorType = OperatorType.Equals;
                        criteria.Add(Date.ToString("yyyyMMdd"));
                        break;
                    case SelectionMode.ByRange:
                        _condition.OperatorType = OperatorType.Between;
                        criteria.Add(Date.ToString("yyyyMMdd"));
                        criteria.Add(EndDate.ToString("yyyyMMdd"));
                        break;
                    case SelectionMode.ByMonth:
                        _condition.OperatorType = OperatorType.In;
                        foreach (var year in Years)
                        {
                            foreach (var month in year.Months)
                            {
                                if (month.IsSelected)
                                {
                                    // Months are written as year and month followed by a literal
                                    // "00", e.g. March 2024 as "20240300", and Init reads them
                                    // back by their first six characters. Years and months are
                                    // visited in tree order, so the criteria come out in date
                                    // order.
                                    criteria.Add(new DateTime(year.Year, month.MonthNumber, 1).ToString("yyyyMM00"));
                                }
                            }
                        }
                        break;
                }

                _condition.Criteria = criteria;

                if (ShowAllMonths && _query != null)
                {
                    _query.AllMonths = AllMonths;
                }

                return true;
            }

            return false;
        }

        public override bool CanApply()
        {
            switch (Selection)
            {
                case SelectionMode.ByDate:
                    break;
                case SelectionMode.ByRange:
                    // The range must end strictly after it starts, so an equal or earlier end date
                    // is refused.
                    if (EndDate <= Date)
                    {
                        return false;
                    }
                    break;
                case SelectionMode.ByMonth:
                    // Passes when any year or any month in the tree is ticked.
                    return Years.Any(y => y.IsSelected == true || y.Months.Any(m => m.IsSelected == true));
                default:
                    return false;
            }

            return true;
        }
    }
}
