using Evvotia_V5_Core_Api = EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.Api
{
    /// <summary>
    /// Class containing info about a single query that is related to a vehicle.
    /// </summary>
    public class QueryInfo : Evvotia_V5_Core_Api.IQueryInfo
    {
        /// <summary>
        /// Gets the unique numeric Id of this query.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int Id { get; protected internal set; }

        /// <summary>
        /// Name of query.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public virtual string Name { get; set; }


        /// <summary>
        /// Description of query.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has conditions.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has conditions; otherwise, <c>false</c>.
        /// </value>
        public virtual bool HasConditions { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether this instance has selections.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has selections; otherwise, <c>false</c>.
        /// </value>
        public virtual bool HasSelections { get; internal set; }
    }
}
