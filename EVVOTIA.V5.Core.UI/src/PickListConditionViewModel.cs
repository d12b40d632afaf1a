/*
 * Edits a condition that selects values from a list of allowed values, with an option to exclude
 * them. The constructor builds the displayed list once, sorted and deduplicated, and marks each
 * entry as coded or not. Init ticks the entries whose value is in the criteria, and Apply writes
 * the ticked values back into the same criteria list.
 */
namespace EVVOTIA.V5.Core.UI
{
    using EVVOTIA.V5.Core.Api.Interface;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    public class PickListConditionViewModel : ConditionViewModelBase
    {
        private bool _isExclude;
        public PickListConditionViewModel(string schemaDescription, int id, ICondition condition,
            ISchemaElement element
            )
            : base(schemaDescription, id, condition)
        {
            Values = new BindingList<AllowValueItem>();
            var values = new List<IAllowValue>();

            if (element.SchemaType == SchemaType.UserDefined)
            {
                values =
                    element.AllowValues.ValuesForQuery.OrderBy(v => v.Description).ToList();
            }
            else
            {
                // Query values come before the full value set in the union, so when both hold the
                // same value, grouping by Value keeps the query entry.
                values =
                    element.AllowValues.ValuesForQuery.Union(element.AllowValues.Values).GroupBy(v => v.Value).Select(
                        v => v.FirstOrDefault()).OrderBy(v => v.Description).ToList();
            }

            // The "?" entry is moved to the end. Only in that case is a list whose other values
            // are all numbers re-sorted by number, so values "10", "2" and "?" end up as 2, 10, ?.
            var emptyValue = values.FirstOrDefault(v => v.Value.ToString() == "?");
            if (emptyValue != null)
            {
                values.Remove(emptyValue);
                float testValue = 0;
                if (values.All(v => float.TryParse(v.Value.ToString(), out testValue)))
                    values = values.OrderBy(v => float.Parse(v.Value.ToString())).ToList();
                values.Add(emptyValue);
            }

            foreach (var allowValue in values)
            {

                // An entry is coded when it is among the query values; entries that came only from
                // the full value set are not.
                var isCoded = element.AllowValues.ValuesForQuery.Any(v => v.Value == allowValue.Value);

                Values.Add(new AllowValueItem { Value = allowValue.Value.ToString(), Description = allowValue.Description, IsCoded = isCoded });

            }

            Init();
        }

        protected override void Init()
        {
            IsExclude = _condition.IsExclude;

            foreach (var val in Values)
            {
                val.IsSelected = _condition.Criteria.Any(c => c == val.Value);
            }
        }

        public override bool Apply()
        {
            IEnumerable<AllowValueItem> input = this.Values.Where(v => v.IsSelected);

            // Returns false without touching the condition when nothing is ticked.
            if (input == null || input.Count() < 1)
            {
                return false;
            }

            _condition.IsExclude = this.IsExclude;
            _condition.OperatorType = input.Count() == 1 ? OperatorType.Equals : OperatorType.In;

            ((List<string>)_condition.Criteria).Clear();
            foreach (var val in input)
            {
                ((List<string>)_condition.Criteria).Add(val.Value);
            }

            return true;
        }

        public override bool CanApply()
        {
            return this.Values.Any(v => v.IsSelected);
        }

        public bool IsExclude
        {
            get
            {
                return _isExclude;
            }
            set
            {
                if (value != _isExclude)
                {
                    _isExclude = value;
                    OnPropertyChanged("IsExclude");
                }
            }
        }

        public BindingList<AllowValueItem> Values { get; private set; }

        /// <summary>
        /// Returns a visibility name for binding: "Visible" when any entry is not coded, else
        /// "Collapsed".
        /// </summary>
        public string HasNotCodedOnVehicles
        {
            get
            {
                if (Values.Any(v => v.IsCoded == false))
                {
                    return "Visible";
                }
                return "Collapsed";
            }
        }
    }
}
