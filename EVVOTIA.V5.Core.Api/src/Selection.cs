namespace EVVOTIA.V5.Core.Api
{
    /// <summary>
    /// Object representation of cat_SelectionItems.
    /// </summary>
    public class Selection : Interface.ISelection
    {
        /// <summary>
        /// Sort index.
        /// </summary>
        internal int SortIndex { get; set; }

        /// <summary>
        /// Sort order.
        /// </summary>
        public Interface.SortOrder SortOrder { get; set; }

        /// <summary>
        /// Sort priority.
        /// </summary>
        public int SortOrderPriority { get; set; }
    }
}
