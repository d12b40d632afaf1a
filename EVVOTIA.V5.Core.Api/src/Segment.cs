using System;
using System.Collections.Generic;
using System.Linq;

namespace EVVOTIA.V5.Core.Api
{
    /// <summary>
    /// A collection of ISegmentQuery.
    /// </summary>
    public class Segment : Interface.ISegment
    {
        /// <summary>
        /// System Id
        /// </summary>
        public int Id { get; internal set; }

        /// <summary>
        /// Type of segment.
        /// </summary>
        public Interface.SegmentType Type { get; set; }

        /// <summary>
        /// Shows, whether any of the <see cref="Interface.ISegmentQuery"/> definned in this segment has unsaved changes.
        /// </summary>
        public bool IsUpToDate { get; internal set; }

        /// <summary>
        /// Segment Query Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Segment Description (Full text).
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Returns all query definitions in this segment as explicit per interface member
        /// </summary>
        public IList<Interface.ISegmentQuery> SegmentQueries => _segmentQueries;

        private IList<Interface.ISegmentQuery> _segmentQueries = new List<Interface.ISegmentQuery>();

        /// <summary>
        /// Link to active session (gained from <see cref="Interface.ISegmentManager"/>.
        /// </summary>
        public Interface.ISession session { get; protected internal set; }

        /// <summary>
        /// load conditions
        /// </summary>
        public void Load()
        {
            var subjGroup = this.session.GetSubjectGroup();

            var core = new Evvotia_V5_Core_Api_CoreWrapper.SegmentCoreWrapper()
            {
                Id = this.Id
            };

            var cnds = core.LoadConditions();

            int queryId = -1;

            SegmentQuery query = null;

            foreach (var coreCondition in cnds)
            {
                // Condition rows are grouped into queries by queryId: a new SegmentQuery starts
                // each time the id changes from the previous row.
                if (queryId != coreCondition.queryId)
                {
                    query = new SegmentQuery();
                    query.IsGlobal = false;
                    // Only the first query built takes its global flag from the stored row; every
                    // later query is forced to non-global.
                    if (queryId == -1)
                    {
                        query.IsGlobal = coreCondition.isGlobal;
                    }
                    queryId = coreCondition.queryId;
                    // Rows that share a queryId must arrive together; the same id reappearing
                    // after another id starts a second query rather than rejoining the first.
                    this._segmentQueries.Add(query);
                }

                Interface.ISchemaElement itm;
                itm = subjGroup.Subjects
                                .SelectMany(s => s.AllItemsAttributes.Where(item => (item as SchemaElement).CoreId == coreCondition.itemId))
                                .FirstOrDefault();
                // Matching on subject-level attributes is tried first; attributes nested under
                // items are searched only when that finds nothing.
                if (itm == null) {
                    itm = subjGroup.Subjects
                                    .SelectMany(s => s.Items.SelectMany(item => (item as Item).Attributes.Where(it => (it as SchemaElement).CoreId == coreCondition.itemId)))
                                    .FirstOrDefault();
                    if (itm == null) {
                        // A condition whose item id matches no schema element in the subject group
                        // is dropped, so a later Save writes the segment back without it.
                        continue;
                    }
                }
                Condition cond = new Condition();
                cond.IsExclude = coreCondition.isExclude;
                cond.OperatorType = coreCondition.predicate;
                NeutraliseFormatting(coreCondition, itm, cond);
                
                cond.ItemDataType = coreCondition.itemDataType;

                query.Conditions.Add(itm, cond);
            }
        }

        private static void NeutraliseFormatting(Evvotia_V5_Core_Api_CoreWrapper.ConditionCoreWrapper coreCondition, Interface.ISchemaElement itm, Condition cond)
        {
            /* 
                * It is necessary to round criteria, since they are based on core ids, which perform rounding to schema element's precision,
                * so that presentation layer will show proper values and not, for instance, 0.09999996 (when precision is 1), even though expected value is 0.1
                * Similar situation is with currencies, where schema element has precision 2,
                * however core ids are based on 3 decimal places, so for example 0.105 is returned from db,
                * even though expected value is 0.11
                */
            if (itm.DataType == Interface.DataType.Float)
            {
                List<string> s = new List<string>();
                float v = 0;
                foreach (string number in coreCondition.lstCriteria)
                {
                    v = 0;
                    // Criteria that do not parse as float are silently left out, so a float
                    // condition can end up with fewer criteria than were stored.
                    if (float.TryParse(number, out v))
                    {
                        // Values are formatted with the element's precision, e.g. "0.09999996" at
                        // precision 1 becomes "0.1", and "0.105" at precision 2 gives "0.11" only
                        // if the float parses just above 0.105.
                        s.Add(v.ToString("F" + itm.Precision.ToString()));
                    }
                }
                cond.Criteria = s;
            }
            else
            {
                // Non-float criteria are passed through unchanged.
                cond.Criteria = coreCondition.lstCriteria;
            }
        }

        /// <summary>
        /// save conditions
        /// </summary>
        public void Save()
        {
            var core = new Evvotia_V5_Core_Api_CoreWrapper.SegmentCoreWrapper()
            {
                Id = this.Id,
                Name = this.Name,
                Text = this.Description,
                Type = new string((char)this.Type, 1) // hack in core, but near future will be stored in core as ascii inside byte
            };

            List<Evvotia_V5_Core_Api_CoreWrapper.ConditionCoreWrapper> lstCoreCond = new List<Evvotia_V5_Core_Api_CoreWrapper.ConditionCoreWrapper>();

            // Query ids are written as 0, 1, 2 in list order, so Load rebuilds queries in the same
            // order; ids read earlier are not kept.
            int queryId = 0;
            foreach (Interface.ISegmentQuery query in this.SegmentQueries)
            {
                foreach (KeyValuePair<Interface.ISchemaElement, Interface.ICondition> c in query.Conditions.ToEnumerable())
                {
                    Evvotia_V5_Core_Api_CoreWrapper.ConditionCoreWrapper coreCondition = new Evvotia_V5_Core_Api_CoreWrapper.ConditionCoreWrapper();
                    Interface.ISchemaElement itm = c.Key;
                    Condition cond = (Condition)c.Value;

                    // The global flag is repeated on every condition row, but Load reads it only
                    // from the very first row.
                    coreCondition.isGlobal = query.IsGlobal;
                    coreCondition.itemDataType = cond.ItemDataType;
                    coreCondition.isExclude = cond.IsExclude;
                    coreCondition.itemId = ((SchemaElement)itm).CoreId;
                    coreCondition.predicate = cond.OperatorType;

                    /* 
                     * The effect we need to acchieve is the following:
                     * When there is defined value to be equal to 0.09999 with precision 1;
                     * One would expect the value to be rounded down to 0.1 and; [before this change was not happening]
                     * When there is defined a value to be least to 0.09999 with precision 1;
                     * One would expect the value to be taken as it is, because that is what user defined! [also this is necessary to implement, because its going to lead to inconsistent results]
                     * For that reason, in this place in the code, precision is applied to criteria values before they are stored into core,
                     * so they would fit the expectation
                     */
                    if (itm.DataType == Interface.DataType.Float)
                    {
                        float f = 0;
                        foreach (string s in cond.Criteria)
                        {
                            f = 0;
                            // As on Load, unparsable float criteria are dropped, and parsing
                            // follows the current thread culture.
                            if (float.TryParse(s, out f))
                            {
                                coreCondition.lstCriteria.Add(Convert.ToString(f.ToString("F" + itm.Precision.ToString())));
                            }
                        }
                    }
                    else
                    {
                        coreCondition.lstCriteria = c.Value.Criteria.ToList();
                    }
                    
                    coreCondition.queryId = queryId;
                    lstCoreCond.Add(coreCondition);
                }
                queryId++;
            }

            core.conditions = lstCoreCond;

            // Id 0 marks a segment not yet stored in core, which is inserted; any other id updates
            // the existing segment.
            if (this.Id == 0)
            {
                core.Save();
            }
            else
            {
                core.ModifySegment();
            }

            // The id is read back after saving so a newly inserted segment gets the id core
            // assigned.
            this.Id = core.Id;
        }


        /// <summary>
        /// execute segment - builds sql calls for spotfire etc. 
        /// it is called from Presentation Layer when segment is opened.
        /// </summary>
        public void Execute()
        {
            // Runs with only the stored id, so unsaved changes to name, queries or conditions are
            // not part of this run.
            var core = new Evvotia_V5_Core_Api_CoreWrapper.SegmentCoreWrapper() { Id = this.Id };
            core.Execute();
        }

        public Interface.ISegmentQuery CreateSegmentQuery()
        {
            return new SegmentQuery();
        }
    }
}
