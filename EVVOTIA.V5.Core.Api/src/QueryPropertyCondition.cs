using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Evvotia_V5_Core_Api_CoreWrapper;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.Api
{
    /// <summary>
    /// Implements IQueryProperty interface for one type of query property: Condition
    /// </summary>
    public class QueryPropertyCondition : IQueryProperty<ICondition>
    {        
        /// <summary>
        /// The core.
        /// </summary>
        private QueryCoreWrapper _queryCore;
        
        /// <summary>
        /// All the query properties.
        /// </summary>
        private Dictionary<ISchemaElement, ICondition> queryProperties = new Dictionary<ISchemaElement, ICondition>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="QueryPropertyCondition"/> class.
        /// </summary>
        /// <param name="qcore">The CoreWrapper of type <see cref="QueryCoreWrapper"/></param>
        public QueryPropertyCondition(QueryCoreWrapper qcore)
        {
            this._queryCore = qcore;
        }

        /// <summary>
        /// Updates the underlying data structures to represent the current state of the QueryProperty
        /// </summary>
        protected internal void Commit()
        {
            // Clearing first removes conditions from the engine for elements that are no longer in
            // this property.
            this.ClearCore();

            foreach (KeyValuePair<ISchemaElement, ICondition> kvp in this.queryProperties)
            {
                ISchemaElement schemaElement = kvp.Key;
                // A fresh wrapper per element keeps criteria from one element out of another's
                // list.
                ConditionCoreWrapper conditionCore = new ConditionCoreWrapper();
                ICondition condition = kvp.Value;

                foreach (string criterion in condition.Criteria)
                {
                    // Numeric criteria are parsed and re-formatted with the invariant culture so
                    // the engine always gets the same text. Convert uses the current culture to
                    // parse and throws FormatException on text that is not a number.
                    if (schemaElement.DataType == DataType.Long)
                    {
                        int number = Convert.ToInt32(criterion);
                        // "D" gives plain digits with a leading minus and no group separators,
                        // e.g. "1200" stays "1200".
                        conditionCore.lstCriteria.Add(number.ToString("D", CultureInfo.InvariantCulture));
                    }
                    else if (schemaElement.DataType == DataType.Float)
                    {
                        float number = Convert.ToSingle(criterion);
                        // Fixed-point with the element's Precision decimals and a dot separator,
                        // e.g. 3.14159 with Precision 2 becomes "3.14". Float parsing keeps about
                        // seven significant digits, so larger values may lose digits.
                        conditionCore.lstCriteria.Add(number.ToString("F" + schemaElement.Precision, CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        // All other data types are passed through unchanged as text.
                        conditionCore.lstCriteria.Add(criterion);
                    }
                }

                conditionCore.isExclude = condition.IsExclude;
                conditionCore.predicate = condition.OperatorType;
                // The element must be the concrete SchemaElement for its CoreId, otherwise the
                // cast yields null and this throws.
                this._queryCore.SaveCondition((schemaElement as SchemaElement).CoreId, conditionCore, false);
            }
        }

        #region IQueryProperty<ICondition<T>> Implementation
        
        /// <summary>
        /// Is called to add.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public void Add(ISchemaElement item, ICondition value)
        {
            // don't allow generation of model if schema element is neither item nor attribute
            if (item.GetType().GetInterface("IItem") == null && item.GetType().GetInterface("IAttribute") == null)
            {
                throw new NotSupportedException("Only Items and Attribute types supported.");
            }
            
            // Dictionary.Add throws on a second condition for the same element; Remove it before
            // adding a new one.
            this.queryProperties.Add(item, value);            
        }

        /// <summary>
        /// Removes the item with the specified element from the query.
        /// </summary>
        /// <param name="item">
        /// The item that should be removed.
        /// </param>
        /// <param name="value">
        /// The condition for the item to be removed.
        /// </param>
        public void Remove(ISchemaElement item, ICondition value)
        {
            this.queryProperties.Remove(item);
        }

        /// <summary>
        /// Clears all the data from the <see cref="Query"/> object.
        /// </summary>
        public void Clear()
        {
            this.queryProperties.Clear();
        }
       
        /// <summary>
        /// Clears the internal data structure that holds pointers to the underling lower lever components
        /// </summary>
        protected internal void ClearCore()
        {
            // Every element the engine reports as holding a condition is cleared, whether or not
            // it was added here.
            List<int> userConditions = this._queryCore.LoadConditions();

            foreach (int itemNodeId in userConditions)
            {
                // A null condition is passed to the engine to clear the condition on this element.
                this._queryCore.SaveCondition(itemNodeId, null, false);
            }
        }

        /// <summary>
        /// Gets the condition that corresponds to a given item
        /// </summary>
        /// <param name="schemaElement">the item that is under selection</param>
        /// <returns>
        /// If the item is found, returns the corresponding condition. Otherwise returns null.
        /// </returns>
        public ICondition Get(ISchemaElement schemaElement)
        {
            // An absent element yields null, as documented.
            ICondition condition;
            this.queryProperties.TryGetValue(schemaElement, out condition);
            return condition;
        }

        /// <summary>
        /// Gets the condition that corresponds to a given item
        /// </summary>
        /// <param name="elementID">the element's id under selection</param>
        /// <param name="elementCode">the element's code under selection</param>
        /// <returns>
        /// If the item is found, returns the corresponding selection. Otherwise returns null.
        /// </returns>
        public ICondition Get(int elementID, string elementCode)
        {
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
            return this.queryProperties.Keys.ToList();
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <returns>
        /// The collection of values.
        /// </returns>
        public List<ICondition> GetValues()
        {
            return this.queryProperties.Values.ToList();
        }

        /// <summary>
        /// Determines whether this instance contains a condition associated with a specified schema element.
        /// </summary>
        /// <param name="schemaElement">
        /// The schema element.
        /// </param>
        /// <returns>
        /// true if a given element has condition; otherwise false
        /// </returns>
        public bool Has(ISchemaElement schemaElement)
        {
            return this.queryProperties.ContainsKey(schemaElement);
        }

        /// <summary>
        /// Determines whether this instance contains a condition associated with a specified schema element.
        /// </summary>
        /// <param name="elementID">the element's id under condition</param>
        /// <param name="elementCode">the element's code under condition</param>
        /// <returns>
        /// true if a given element has condition; otherwise false
        /// </returns>
        public bool Has(int elementID, string elementCode)
        {
            return queryProperties.Keys.FirstOrDefault(k => k.Id.Equals(elementID) && k.Code.Equals(elementCode)) != null;
        }

        /// <summary>
        /// Is called to convert to enumerable.
        /// </summary>
        /// <returns>
        /// The enumerable.
        /// </returns>
        public IEnumerable<KeyValuePair<ISchemaElement, ICondition>> ToEnumerable()
        {
            return this.queryProperties;
        }

        #endregion
    }
}
