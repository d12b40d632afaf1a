using System;
using System.Collections.Generic;

namespace EVVOTIA.V5.Core.Api.Interface
{
    /// <summary>
    /// A stored query as listed by the session.
    /// </summary>
    public interface IQueryInfo
    {
        int Id { get; }

        string Name { get; set; }

        string Description { get; set; }

        bool HasConditions { get; }

        bool HasSelections { get; }
    }

    /// <summary>
    /// A query: the elements it selects, the conditions vehicles must meet, the history periods
    /// and the flags and price settings it runs with.
    /// </summary>
    public interface IQuery : IQueryInfo, IDisposable
    {
        bool IsUnique { get; set; }

        bool EnableOptionsIncentives { get; set; }

        bool IsFullSpecsFilter { get; set; }

        bool AllMonths { get; set; }

        /// <summary>Adds the results of a run to those already held.</summary>
        bool AccumulateResults { get; set; }

        IPrices PricesSettings { get; set; }

        ISession Session { get; }

        ISubjectGroup SubjectGroup { get; }

        IQueryProperty<ISelection> Selections { get; }

        IQueryProperty<ICondition> Conditions { get; }

        IQueryProperty<IEnumerable<IHistoryValue>> History { get; }

        int BenchmarkVehicleUID { get; set; }

        int BenchmarkVehicleIndex { get; set; }

        ISelection CreateSelection();

        ICondition CreateCondition();

        void Merge(IQuery sourceQuery, bool mergeCondition, bool mergeSelections);

        void MergeSelectionWithDefault();

        void OverrideSelectionWithDefault();

        /// <summary>Saves the query's settings into the core and runs it.</summary>
        IQueryResult Run(bool choose = false, IEnumerable<IVehicle> vehiclesToDelete = null);

        IQueryResult GetQueryResult();

        /// <summary>Puts the result's vehicles in the order of these vehicle indexes.</summary>
        void RearrangeQueryResult(List<int> newIndexes);

        bool MaxNoOfVehicleExceeded(ref int maxNoOfVehiclesAllowed);
    }

    public interface IQueryResult
    {
        IQuery ParentQuery { get; }

        IEnumerable<IVehicle> Vehicles { get; }

        IVehicle BenchmarkVehicle { get; set; }

        Query_RunState RunState { get; }
    }

    /// <summary>
    /// One kind of a query's properties (selections, conditions or history), keyed by schema
    /// element.
    /// </summary>
    public interface IQueryProperty<T>
    {
        void Add(ISchemaElement item, T value);

        void Remove(ISchemaElement item, T value);

        void Clear();

        T Get(ISchemaElement element);

        /// <summary>The value of the element with this id and code; null when there is none.</summary>
        T Get(int elementID, string elementCode);

        bool Has(ISchemaElement schemaElement);

        bool Has(int elementID, string elementCode);

        List<ISchemaElement> GetKeys();

        List<T> GetValues();

        IEnumerable<KeyValuePair<ISchemaElement, T>> ToEnumerable();
    }

    public interface ISelection
    {
        SortOrder SortOrder { get; set; }

        int SortOrderPriority { get; set; }
    }

    public interface ICondition
    {
        /// <summary>The criteria, which callers fill in place.</summary>
        List<string> Criteria { get; set; }

        OperatorType OperatorType { get; set; }

        bool IsExclude { get; set; }
    }
}
