/*
 * Keeps a query's selections, conditions, history, flags and price settings in managed objects and
 * syncs them with a native query core wrapper. Initialise has to be called before most members,
 * because it stores the core wrapper and creates the selection, condition and history collections.
 * With synchronise set, it also restores saved state by matching stored core IDs against the items
 * and attributes of SubjectGroup. Run writes everything back to the core in a fixed order, runs
 * the native query, and builds vehicles from the core's sorted indexes. It then picks a benchmark
 * vehicle. The merge helpers add default selections and sort orders, or copy entries from another
 * query, and never overwrite keys that are already present.
 */
namespace EVVOTIA.V5.Core.Api
{
    using EVVOTIA.V5.Core.Api.Interface;
    using Evvotia_V5_Core_Api_CoreWrapper;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Globalization;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Query primarily holding selections and/or conditions to be used when running a query
    /// </summary>
    public class Query: QueryInfo, IQuery, IDisposable
    {
        /// <summary>
        /// Logger named after the declaring type, which is found by reflection on the static
        /// initializer's method.
        /// </summary>
        public static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Members
        /// <summary>
        /// Starts as an empty Prices, so PricesSettings is usable before LoadPriceSettings fills
        /// it.
        /// </summary>
        private Prices _prices = new Prices();
        /// <summary>
        /// Created by Initialise; until then this and the other two collections are null, and
        /// Selections, Conditions and History return null.
        /// </summary>
        private QueryPropertySelection _selections;
        private QueryPropertyCondition _conditions;
        private QueryPropertyHistory _history;
        private ISession _session;
        /// <summary>
        /// Null until Initialise runs; nearly every load, save, commit and run method dereferences
        /// it.
        /// </summary>
        private QueryCoreWrapper _queryCore = null;
        #endregion

        #region Properties

        /// <summary>
        /// Read from the core by LoadFlags and written back by SaveFlags on each Run.
        /// </summary>
        public bool IsUnique { get; set; }
        public bool EnableOptionsIncentives { get; set; }
        /// <summary>
        /// Only read or written when the session reports full specs support; otherwise it keeps
        /// whatever value it already has.
        /// </summary>
        public bool IsFullSpecsFilter { get; set; }

        public IPrices PricesSettings
        {
            get
            {
                return _prices;
            }
            set
            {
                // The setter uses an "as" cast, so assigning an IPrices that is not a Prices
                // stores null.
                _prices = value as Prices;
            }
        }

        public ISession Session { get { return _session; } }
        public IQueryProperty<ISelection> Selections { get { return _selections; } }
        public IQueryProperty<ICondition> Conditions { get { return _conditions; } }
        public IQueryProperty<IEnumerable<IHistoryValue>> History { get { return _history; } }
        /// <summary>
        /// Must be set before Initialise is called with synchronise, and before GetVehicles,
        /// because both search this group.
        /// </summary>
        public ISubjectGroup SubjectGroup { get; internal set; }

        /// <summary>
        /// This will be filled only when from buildset
        /// </summary>
        public override bool HasConditions
        {
            get
            {
                // Count() walks the whole sequence just to test for at least one element.
                return Conditions != null && Conditions.ToEnumerable().Count() > 0;
            }
        }

        /// <summary>
        /// This will be filled only when from buildset
        /// </summary>
        public override bool HasSelections
        {
            get
            {
                return Selections != null && Selections.ToEnumerable().Count() > 0;
            }
        }

        /// <summary>
        /// Together with BenchmarkVehicleDataDate and BenchmarkVehicleIndex, this is filled during
        /// a synchronising Initialise; Run treats zero as not set when it picks the benchmark
        /// vehicle.
        /// </summary>
        public int BenchmarkVehicleUID { get; set; }
        public int BenchmarkVehicleDataDate { get; set; }
        public int BenchmarkVehicleIndex { get; set; }
        public bool AllMonths { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Only stores the session; the query cannot load, save or run until Initialise supplies a
        /// core wrapper.
        /// </summary>
        public Query(Session session)
        {
            _session = session;
        }

        /// <summary>
        /// Standard dispose pattern; because Dispose(bool) has an empty body, disposing releases
        /// nothing and only suppresses the finalizer.
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }


        /// <summary>
        /// The finalizer routes through the same Dispose(bool) with disposing false, so clean-up
        /// logic would live in one place.
        /// </summary>
        ~Query()  
        {  
             // Do not re-create Dispose clean-up code here.  
             // Calling Dispose(false) is optimal in terms of 
             // readability and maintainability.
             Dispose(false); 
        }

        #endregion





        #region Internal

        /// <summary>
        /// Calling it again replaces all three collections, dropping any unsaved selections,
        /// conditions or history. Only the selection collection gets this query as Parent.
        /// </summary>
        internal void Initialise(QueryCoreWrapper queryCore, bool synchronise = false)
        {
            _queryCore = queryCore;

            _selections = new QueryPropertySelection(_queryCore) { Parent = this };
            _conditions = new QueryPropertyCondition(_queryCore);
            _history = new QueryPropertyHistory(_queryCore);

            // LoadFlags reads _session.Database, so the session passed to the constructor must be
            // non-null.
            LoadFlags();
            LoadPriceSettings();

            // Restores the saved state: selections, conditions and history are looked up in
            // SubjectGroup by core ID, so SubjectGroup must already be assigned.
            if (synchronise)
            {
                this.LoadSelections(this.SubjectGroup);
                this.LoadConditions(this.SubjectGroup);
                this.LoadHistory(this.SubjectGroup);
                // The benchmark values come from static VehicleCoreWrapper calls, not from this
                // query's core wrapper.
                this.BenchmarkVehicleUID = VehicleCoreWrapper.GetBenchmarkUID();
                this.BenchmarkVehicleDataDate = VehicleCoreWrapper.GetBenchmarkDataDate();
                this.BenchmarkVehicleIndex = VehicleCoreWrapper.GetBenchmark();

                // A null Name marks a query with no name yet, so the name stored in the core is
                // adopted; an existing Name is kept.
                if (this.Name == null)
                {
                    // new query template;
                    this.Name = queryCore.GetQueryName();
                }
            }
        }

        #endregion

        #region Public Methods

        public bool AccumulateResults { get; set; }

        /// <summary>
        /// Conditions are left untouched. The sort-order merge runs last so that it sees only the
        /// freshly added default selections.
        /// </summary>
        public void OverrideSelectionWithDefault()
        {
            this.Selections.Clear();
            this.History.Clear();
            this.MergeSelectionWithDefault();
            this.MergeSortOrdersWithDefault();
        }

        /// <summary>
        /// For each default ID, items (through AllItemsAttributes) are searched first, and
        /// attributes under items only if no item matched. IDs that match nothing are skipped. Has
        /// is checked by Id and Code, so repeated IDs or elements already selected are not added
        /// twice.
        /// </summary>
        public void MergeSelectionWithDefault()
        {
            var subjectGroup = _session.GetSubjectGroup() as ISubjectGroup;

            // Get list of default selection IDs
            var defSelections = this._queryCore.LoadDefaultSelections();

            // For each default selection ID, check whether the corresponding
            // item or attribute is already in the query. If not, add it
            foreach (var selId in defSelections)
            {
                // First check whether it's an Item
                var item = subjectGroup.Subjects
                    .SelectMany(s => s.AllItemsAttributes.Where(i => i.Id == selId)).FirstOrDefault();
                
                if (item != null)
                {
                    // An element whose parent is a PotentialModel also brings in its parent, which
                    // is added before the element itself unless it is already selected.
                    if (item.Parent.SchemaType == SchemaType.PotentialModel)
                    {
                        if (!this.Selections.Has(item.Parent.Id, item.Parent.Code))
                        {
                            this.Selections.Add(item.Parent, this.CreateSelection());
                        }
                    }

                    if (!this.Selections.Has(item.Id, item.Code))
                    {
                        this.Selections.Add(item, this.CreateSelection());
                    }
                }
                else
                {
                    // Check whether it's an attribute
                    var attr = subjectGroup.Subjects
                        .SelectMany(s => s.Items.SelectMany(a => a.Attributes.Where(i => i.Id == selId))).FirstOrDefault();

                    if (attr != null)
                    {
                        if (attr.Parent.SchemaType == SchemaType.PotentialModel)
                        {
                            if (!this.Selections.Has(attr.Parent.Id, attr.Parent.Code))
                            {
                                this.Selections.Add(attr.Parent, this.CreateSelection());
                            }
                        }

                        if (!this.Selections.Has(attr.Id, attr.Code))
                        {
                            this.Selections.Add(attr, this.CreateSelection());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Default sort orders are applied only when every current selection has SortOrder.None; an
        /// empty selection set also passes. For example, if one selection is already ascending,
        /// nothing changes.
        /// </summary>
        public void MergeSortOrdersWithDefault()
        {
            // only apply default sort order if all selected elements have no sort order
            if (Selections.GetValues().TrueForAll(x => x.SortOrder == SortOrder.None))
            {
                // retrieve default SO selections
                var defaultSortElements = _session.GetDefaultSortOrderSelections(this, _session.GetSubjectGroup() as ISubjectGroup,
                                               _session.Database.IsVolumes);
                // for each default element, if the query selections contains the
                // element, assign default sort priority & direction
                foreach (var kvpSel in defaultSortElements.ToEnumerable())
                {
                    // The matching selection is found again by Id for each of the two assignments,
                    // so only the first selection with that Id is updated.
                    if (Selections.Has(kvpSel.Key))
                    {
                        Selections.ToEnumerable().FirstOrDefault(s => s.Key.Id == kvpSel.Key.Id).Value.SortOrder =
                            kvpSel.Value.SortOrder;
                        Selections.ToEnumerable().FirstOrDefault(s => s.Key.Id == kvpSel.Key.Id).Value.SortOrderPriority =
                            kvpSel.Value.SortOrderPriority;
                    }
                }
            }
        }

        #endregion

        #region Internal

        /// <summary>
        /// Fresh, empty selection; MergeSelectionWithDefault uses one per added element.
        /// </summary>
        public ISelection CreateSelection()
        {
            return new Selection();
        }

        public ICondition CreateCondition()
        {
            return new Condition();
        }


        //restores this.Selections to values saved to the database
        protected internal void LoadSelections(ISubjectGroup sg)
        {
            // Each saved core ID is searched in three tiers: subject items, then subject
            // attributes, then attributes of items. The first tier with any match wins, and every
            // match in that tier is added. The sort order is loaded by the saved ID: its Type is
            // cast to SortOrder and its Index becomes the priority. IDs with no match are dropped
            // silently.
            List<int> savedSelIds = _queryCore.LoadSelections();

            foreach (var selId in savedSelIds)
            {
                // first check items
                var itemsFound = from a in sg.Subjects.SelectMany(subject => subject.Items, (subject, item) => new { subject, item })
                                 where ((Item)a.item).CoreId == selId
                                 select a.item;
                // itemsFound is a deferred query, so Any() and the foreach each evaluate it over
                // the subject group.
                if (itemsFound.Any())
                {
                    foreach (Item item in itemsFound)
                    {
                        CoreSortOrder sortOrder = _queryCore.LoadSortOrder(selId);
                        Selection sel = new Selection
                        {
                            SortOrder = (SortOrder)sortOrder.Type,
                            SortOrderPriority = sortOrder.Index
                        };
                        Selections.Add(item, sel);
                    }
                }
                else // check attributes
                {
                    var attrsFound = from a in sg.Subjects.SelectMany(subject => subject.Attributes, (subject, attribute) => new { subject, attribute })
                                     where ((Attribute)a.attribute).CoreId == selId
                                     select a.attribute;
                    if (attrsFound.Any())
                    {
                        foreach (Attribute attr in attrsFound)
                        {
                            CoreSortOrder sortOrder = _queryCore.LoadSortOrder(selId);
                            Selection sel = new Selection
                            {
                                SortOrder = (SortOrder)sortOrder.Type,
                                SortOrderPriority = sortOrder.Index
                            };
                            Selections.Add(attr, sel);
                        }
                    }
                    else // conclude as an attribute of item
                    {
                        var itmAttrsFound = from a in sg.Subjects.SelectMany(subject => subject.Items, (subject, item) => new { subject, item })
                                            .SelectMany(a => a.item.Attributes, (a, attribute) => new { a, attribute })
                                            where ((Attribute)a.attribute).CoreId == selId
                                            select a.attribute;
                        if (itmAttrsFound.Any())
                        {
                            foreach (Attribute attr in itmAttrsFound)
                            {
                                CoreSortOrder sortOrder = _queryCore.LoadSortOrder(selId);
                                Selection sel = new Selection
                                {
                                    SortOrder = (SortOrder)sortOrder.Type,
                                    SortOrderPriority = sortOrder.Index
                                };
                                Selections.Add(attr, sel);
                            }
                        }
                    }

                }
            }
        }

        //restores the query conditions saved in the database
        protected internal void LoadConditions(ISubjectGroup sg)
        {
            // Uses the same three-tier lookup as LoadSelections. For each match, the condition is
            // loaded by the element's CoreId, and its exclude flag, operator and criteria are
            // copied into a new Condition, which is then added.
            List<int> savedCondIds = _queryCore.LoadConditions();

            foreach (var itemId in savedCondIds)
            {
                // check items only
                var itemsFound = from a in sg.Subjects.SelectMany(subject => subject.Items, (subject, item) => new { subject, item })
                                 where ((Item)a.item).CoreId == itemId
                                 select a.item;
                // ToList() here and the foreach below each run the deferred query, so the subject
                // group is scanned twice.
                if (itemsFound.ToList().Count > 0)
                {
                    foreach (Item item in itemsFound)
                    {
                        ConditionCoreWrapper condition = _queryCore.LoadItemConditions(item.CoreId);
                        var cond = new Condition();
                        cond.IsExclude = condition.isExclude;
                        cond.OperatorType = condition.predicate;
                        // Converts in place before the assignment, so the Condition receives the
                        // same list instance with values already formatted for its data type.
                        ConvertToLocal(condition.lstCriteria, item.DataType, item.Precision);
                        cond.Criteria = condition.lstCriteria;
                        ((QueryPropertyCondition)Conditions).Add(item, cond);
                    }
                }
                else
                {
                    // probably attributes?
                    var attrsFound = from a in sg.Subjects.SelectMany(subject => subject.Attributes, (subject, attribute) => new { subject, attribute })
                                     where ((Attribute)a.attribute).CoreId == itemId
                                     select a.attribute;
                    if (attrsFound.ToList().Count > 0)
                    {
                        foreach (Attribute attr in attrsFound)
                        {
                            ConditionCoreWrapper condition = _queryCore.LoadItemConditions(attr.CoreId);
                            var cond = new Condition();
                            cond.IsExclude = condition.isExclude;
                            cond.OperatorType = condition.predicate;
                            ConvertToLocal(condition.lstCriteria, attr.DataType, attr.Precision);
                            cond.Criteria = condition.lstCriteria;
                            ((QueryPropertyCondition)Conditions).Add(attr, cond);
                        }
                    }
                    else  // conclude as attribute of an item
                    {
                        // Fallback for IDs that belong to an attribute nested under an item rather
                        // than directly under a subject.
                        var attrsFndItem = from a in sg.Subjects.SelectMany(subject => subject.Items, (subject, item) => new { subject, item })
                                           .SelectMany(a => a.item.Attributes, (a, attribute) => new { a, attribute })
                                           where ((Attribute)a.attribute).CoreId == itemId
                                           select a.attribute;
                        if (attrsFndItem.ToList().Count > 0)
                        {
                            foreach (Attribute attr in attrsFndItem)
                            {
                                ConditionCoreWrapper condition = _queryCore.LoadItemConditions(attr.CoreId);
                                var cond = new Condition();
                                cond.IsExclude = condition.isExclude;
                                cond.OperatorType = condition.predicate;
                                ConvertToLocal(condition.lstCriteria, attr.DataType, attr.Precision);
                                cond.Criteria = condition.lstCriteria;
                                ((QueryPropertyCondition)Conditions).Add(attr, cond);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only Decimal criteria change. Each string is parsed as a Single with invariant culture
        /// and then formatted with "F" plus the precision in the current culture. For example,
        /// "1234.5" with precision 2 becomes "1234.50" under en-US and "1234,50" under de-DE. A
        /// string that does not parse throws FormatException, which reaches the caller.
        /// </summary>
        private void ConvertToLocal(List<string> criteria, DataType dt, int precision)
        {
            if (dt == DataType.Decimal)
            {
                List<string> localValues = new List<string>();
                // replace culture dependent . and , to Invariant
                foreach (string val in criteria)
                {
                    string convertedVal = Convert.ToSingle(val, CultureInfo.InvariantCulture).ToString("F" + precision.ToString());
                    localValues.Add(convertedVal);
                }
                // Clearing and refilling keeps the same list instance, so every holder of that
                // reference sees the converted values.
                criteria.Clear();
                criteria.AddRange(localValues);
            }
        }

        //restores the history dates saved in the database
        protected internal void LoadHistory(ISubjectGroup sg)
        {
            // Saved IDs are cross-joined with subjects to find matching subject items, attributes
            // of items and subject attributes. Unlike the selection and condition loads, all three
            // tiers are concatenated rather than stopping at the first hit, so an ID matching in
            // several places yields several elements. Each element keeps only the History values
            // whose ToString() appears in the date strings stored for it in the core.
            List<int> savedHistory = _queryCore.LoadHistory();
            // Load subjects and items that match the stored values into the history of this query
            var historyItems = from a in savedHistory.SelectMany(hist => sg.Subjects, (hist, subject) => new { hist, subject })
                               .SelectMany(a => a.subject.Items, (a, item) => new { a, item })
                               where a.a.hist == ((SchemaElement)a.item).CoreId  // where storedID of subject items
                               select (SchemaElement)a.item;

            // for items attributes
            var historyItemsAttrs = from a in savedHistory.SelectMany(hist => sg.Subjects, (hist, subject) => new { hist, subject })
                                    .SelectMany(a => a.subject.Items, (a, itms) => new { a, itms })
                                    .SelectMany(a => a.itms.Attributes, (a, attr) => new { a, attr })
                                    where a.a.a.hist == ((SchemaElement)a.attr).CoreId  // where storedID of attributes of items
                                    select (SchemaElement)a.attr;

            // for subject attributes
            var historySubAttrs = from a in savedHistory.SelectMany(hist => sg.Subjects, (hist, subject) => new { hist, subject })
                                  .SelectMany(a => a.subject.Attributes, (a, subAttr) => new { a, subAttr })
                                  where a.a.hist == ((SchemaElement)a.subAttr).CoreId  // where id match
                                  select (SchemaElement)a.subAttr;

            // Final order is items, then item attributes, then subject attributes; the queries
            // stay deferred until enumerated below.
            historyItemsAttrs = historyItemsAttrs.Concat(historySubAttrs);
            historyItems = historyItems.Concat(historyItemsAttrs);
            // foreach item get history dates from db, and filter out values that's not available
            if (historyItems.ToList().Count > 0)
            {
                foreach (SchemaElement itm in historyItems)
                {
                    List<string> lstDates = this._queryCore.LoadItemHistory(itm.CoreId);

                    IEnumerable<IHistoryValue> kvp = null;

                    // Elements that are neither IItem nor IAttribute leave kvp null and are not
                    // added to history.
                    if (itm is IItem)
                    {
                        // The Where stays lazy and captures lstDates, so the filtering happens
                        // whenever the stored history is enumerated.
                        kvp = (itm as IItem).History.Where(x => lstDates.Contains(x.ToString()));
                    }
                    else if (itm is IAttribute)
                    {
                        kvp = (itm as IAttribute).History.Where(x => lstDates.Contains(x.ToString()));
                    }

                    if (kvp != null)
                    {
                        this._history.Add(itm, kvp);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the flags from the core into the properties.
        /// </summary>
        protected internal void LoadFlags()
        {
            EnableOptionsIncentives = _queryCore.IsOptionsOn();
            IsUnique = _queryCore.IsUnique();
            AllMonths = _queryCore.GetAllMonthsFlag();
            // A volumes database forces AccumulateResults to false whatever the core holds, in
            // line with the Run notes that append mode has no meaning for volumes queries.
            if (_session.Database.IsVolumes)
            {
                AccumulateResults = false;
            }
            else
            {
                AccumulateResults = _queryCore.IsAppendMode();
            }
            if (_session.IsFullSpecsSupportAvailable)
            {
                IsFullSpecsFilter = _queryCore.IsFullSpecsFilter();
            }
        }

        /// <summary>
        /// Writes the flags back to the core.
        /// </summary>
        protected internal void SaveFlags()
        {
            this._queryCore.SetAppendMode(AccumulateResults);
            // EnableOptionsIncentives drives two core settings, build support and options, with
            // the same value.
            this._queryCore.SetBuildSupport(EnableOptionsIncentives);
            this._queryCore.SetOptions(EnableOptionsIncentives);
            this._queryCore.SetUnique(IsUnique);
            this._queryCore.SetAllMonthsFlag(AllMonths);
            if (this._session.IsFullSpecsSupportAvailable)
            {
                this._queryCore.SetFullSpecsFilter(IsFullSpecsFilter);
            }
        }

        /// <summary>
        /// called in Initialise
        /// </summary>
        protected internal void LoadPriceSettings()
        {
            // The core fills code and name through the ref parameters; both start empty here.
            string code = String.Empty;
            string name = String.Empty;
            _queryCore.GetQueryCurrency(ref code, ref name);
            this.PricesSettings.Currency = new Currency(code, name);

            // Reset before the second call so the primary currency's values are not passed into
            // GetAlternateCurrency.
            code = String.Empty;
            name = String.Empty;
            this._queryCore.GetAlternateCurrency(ref code, ref name);
            this.PricesSettings.AlternateCurrency = new Currency(code, name);

            var availCurrs = this._queryCore.GetAvailableCurrencies();
            // Deferred projection: each enumeration of AvailableCurrencies creates new Currency
            // objects from the key/value pairs.
            _prices.AvailableCurrencies = from curr in availCurrs select new Currency(curr.Key, curr.Value);

            // Slot i of the check list maps to a price type through Price.IndexToPriceDataType,
            // and any positive entry marks that type as included. Entries of zero or less are not
            // cleared, so earlier inclusions stay. Example: [0, 1, 2] includes the types for
            // indexes 1 and 2.
            var prices = this._queryCore.GetPriceChecks();
            for (int i = 0; i < prices.Count; i++)
            {
                if (prices[i] > 0)
                {
                    this.PricesSettings.SetPriceIncluded(Price.IndexToPriceDataType(i), true);
                }
            }
        }

        /// <summary>
        /// called on Run
        /// can also be called anytime user wants to save its settings
        /// </summary>
        protected internal void SavePriceSettings()
        {
            //if new currency is different, set currency changed flag
            //so that prices data are refreshed.
            _queryCore.SetCurrencyChangedFlag(this.Id, this.PricesSettings.Currency.Code);

            // Runs after SetCurrencyChangedFlag, so that call happens before the stored code is
            // overwritten.
            this._queryCore.SetQueryCurrency(this.PricesSettings.Currency.Code);
            this._queryCore.SetAlternateCurrency(this.PricesSettings.AlternateCurrency.Code);

            // The current list is fetched only to get its length and slot order. Each slot is
            // rewritten as 1 or 0 from PricesSettings, so unlike loading this also clears slots.
            // Example: included indexes 0 and 2 of three give [1, 0, 1].
            var myPrices = this._queryCore.GetPriceChecks();
            for (int i = 0; i < myPrices.Count; i++)
            {
                if (this.PricesSettings.IsPriceIncluded(Price.IndexToPriceDataType(i)))
                {
                    myPrices[i] = 1;
                }
                else
                {
                    myPrices[i] = 0;
                }
            }

            this._queryCore.SetPriceChecks(myPrices);
        }

        /// <summary>
        /// This and the two commit methods below push a collection to the core. The casts need the
        /// concrete collections created by Initialise.
        /// </summary>
        protected internal void CommitSelections()
        {
            ((QueryPropertySelection)Selections).Commit();
        }

        protected internal void CommitConditions()
        {
            ((QueryPropertyCondition)Conditions).Commit();
        }

        protected internal void CommitHistory()
        {
            ((QueryPropertyHistory)History).Commit();
        }


        #endregion

        /// <summary>
        /// Takes all criteria and select criria of source query and put it in this query.
        /// </summary>
        /// <param name="sourceQuery"></param>
        public void Merge(IQuery sourceQuery, bool mergeCondition, bool mergeSelections)
        {

            if (mergeSelections)
            {
                // merge query selections
                foreach (ISchemaElement v in sourceQuery.Selections.GetKeys())
                {
                    if (!this.Selections.Has(v))
                        this.Selections.Add(v, sourceQuery.Selections.Get(v));
                }

                // merge query history
                foreach (ISchemaElement vh in sourceQuery.History.GetKeys())
                {
                    if (!this.History.Has(vh))
                        this.History.Add(vh, sourceQuery.History.Get(vh));

                }
            }


            if (mergeCondition)
            {
                // merge query conditions
                foreach (ISchemaElement vc in sourceQuery.Conditions.GetKeys())
                {
                    if (!this.Conditions.Has(vc))
                        this.Conditions.Add(vc, sourceQuery.Conditions.Get(vc));
                }
            }
        }

        /// <summary>
        /// For each core index in sorted order, the vehicle is selected in the core, and one value
        /// per selection key is built: ItemValue for Item keys and AttributeValue for every other
        /// key. Those values are then nested and the UID and data date are resolved. One
        /// OptionBuilder is shared by all vehicles, and only when options and incentives are
        /// enabled.
        /// </summary>
        private List<Vehicle> GetVehicles()
        {
            List<int> vehIndexes = this._queryCore.GetSortedVehicleIndexes();
            int count = vehIndexes.Count();
            List<Vehicle> vehs = new List<Vehicle>();
            
            OptionBuilder options = null;
            if (EnableOptionsIncentives)
            {
                options = new OptionBuilder(SubjectGroup, _prices);
            }
            
            for (int i = 0; i < count; i++)
            {
                // Selecting in the core comes before this vehicle's values and header are built.
                this._queryCore.SelectVehicle(vehIndexes[i]);

                List<Value> values = new List<Value>();
                if (_selections != null)
                {
                    _selections.GetKeys().ForEach(se =>
                                                      {
                                                          if (se is Item)
                                                          {
                                                            values.Add(new ItemValue((se as Item), null));
                                                          }
                                                          else
                                                          {
                                                              values.Add(new AttributeValue(se as Attribute));
                                                          }
                                                      });
                }

                // Attribute values are nested under their parent item value before the UID and
                // data date lookups.
                this.RestructureSchemaValues(values);

                int uid = 0; // default value
                
                // get Base Vehicle (UID)
                var header = Vehicle.GetHeader(this.SubjectGroup);
                              
               
                // The UID is looked for first among the selected values, then in the header, then
                // directly through the subject group's UID element.
                var UID = values.FirstOrDefault(x => x.SchemaElement.SchemaType == SchemaType.UID);
                
                if (UID == null)
                {
                    // Search for UID in header
                    UID = header.FirstOrDefault(s => s.SchemaElement.SchemaType == SchemaType.UID);
                }
                

                // Get Data Date

                if (UID != null && UID.GetValue<int>(0) != null)
                {
                    uid = UID.GetValue<int>(0).Value;
                }
                else
                {
                    // The direct lookup runs only when no UID value was found at all. A UID value
                    // whose content is null leaves uid at zero.
                    if (UID == null) // Search for UID in Base Vehicle
                    {
                        SchemaElement seUID = (SchemaElement)this.SubjectGroup.Search((int)SchemaType.UID);
                        if (seUID != null)
                        {
                            var uidValues = Evvotia_V5_Core_Api_CoreWrapper.ItemCoreWrapper.GetItemValues(seUID.CoreId);
                            if (uidValues.Count() > 0 && uidValues[0].Value != null)
                                uid = (int) uidValues[0].Value;
                        }          
                    }
                }
                
                
                // The data date is stored as a yyyyMMdd integer, so year Y, month M and day D give
                // Y*10000 + M*100 + D. It stays zero if no date is found or TryParse fails.
                int dataDateInt = 0; // default value
                
                var DataDate = values.FirstOrDefault(x => x.SchemaElement.SchemaType == SchemaType.DataDate);
               
                if (DataDate == null)
                {
                    DataDate = header.FirstOrDefault(s => s.SchemaElement.SchemaType == SchemaType.DataDate);
                }
             
                if (DataDate != null && DataDate.GetValue<DateTime>(0) != null)
                {
                    DateTime tempDate = DataDate.GetValue<DateTime>(0).Value;
                    Int32.TryParse(tempDate.ToString("yyyyMMdd"), out dataDateInt);
                }
                else
                {
                    // As with the UID, the element lookup is used only when no DataDate value
                    // exists; a null date content leaves zero.
                    if (DataDate == null)
                    {
                        SchemaElement seDD = (SchemaElement)this.SubjectGroup.Search((int)SchemaType.DataDate);
                        if (seDD != null)
                        {
                            var ddValues = Evvotia_V5_Core_Api_CoreWrapper.ItemCoreWrapper.GetItemValues(seDD.CoreId);
                            if (ddValues.Count() > 0 && ddValues[0].Value != null)
                            {
                                DateTime tempDate = (DateTime) ddValues[0].Value;
                                Int32.TryParse(tempDate.ToString("yyyyMMdd"), out dataDateInt);
                            }       
                        }               
                    }
                }
                

                vehs.Add(new Vehicle(values, options)
                             {
                                 Index = vehIndexes[i],
                                 UID = uid,
                                 DataDate = dataDateInt,
                                 Header = header,
                             });
            }
            return vehs;
        }

        /// <summary>
        /// Only the vehicles' Index values are sent; the boolean comes straight from the core.
        /// </summary>
        public bool DeleteVehicles(IEnumerable<IVehicle> vehicles)
        {
            return _queryCore.DeleteVehicles(vehicles.Select(x => x.Index));
        }

        /// <summary>
        /// Gets the possible vehicles available.
        /// </summary>
        /// <returns>query result</returns>
        private IQueryResult GetQueryResult(bool newQuery)
        {
            var vehs = GetVehicles();

            if (newQuery &&
                Selections.GetValues().TrueForAll(x => x.SortOrder == SortOrder.None))
            {
                var conditions = Conditions.GetKeys().Where(x => x.SchemaType == SchemaType.UID);
                var condition = conditions.FirstOrDefault();

                if (condition != null && vehs.Count > 1)
                {
                    // Int32.Parse throws if any criterion is not an integer string.
                    List<int> conditionValue = Conditions.Get(condition).Criteria.Select(x => Int32.Parse(x)).ToList();

                    // IndexOf gives -1 for UIDs not in the criteria, so those come first. OrderBy
                    // is stable. Example: criteria ["30", "10"] and UIDs 10, 20, 30 give the order
                    // 20, 30, 10.
                    vehs = vehs.OrderBy(veh => conditionValue.IndexOf(veh.UID)).ToList();
                    List<int> indexes = vehs.Select(x => x.Index).ToList();

                    this._queryCore.SetSortedVehicleIndexes(indexes);
                }
            }
            return new QueryResult(vehs)
            {
                ParentQuery = this
            };
        }

        /// <summary>
        /// The public overload never reorders; it reflects whatever order the core currently holds.
        /// </summary>
        public IQueryResult GetQueryResult()
        {
            return GetQueryResult(false);
        }

        /// <summary>
        /// Rearranges result vehicles order
        /// </summary>
        /// <param name="newIndexes">List of sorted indexes</param>
        public void RearrangeQueryResult(List<int> newIndexes)
        {
            this._queryCore.SetSortedVehicleIndexes(newIndexes);
        }

        /// <summary>
        /// Checks if consumer defined max no. of vehicle is exceeded in the result.
        /// </summary>
        /// <param name="maxNoOfVehiclesAllowed">Defined Max No. of Vehicles.</param>
        /// <returns>TRUE if it exceeds and FALSE if not</returns>
        public bool MaxNoOfVehicleExceeded(ref int maxNoOfVehiclesAllowed)
        {
            return this._queryCore.MaxNoOfVehicleExceeded(ref maxNoOfVehiclesAllowed);
        }



        /// <summary>
        /// Saves the query settings and runs the query.
        /// 
        /// <H2><a name="QUERY_RUN_STATE">Notes on RunState</a></H2>
        /// <p>
        /// <a name="APPEND_MODE">The AccumulateResults has no</a> significance if the Query is a
        /// Volumes Query.
        /// </p>
        /// </summary>
        /// <returns>
        /// The query result; its RunState holds the return value of the underlying invocation:<br>
        /// QUERY_RUN_STATE_NULL - 0 - no query held<br>
        ///QUERY_RUN_STATE_UNRUN - 1 - query has not been run yet according to native layer<br>
        ///QUERY_RUN_STATE_RUN_RECENT - 2 - query has run recently<br>
        ///QUERY_RUN_STATE_RUN_OLD - 3 - query has not been run since last selection or condition was changed<br>
        /// </returns>
        public IQueryResult Run(bool choose = false, IEnumerable<IVehicle> vehiclesToDelete = null)
        {
            int returnVal = 0;

            this._queryCore.SelectTask();

            this._queryCore.GetSortedVehicleIndexes();

            // Save Flags
            SaveFlags();
            // Save Selections
            CommitSelections();
            // Save Conditions
            CommitConditions();
            // Save History
            CommitHistory();
            // Save Price Settings
            SavePriceSettings();
            // Save Name
            if (Name != null)
            {
                _queryCore.SetQueryName(Name);
            }

            // The same EnableOptionsIncentives value is passed for both option arguments; the
            // return code becomes RunState below.
            returnVal = _queryCore.RunQuery(AccumulateResults, EnableOptionsIncentives, EnableOptionsIncentives);

            var qres = (GetQueryResult(true) as QueryResult);

            if (choose)
            {
                if (vehiclesToDelete != null && vehiclesToDelete.Any())
                {
                    foreach (var v in vehiclesToDelete)
                    {
                        // Every result vehicle with the given UID matches, so several data dates
                        // of one UID are all deleted.
                        var tmp = qres.Vehicles.Where(z => z.UID == v.UID);

                        foreach (var t in tmp)
                        {
                            // Delete Old vehicles 
                            t.RetrieveUnbuilt();
                            // RetrieveUnbuilt is called on each vehicle before its index is
                            // deleted from the core.
                            this._queryCore.DeleteVehicle(t.Index);
                        }
                    }
                }
               
                this._queryCore.ConvertQueryToBasket();
                // Rebuilt with newQuery false, so the UID-condition reordering is not applied
                // again after the basket conversion.
                qres = (GetQueryResult(false) as QueryResult);
            }

            // Even after choose, RunState holds the code returned by RunQuery, not by the basket
            // conversion.
            qres.RunState = (Query_RunState)returnVal;

            // Tries the saved index first; an index of zero skips this step.
            if (this.BenchmarkVehicleIndex != 0)
            {
                qres.BenchmarkVehicle = qres.Vehicles.FirstOrDefault(v => v.Index == this.BenchmarkVehicleIndex);
            }

            // Searches again when a benchmark UID is set and either no vehicle was found by index
            // or the one found has a different UID or data date. Example: index 5 finds a vehicle,
            // but its UID differs from BenchmarkVehicleUID, so the search is repeated by UID.
            if ((qres.BenchmarkVehicle == null && this.BenchmarkVehicleUID != 0) ||
               (qres.BenchmarkVehicle != null && this.BenchmarkVehicleUID != 0 
               && (qres.BenchmarkVehicle.UID != this.BenchmarkVehicleUID ||
               qres.BenchmarkVehicle.DataDate != this.BenchmarkVehicleDataDate)))
            {
                // Data date is required
                if (this.BenchmarkVehicleDataDate != 0)
                {
                    qres.BenchmarkVehicle = qres.Vehicles.FirstOrDefault(v => v.UID == this.BenchmarkVehicleUID && v.DataDate == this.BenchmarkVehicleDataDate);
                }

                if (qres.BenchmarkVehicle == null)
                {
                    qres.BenchmarkVehicle = qres.Vehicles.FirstOrDefault(v => v.UID == this.BenchmarkVehicleUID);
                }
                
            }

            return qres;
        }

        /// <summary>
        /// Walks the values in order, remembering the last ItemValue, and appends an attribute
        /// value to that item's AttributeValues when its parent is an Item with the same Id. This
        /// depends on attributes following their item in selection key order. Example: [ItemA,
        /// AttrOfA, ItemB, AttrOfA] nests only the first AttrOfA. Nested values also stay in the
        /// flat list.
        /// </summary>
        private void RestructureSchemaValues(List<Value> values)
        {
            IItemValue lastItemValue = null;

            foreach (Value value in values)
            {
                if (value as ItemValue != null)
                {
                    lastItemValue = value as ItemValue;
                }
                else if (lastItemValue != null && value.SchemaElement != null && value.SchemaElement.Parent != null
                    && value.SchemaElement.Parent as Item != null && value.SchemaElement.Parent.Id == lastItemValue.SchemaElement.Id)
                {
                    (lastItemValue.AttributeValues as List<IAttributeValue>).Add(value as AttributeValue);
                }
            }
        }
    }
}
