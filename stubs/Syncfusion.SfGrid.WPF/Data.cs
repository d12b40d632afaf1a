// Stands in for the data types of the Syncfusion WPF grid (not served): the view of a grid's rows
// (RecordsView: the rows as shown, filtered and sorted, and the filter of each column), its
// records, the filter predicates and the sort direction of a sort comparer.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace Syncfusion.Data
{
    public enum FilterBehavior
    {
        StringTyped
    }

    public enum SortDirection
    {
        Ascending,
        Descending
    }

    /// <summary>A row's value passes when, as text, it is FilterValue.</summary>
    public class FilterPredicate
    {
        public object FilterValue { get; set; }

        internal bool Matches(object value)
        {
            return Convert.ToString(value, CultureInfo.CurrentCulture) == Convert.ToString(FilterValue, CultureInfo.CurrentCulture);
        }
    }

    /// <summary>The filter of a column: its mapping name and its predicates.</summary>
    public interface IFilterDefinition
    {
        string MappingName { get; }

        ObservableCollection<FilterPredicate> FilterPredicates { get; }
    }

    public class RecordEntry
    {
        internal RecordEntry(object data)
        {
            Data = data;
        }

        /// <summary>The item of the row.</summary>
        public object Data { get; }
    }

    /// <summary>The rows of a grid as it shows them.</summary>
    public class RecordsView
    {
        private readonly ItemCollection items;
        private readonly Func<IEnumerable<IFilterDefinition>> definitions;
        private readonly Action applyFilters;

        internal RecordsView(ItemCollection items, Func<IEnumerable<IFilterDefinition>> definitions, Action applyFilters)
        {
            this.items = items;
            this.definitions = definitions;
            this.applyFilters = applyFilters;
        }

        /// <summary>The rows shown, filtered and in their order.</summary>
        public IReadOnlyList<RecordEntry> Records
        {
            get { return items.Cast<object>().Where(i => i != CollectionView.NewItemPlaceholder).Select(i => new RecordEntry(i)).ToList(); }
        }

        /// <summary>The filter of each column.</summary>
        public IEnumerable<IFilterDefinition> FilterPredicates
        {
            get { return definitions(); }
        }

        /// <summary>Filters the rows again by the columns' predicates; the argument is not used.</summary>
        public void RefreshFilter(bool notUsed)
        {
            applyFilters();
        }
    }
}

namespace Syncfusion.Windows.Data
{
    /// <summary>A sort comparer told the direction it sorts in.</summary>
    public interface ISortDirection
    {
        ListSortDirection SortDirection { get; set; }
    }
}
