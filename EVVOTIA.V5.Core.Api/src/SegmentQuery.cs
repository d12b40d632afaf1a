namespace EVVOTIA.V5.Core.Api
{
    /// <summary>
    /// Container/Collection for segment conditions, that should be evaluated in-place (not negating each other)
    /// when compiling the segment.
    /// </summary>
    public class SegmentQuery : Interface.ISegmentQuery
    {
        private Interface.IQueryProperty<Interface.ICondition> _conditions = new QueryPropertyCondition(null);

        /// <summary>
        /// Gets query properties (the query at this point) as ordered dictionary of filter, which should be attached to matching subjects.
        /// A <see cref="Condition"/> is added to <see cref="Interface.ISchemaElement"/> collection only when it is mapped to Subject's <see cref="Interface.IItem"/> or <see cref="Interface.IAttribute"/> collection.
        /// E.g. Values <see cref="Interface.IValue"/> can be filtered only for Items and Attributes that are in Subject scope, but not outside Subject Scope (global).
        /// </summary>
        public Interface.IQueryProperty<Interface.ICondition> Conditions => _conditions;

        /// <summary>
        /// Creates a condition via factory (for code layers support reasons).
        /// </summary>
        /// <returns>A condition object.</returns>
        public Interface.ICondition CreateCondition() {
            return new Condition();
        }

        /// <summary>
        /// Gets/Sets whether is condition global on subject. 
        /// </summary>
        public bool IsGlobal { get; set; }

        /// <summary>
        /// Clones current segment query
        /// </summary>
        /// <returns>A cloned instance of ISegmentQuery</returns>
        public Interface.ISegmentQuery Clone()
        {
            var sq = new SegmentQuery();

            foreach (var c in Conditions.ToEnumerable())
            {
                // This call's result is discarded; only the next condition is used.
                CreateCondition();
                var nwCond = CreateCondition();
                // Criteria is assigned by reference, so the clone and original share the same
                // criteria collection unless it is replaced.
                nwCond.Criteria = c.Value.Criteria;
                nwCond.IsExclude = c.Value.IsExclude;
                ((Condition)nwCond).ItemDataType = ((Condition)c.Value).ItemDataType;
                nwCond.OperatorType = c.Value.OperatorType;

                // Keys are the same schema element instances, so the clone's conditions apply to
                // the same elements.
                sq.Conditions.Add(c.Key, nwCond);            
            }
            
            sq.IsGlobal = this.IsGlobal;

            return sq;
        }
    }
}
