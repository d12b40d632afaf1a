using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    ///     ViewModel of a condition on a segment schema element
    /// </summary>
    public class SegmentConditionViewModel : ConditionViewModelBase
    {
        private readonly ISchemaElement _element;

        /// <summary>
        ///     Creates a new instance of <see cref="SegmentConditionViewModel" />
        /// </summary>
        /// <param name="schemaDescription">The condition schema description</param>
        /// <param name="id">The id</param>
        /// <param name="condition">A corresponding instance of <see cref="ICondition" /> interface</param>
        /// <param name="element">A corresponding instance of <see cref="ISchemaElement" /> interface</param>
        public SegmentConditionViewModel(string schemaDescription, int id, ICondition condition,
            ISchemaElement element, ISegmentManager segMgr)
            : base(schemaDescription, id, condition)
        {
            _element = element;
            Values = new BindingList<SegmentAllowValueItem>();

            // Alphanumeric query elements keep only the query values in their given order; other
            // types merge query and regular values, keep the first entry per Value, and sort by
            // Description.
            var list = new List<IAllowValue>();
            if (_element.SchemaType == SchemaType.AlphanumericQuery)
                list = _element.AllowValues.ValuesForQuery.ToList();
            else
                list = _element.AllowValues.ValuesForQuery
                    .Union(_element.AllowValues.Values)
                    .GroupBy(v => v.Value)
                    .Select(v => v.FirstOrDefault())
                    .OrderBy(v => v.Description).ToList();

            // A "?" value is kept out of any sorting and always appended last.
            var specialValue = list.FirstOrDefault(v => v.Value.ToString() == "?");
            if (specialValue != null)
            {
                list.Remove(specialValue);
                var testValue = 0f;
                // Numeric order is used only when every remaining value parses as a float, so "10"
                // sorts after "9" rather than before "2"; one non-numeric value keeps the
                // description order.
                if (list.All(v => float.TryParse(v.Value.ToString(), out testValue)))
                    list = list.OrderBy(v => float.Parse(v.Value.ToString())).ToList();
                list.Add(specialValue);
            }

            // Each value other than "?" must convert to an int segment id; values with no local
            // segment, including "?", are dropped from the list.
            foreach (var val in list)
            {
                if (val == specialValue)
                    continue;
                //Get the local segment, as the server one does not contain the AllowedValues
                var segment = segMgr.GetSegment(System.Convert.ToInt32(val.Value));
                if (segment != null)
                    Values.Add(new SegmentAllowValueItem(segment.IsUpToDate, segment.Type)
                    {
                        Value = val.Value.ToString(),
                        Description = val.Description
                    });
            }


            // Fill the ViewModel's data with the data from the microCondition instance
            Init();
        }

        public BindingList<SegmentAllowValueItem> Values { get; private set; }

        /// <summary>
        ///     Initializes/updates controls of UI.
        /// </summary>
        protected override void Init()
        {
            // A value shows as selected when the condition's criteria already contain it.
            foreach (var val in Values)
                val.IsSelected = _condition.Criteria.Any(c => c == val.Value);
        }

        /// <summary>
        ///     Applies changes made in UI to a microcondition.
        /// </summary>
        /// <returns>Success of the operation</returns>
        public override bool Apply()
        {
            // Zero selections leave the condition untouched and report failure.
            var selected = Values.Where(v => v.IsSelected);
            if (selected == null || selected.Count() < 1)
                return false;

            // One selection becomes Equal, several become MatchesOneOf; the criteria are then
            // replaced by the selected values.
            _condition.OperatorType = selected.Count() == 1 ? OperatorType.Equals : OperatorType.MatchesOneOf;
            _condition.Criteria.Clear();
            foreach (var val in selected)
                _condition.Criteria.Add(val.Value);

            return true;
        }

        public override bool CanApply()
        {
            return Values.Any(v => v.IsSelected);
        }
    }
}
