using System;
using System.Collections.Generic;
using System.Linq;
using Evvotia_V5_Core_Api_CoreWrapper;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.Api
{
    /// <summary>
    /// Implements IQueryProperty interface for one type of query property: History
    /// </summary>
    public class QueryPropertyHistory : IQueryProperty<IEnumerable<IHistoryValue>>
    {
        /// <summary>
        /// The core wrapper.
        /// </summary>
        private QueryCoreWrapper _queryCore;

        /// <summary>
        /// All the query properties.
        /// </summary>
        private Dictionary<ISchemaElement, IEnumerable<IHistoryValue>> queryProperties = new Dictionary<ISchemaElement, IEnumerable<IHistoryValue>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryPropertyHistory"/> class.
        /// </summary>
        /// <param name="qcore">
        /// The core.
        /// </param>
        public QueryPropertyHistory(QueryCoreWrapper qcore)
        {
            this._queryCore = qcore;
        }

        /// <summary>
        /// Updates the underlying data structures to represent the current state of the QueryProperty
        /// </summary>
        protected internal void Commit()
        {
            // Clearing first removes history from elements that are no longer in this property
            // before the current set is written.
            this.ClearCore();
            
            foreach (KeyValuePair<ISchemaElement, IEnumerable<IHistoryValue>> kvp in this.queryProperties)
            {
                ISchemaElement schemaElement = kvp.Key;
                // Each history value is sent as its ToString text; the engine receives strings,
                // not IHistoryValue objects. A null value list throws here.
                this._queryCore.SaveHistory((schemaElement as SchemaElement).CoreId, kvp.Value.Select<IHistoryValue, string>(x => x.ToString()).ToList());
            }
        }

        #region IQueryProperty(IEnumerable(IHistoryValue)) Implementation

        /// <summary>
        /// Adds the specified item to the query.
        /// </summary>
        /// <param name="item">Item to add</param>
        /// <param name="value">Item's value</param>
        public void Add(ISchemaElement item, IEnumerable<IHistoryValue> value)
        {
            // don't allow generation of model if schema element is neither item nor attribute
            if (item.GetType().GetInterface("IItem") == null && item.GetType().GetInterface("IAttribute") == null)
            {
                throw new NotSupportedException("Only Items and Attribute types supported.");
            }

            // don't allow history to be applied to disallowed attributes/items
            if (item.CanApplyHistory)
            {
                // Dictionary.Add throws if the element already has history; Remove it first to
                // replace the values.
                this.queryProperties.Add(item, value);
            }
        }

        /// <summary>
        /// Removes the specified item element from the query.
        /// </summary>
        /// <param name="item">Item to remove</param>
        /// <param name="value">Item's value in history</param>
        public void Remove(ISchemaElement item, IEnumerable<IHistoryValue> value)
        {
            this.queryProperties.Remove(item);
        }

        /// <summary>
        /// Gets the specified schema element.
        /// </summary>
        /// <param name="element">Element to get</param>
        /// <returns>value assigned to it</returns>
        public IEnumerable<IHistoryValue> Get(ISchemaElement element)
        {
            // Throws KeyNotFoundException for an absent element instead of returning null, unlike
            // Get(int, string).
            return this.queryProperties[element];
        }

        /// <summary>
        /// Removes all the data from the <see cref="Query"/> object.
        /// </summary>
        public void Clear()
        {
            this.queryProperties.Clear();
        }

        /// <summary>
        /// Gets all the query keys.
        /// </summary>
        /// <returns>keys</returns>
        public List<ISchemaElement> GetKeys()
        {
            return this.queryProperties.Keys.ToList();
        }

        /// <summary>
        /// Gets all the query values.
        /// </summary>
        /// <returns>values</returns>
        public List<IEnumerable<IHistoryValue>> GetValues()
        {
            return this.queryProperties.Values.ToList();
        }

        /// <summary>
        /// Determines whether this instance contains the schema element.
        /// </summary>
        /// <param name="schemaElement">
        /// The schema element.
        /// </param>
        /// <returns>
        /// true if a given element has selections; otherwise false
        /// </returns>
        public bool Has(ISchemaElement schemaElement)
        {
            return this.queryProperties.ContainsKey(schemaElement);
        }

        /// <summary>
        /// Is called to convert to enumerable.
        /// </summary>
        /// <returns>
        /// The enumerable.
        /// </returns>
        public IEnumerable<KeyValuePair<ISchemaElement, IEnumerable<IHistoryValue>>> ToEnumerable()
        {
            return this.queryProperties;
        }

        /// <summary>
        /// Gets the selection that corresponds to a given item
        /// </summary>
        /// <param name="elementID">the item's id under selection</param>
        /// <param name="elementCode">the item's code under selection</param>
        /// <returns>
        /// If the item is found, returns the corresponding values. Otherwise returns null.
        /// </returns>
        public IEnumerable<IHistoryValue> Get(int elementID, string elementCode)
        {
            var key = queryProperties.Keys.FirstOrDefault(k => k.Id.Equals(elementID) && k.Code.Equals(elementCode));

            if (key == null)
            {
                return null;
            }

            return queryProperties[key];
        }

        /// <summary>
        /// Determines whether this instance contains a history associated with the specified schema element.
        /// </summary>
        /// <param name="elementID">the item's id under history</param>
        /// <param name="elementCode">the item's code under history</param>
        /// <returns>
        /// true if a given element has selections; otherwise false
        /// </returns>
        public bool Has(int elementID, string elementCode)
        {
            return queryProperties.Keys.FirstOrDefault(k => k.Id.Equals(elementID) && k.Code.Equals(elementCode)) != null;
        }

        /// <summary>
        /// Clears the internal data structure that holds pointers to the underling lower lever components
        /// </summary>
        protected internal void ClearCore()
        {
            // Clears every element the engine reports as holding history, including ones this
            // instance never added.
            List<int> userHistoryValues = this._queryCore.LoadHistory();

            foreach (int itemNodeID in userHistoryValues)
            {
                // A null list is passed to the engine to clear the history of this element.
                this._queryCore.SaveHistory(itemNodeID, null);
            }
        }

        #endregion
    }
}
