/*
 * Builds a history row for a schema element. Its criteria text is rebuilt on each read from the
 * selected periods of the given years, while the history values are what it reports as its
 * condition or history. Exclusion is always off and the operator is always equals.
 */
using EVVOTIA.V5.Core.Api.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// History row whose criteria text lists the periods selected in each year.
    /// </summary>
    public class SchemaItemHistoriesViewModel:SchemaItemViewModel
    {
        IEnumerable<IHistoryValue> _historyValues;
        IEnumerable<YearItem> _yearItems;

        public SchemaItemHistoriesViewModel(ISchemaElement schemaElement, IEnumerable<IHistoryValue> historyValues, IEnumerable<YearItem> yearItems): base(schemaElement)
        {
            _schemaElement = schemaElement;
            _historyValues = historyValues;
            _yearItems = yearItems;
            _isCondition = false;
        }

        public IEnumerable<YearItem> YearItems
        {
            get
            {
                return _yearItems;
            }
            set
            {
                _yearItems = value;
            }
        }

        public IEnumerable<IHistoryValue> HistoryValues
        {
            get
            {
                return _historyValues;
            }
            set
            {
                _historyValues = value;
            }
        }

        /// <summary>
        /// Reports the history values, not the year items that drive Criteria.
        /// </summary>
        public override object ConditionOrHistory
        {
            get
            {
                return _historyValues;
            }
        }

        public override bool IsExclude
        {
            get
            {
                return false;
            }
        }
        
        /// <summary>
        /// Walks the years in their given order and, within each year, its periods, adding one
        /// label per selected period. For example, year 2021 with periods 0 and 3 selected gives
        /// "2021, Mar-21" for element 500026 under an English culture.
        /// </summary>
        public override string Criteria
        {
            get
            {
                if (_yearItems == null)
                    return "";

                //Get selected history year and months
                List<string> result = new List<string>();
                foreach(YearItem item in _yearItems)
                {
                    foreach(PeriodItem period in item.Periods)
                    {
                        if (period.IsSelected)
                        {
                            // Period 0 stands for the whole year.
                            if (period.PeriodNumber == 0)
                            {
                                DateTime date = new DateTime(item.Year, 1, 1);
                                result.Add(date.ToString("yyyy"));
                            }
                            else if(_schemaElement.Id == 500026)
                            {
                                // The period number is used as the month, so it must lie from 1 to
                                // 12 or the DateTime constructor throws. The month abbreviation
                                // follows the current culture.
                                DateTime date = new DateTime(item.Year, period.PeriodNumber, 1);
                                result.Add(date.ToString("MMM-yy"));
                            }
                            else
                            {
                                // Other elements show the period's own name, then a space and the
                                // year number.
                                result.Add(period.PeriodName + " " + item.Year);
                            }
                        }
                    }
                }
                // No years with a selected period yields an empty string.
                return String.Join(", ", result);
            }
        }

        public override OperatorType OperatorType
        {
            get
            {
                // Histories always report EQUALS.
                return OperatorType.Equals; //Don't use enumeration = 0.
            }
        }
    }
}
