using System;
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using Evvotia_V5_Core_Api_CoreWrapper;

namespace EVVOTIA.V5.Core.Api
{
    /// <summary>
    /// Implements IQueryProperty interface for one type of query property: Selection
    /// </summary>
    public class QueryPropertySelection : IQueryProperty<ISelection>
    {
        /// <summary>
        /// All the query properties.
        /// </summary>
        private Dictionary<ISchemaElement, Selection> queryProperties = new Dictionary<ISchemaElement, Selection>();

        private QueryCoreWrapper _queryCore;

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryPropertySelection"/> class.
        /// </summary>
        /// <param name="qcore">
        /// The CoreWrapper of type <see cref="QueryCoreWrapper"/>
        /// </param>
        public QueryPropertySelection(QueryCoreWrapper qcore)
        {
            this._queryCore = qcore;
        }

        /// <summary>
        /// Gets the query that owns this.
        /// </summary>
        protected internal IQuery Parent { get; set; }

        /// <summary>
        /// Adds a specified item to the query.
        /// </summary>
        /// <param name="item">item to be added</param>
        /// <param name="value">the value to add</param>  
        public void Add(ISchemaElement item, ISelection value)
        {
            //don't allow generation of model if schema element is neither item nor attribute
            if (item.GetType().GetInterface("IItem") == null && item.GetType().GetInterface("IAttribute") == null)
            {
                throw new NotSupportedException("Only Items and Attribute types supported.");
            }            
            
            // Values that are not the concrete Selection type are ignored without error, so a
            // foreign ISelection implementation is never stored and never reaches the engine.
            Selection selection = (value as Selection);
            if (selection != null)
            {
                // The new entry gets the next position, so selections keep insertion order.
                // Re-adding an existing key moves it to the end, which can leave a gap and a
                // duplicate index (e.g. indexes 0,1,2, re-add the first gives 3, 1, 2).
                selection.SortIndex = queryProperties.Count;
                queryProperties[item] = selection;                
            }
        }

        /// <summary>
        /// Removes the item with the specified element from the query.
        /// </summary>
        /// <param name="item">item to be removed</param>
        /// <param name="value">the value to remove</param>
        public void Remove(ISchemaElement item, ISelection value)
        {
            queryProperties.Remove(item);
            // Renumbers the remaining selections to 0..n-1 in their current order, so later Adds
            // that use Count never collide with an existing index.
            int i = 0;
            foreach (var kvp in ToEnumerable())
            {
                (kvp.Value as Selection).SortIndex = i++;
            }
        }

        /// <summary>
        /// Clears the internal data structure that holds pointers to the underling lower lever components
        /// </summary>
        protected internal void ClearCore()
        {
            this._queryCore.ClearSelections();
        }
        
        /// <summary>
        /// Clears all the data from the Query object
        /// </summary>
        public void Clear()
        {
            queryProperties.Clear();
        }

        /// <summary>
        /// Updates the underlying data structures to represent the current state of the QueryProperty
        /// </summary>
        protected internal void Commit()
        {                                         
            // Engine selections are wiped first so that elements removed here do not linger in the
            // engine after the commit.
            this.ClearCore();
            // Element ids returned by LoadHistory are skipped in both loops below, so an element
            // that carries history is neither saved as a selection nor given a sort order from
            // here.
            List<int> userSelections = this._queryCore.LoadHistory();

            // This is a lazy query over the dictionary. It is evaluated twice, once per loop, and
            // reflects any changes made between the loops.
            var selections = ToEnumerable();
            foreach (KeyValuePair<ISchemaElement, ISelection> selection in selections)
            {
                ISchemaElement schemaElement = selection.Key;
                // The cast assumes every key is the concrete SchemaElement; any other
                // ISchemaElement makes this null and throws on CoreId.
                int currentCoreId = (schemaElement as SchemaElement).CoreId;
                if (!userSelections.Contains(currentCoreId))
                {
                    this._queryCore.SaveSelection(currentCoreId, true);
                }                   
            }

            // get all selections that have a sort order assigned
            foreach (var kvp in selections.Where(kvp => kvp.Value.SortOrder != SortOrder.None).OrderBy(kvp => kvp.Value.SortOrderPriority))
            {
                int currentCoreId = (kvp.Key as SchemaElement).CoreId;
                if (!userSelections.Contains(currentCoreId))
                {
                    this._queryCore.SaveSortOrder(currentCoreId, (int)kvp.Value.SortOrder);
                }
            }
        }

        /// <summary>
        /// Gets the selection that corresponds to a given item
        /// </summary>
        /// <param name="item">the item that is under selection</param>
        /// <returns>
        /// If the item is found, returns the corresponding selection. Otherwise returns null.
        /// </returns>
        public ISelection Get(ISchemaElement item)
        {
            Selection value = null;
            queryProperties.TryGetValue(item, out value);
            return value;
        }

        /// <summary>
        /// Gets the selection that corresponds to a given item
        /// </summary>
        /// <param name="elementID">the item's id under selection</param>
        /// <param name="elementCode">the item's code under selection</param>
        /// <returns>
        /// If the item is found, returns the corresponding selection. Otherwise returns null.
        /// </returns>
        public ISelection Get(int elementID, string elementCode)
        {
            // Linear scan by Id and Code, not a dictionary lookup; the first match in dictionary
            // order wins if several keys share the pair.
            var key = queryProperties.Keys.FirstOrDefault(k => k.Id.Equals(elementID) && k.Code.Equals(elementCode));

            if (key == null)
            {
                return null;
            } 

            return queryProperties[key];
        }

        /// <summary>
        /// Gets the collection of keys.
        /// </summary>
        /// <returns>
        /// The collection of keys.
        /// </returns>
        public List<ISchemaElement> GetKeys()
        {
            return ToEnumerable().Select(x => x.Key).ToList();
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <returns>
        /// The collection of values.
        /// </returns>
        public List<ISelection> GetValues()
        {
            return ToEnumerable().Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Determines whether this instance contains a selection associated with the specified schema element.
        /// </summary>
        /// <param name="schemaElement">
        /// the item we need to check
        /// </param>
        /// <returns>
        /// true if a given element has selections; otherwise false
        /// </returns>
        public bool Has(ISchemaElement schemaElement)
        {
            return queryProperties.ContainsKey(schemaElement);
        }

        /// <summary>
        /// Determines whether this instance contains a selection associated with the specified schema element.
        /// </summary>
        /// <param name="elementID">the item's id under selection</param>
        /// <param name="elementCode">the item's code under selection</param>
        /// <returns>
        /// true if a given element has selections; otherwise false
        /// </returns>
        public bool Has(int elementID, string elementCode)
        {
            return queryProperties.Keys.FirstOrDefault(k => k.Id.Equals(elementID) && k.Code.Equals(elementCode)) != null;
        }

        /// <summary>
        /// Converts the data structure to an enumerable of key value pairs
        /// </summary>
        /// <returns>the enumerable</returns>
        public IEnumerable<KeyValuePair<ISchemaElement, ISelection>> ToEnumerable()
        {
            // need to order the sort order by SortIndex
            IEnumerable<KeyValuePair<ISchemaElement, ISelection>> orderedEnumerable =
                from kvp in queryProperties.OrderBy(kvp => kvp.Value.SortIndex)
                select new KeyValuePair<ISchemaElement, ISelection>(kvp.Key, kvp.Value);
                
            return orderedEnumerable;
        }
    }
}
