/*
 * Declares the four SegmentState values with no explicit numbers.
 */
namespace EVVOTIA.V5.Core.UI.Segmentation
{
    public enum SegmentState
    {
        /// <summary>
        /// As the first member, InDB is the enum's default value.
        /// </summary>
        InDB,
        Added,
        Modified,
        Deleted
    }
}
