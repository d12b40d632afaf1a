/*
 * Presents one condition on a schema element as a row, exposing the condition's exclude flag,
 * operator and criteria through the abstract members of its base. Criteria turns the raw criterion
 * strings into display text. Values of a list-type element become their allowed-value
 * descriptions. Decimal values are shown with the element's precision. Month values are decoded
 * from yyyyMMdd-style digits. All other values are joined as they are.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVVOTIA.V5.Core.UI
{
    public class SchemaItemConditionsViewModel:SchemaItemViewModel
    {
        ICondition _condition;

        public SchemaItemConditionsViewModel(ISchemaElement schemaElement, ICondition condition): base(schemaElement)
        {
            _condition = condition;
            // Marks the base as a condition row, so IsCondition reads true and IsHistory reads
            // false.
            _isCondition = true;
        }

        #region Public Properties

        public ICondition Condition
        {
            get
            {
                return _condition;
            }
        }

        public override object ConditionOrHistory
        {
            get
            {
                return _condition;
            }
        }

        public override bool IsExclude
        {
            get
            {
                return _condition.IsExclude;
            }
        }

        public override string Criteria
        {
            get
            {
                if (_schemaElement.ConditionType == ConditionType.LIST)
                {
                    string seperator = ", ";
                    List<string> criteria = _condition.Criteria.ToList();
                    // Rebuilds the allowed-value list for every criterion it translates.
                    Func<string, string> getAllowValueDescriptionByValue = delegate(string c)
                    {
                        // For LOV elements only the query values are used. Otherwise the query
                        // values and the regular values are merged and de-duplicated by Value.
                        // Union yields the first sequence first, and GroupBy keeps source order,
                        // so a query value's entry wins over a regular one with the same Value.
                        var allowValues = _schemaElement.SchemaType == SchemaType.LOV ? _schemaElement.AllowValues.ValuesForQuery.ToList() : _schemaElement.AllowValues.ValuesForQuery.Union(_schemaElement.AllowValues.Values).GroupBy(v => v.Value).Select(v => v.FirstOrDefault()).ToList();
                        // Matches the criterion string exactly against each allowed value's
                        // ToString text.
                        var allowValue = allowValues.FirstOrDefault(av => av.Value.ToString().Equals(c));
                        if (allowValue == null)
                        {
                            // Unmatched criteria show as "?". For example, criteria "1","9" with
                            // only 1 allowed as "Yes" display as "Yes, ?".
                            return "?";
                        }
                        else
                        {
                            return allowValue.Description;
                        }
                    };

                    return String.Join(seperator, criteria.Select(getAllowValueDescriptionByValue));
                }
                else //String, Month, Year, Numeric, Decimal
                {
                    if (_schemaElement.DataType == DataType.DECIMAL)
                    {
                        // float.Parse uses the current culture and throws on text that is not a
                        // number. The exception leaves this getter.
                        float[] values = Array.ConvertAll(_condition.Criteria.ToArray(), float.Parse);
                        // Builds one zero per digit of precision after the point. For example,
                        // Precision 2 gives "0.00", so "3.14159" shows as "3.14".
                        string formatting = "0." + new string('0', _schemaElement.Precision);
                        return String.Join(", ", values.Select(s => s.ToString(formatting)));
                    }
                    else if (_schemaElement.DataType == DataType.MONTH)
                    {
                        List<string> values = new List<string>();

                        foreach (string s in _condition.Criteria)
                        {
                            // Each criterion must be at least eight digits laid out year, month,
                            // day. Shorter text, or an out-of-range month or day, throws from
                            // Substring, int.Parse or DateTime.
                            int year = int.Parse(s.Substring(0, 4));
                            int month = int.Parse(s.Substring(4, 2));
                            int day = int.Parse(s.Substring(6, 2));

                            // A zero day with a zero month shows only the year. A zero day with a
                            // month shows the abbreviated month and two-digit year. Otherwise the
                            // culture's short date is shown.
                            if (day == 0)
                            {
                                if (month == 0)
                                {
                                    DateTime date = new DateTime(year, 1, 1);
                                    values.Add(date.ToString("yyyy"));
                                }
                                else
                                {
                                    DateTime date = new DateTime(year, month, 1);
                                    values.Add(date.ToString("MMM-yy"));
                                }
                            }
                            else
                            {
                                DateTime date = new DateTime(year, month, day);
                                values.Add(date.ToShortDateString());
                            }
                        }

                        return String.Join(", ", values.ToList());
                    }
                    else
                    {
                        // String, year and numeric criteria are shown without conversion.
                        return String.Join(", ", _condition.Criteria.ToList());
                    }
                }
            }
        }

        public override OperatorType OperatorType
        {
            get
            {
                return _condition.OperatorType;
            }
        }

        #endregion Public Properties

    }
}
