/*
 * Builds a one-line readable text for a condition paired with its schema element. The static
 * ValuesNotPresent flag records whether any criterion lacked a known description; every call
 * overwrites it, so it must be read right after Convert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI.Utility
{
    public static class ConditionFormatter
    {
        public static bool ValuesNotPresent = false;

        public static string Convert(object value)
        {
            ValuesNotPresent = false;
            // Anything that is not a KeyValuePair of schema element and condition, including null,
            // gives an empty string.
            var condition = value as KeyValuePair<ISchemaElement, ICondition>?;
            if (condition == null)
                return "";
            String criteria = string.Empty;
            if (condition.Value.Key.ConditionType == ConditionType.AllowValues)
            {
                bool anyUnknownValues = false;
                criteria = string.Join(", ",
                    condition.Value.Value.Criteria.ToList().Select(c =>
                    {
                        // Merges ValuesForQuery and Values and keeps the first entry for each
                        // Value, so a ValuesForQuery entry wins over a Values entry with the same
                        // Value; the criterion is matched against that Value's string form.
                        IAllowValue allowValue = condition.Value.Key.AllowValues.ValuesForQuery
                            .Union(condition.Value.Key.AllowValues.Values)
                            .GroupBy(v => v.Value).Select(v => v.FirstOrDefault()).ToList().FirstOrDefault(av => av.Value.ToString().Equals(c));

                        // An unmatched criterion is shown as its raw text and sets the flag.
                        if (allowValue == null)
                        {
                            anyUnknownValues = true;
                            return c;
                        }

                        return allowValue.Description;


                    }));
                ValuesNotPresent = anyUnknownValues;
            }
            else
            {
                criteria = string.Join(", ", condition.Value.Value.Criteria.ToList());
            }
            // When the parent's DataType is above zero, the parent description comes first:
            // parent, element, operator text, then the criteria joined by ", ".
            if (condition.Value.Key.Parent != null && condition.Value.Key.Parent.DataType > 0)
                return condition.Value.Key.Parent.Description + " " + condition.Value.Key.Description + " " + OperatorTypeConverter.Instance.Convert(new object[] { condition.Value.Value.OperatorType, condition.Value.Value.IsExclude }, null, null, null) + " " + criteria;
            return condition.Value.Key.Description + " " + OperatorTypeConverter.Instance.Convert(new object[] { condition.Value.Value.OperatorType, condition.Value.Value.IsExclude }, null, null, null) + " " + criteria;
        }
    }
}
