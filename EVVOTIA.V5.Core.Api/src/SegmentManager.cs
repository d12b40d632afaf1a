using System.Collections.Generic;
using System.Linq;
using Evvotia_V5_Core_Api_CoreWrapper;

namespace EVVOTIA.V5.Core.Api
{
    /// <summary>
    /// Provides CRUD operations on Segment collection.
    /// Use only when there are no item subscriptions made past segment, that are getting violated by the changes in the schema/mapping.
    /// </summary>
    public class SegmentManager : Interface.ISegmentManager
    {
        private Interface.ISession _session;

        public SegmentManager(Interface.ISession session)
        {
            _session = session;
        }
        
        /// <summary>
        /// Gets a segment defined by segmentId
        /// </summary>
        public Interface.ISegment GetSegment(int segmentId)
        {
            SegmentCoreWrapper core = SegmentCoreWrapper.GetSegment(segmentId);
            if (core != null) {
                // Builds the segment and loads its conditions at once, so every call reaches core
                // for the conditions too.
                return CreateSegment(core);
            }
            return null;
        }

        private Segment CreateSegment(SegmentCoreWrapper seg)
        {
            Segment s = new Segment();
            s.Id = seg.Id;
            s.Name = seg.Name;
            // The type is read from the first character of the stored type string; an empty string
            // throws here.
            s.Type = (Interface.SegmentType)seg.Type[0];
            s.Description = seg.Text;
            s.IsUpToDate = seg.isUpToDate;
            s.session = _session;
            // Load runs with the session just assigned, since it needs the session's subject group
            // to resolve condition items.
            s.Load();
            return s;
        }

        /// <summary>
        /// Gets all segments that are defined.
        /// </summary>
        public IEnumerable<Interface.ISegment> GetSegments()
        {
            List<SegmentCoreWrapper> cores = SegmentCoreWrapper.GetSegmentList();
            // The order list returned here is discarded, and the segments come back in the order
            // GetSegmentList gives, not the premark order.
            SegmentCoreWrapper.GetSegmentOrders();
            List<Interface.ISegment> result = new List<Interface.ISegment>();

            foreach (var core in cores) {
                // Each segment loads its conditions separately, so the number of core calls grows
                // with the segment count.
                Segment seg = CreateSegment(core);
                result.Add(seg);
            }

            return result;
        }

        /// <summary>
        /// Creates a new empty segment
        /// </summary>
        public Interface.ISegment CreateSegment() {
            // A new segment gets its id from core immediately, so Save on it modifies rather than
            // inserts.
            var core = SegmentCoreWrapper.CreateSegment();

            Segment s = new Segment();
            s.Id = core.Id;
            s.session = _session;
            // Name, Type and Description are left at defaults here; only conditions already held
            // in core are loaded.
            s.Load();
            return s;
        }

        /// <summary>
        /// Deletes a segment
        /// </summary>
        public void DeleteSegment(int segmentId) {
            SegmentCoreWrapper.Delete(segmentId);
        }

        /// <summary>
        /// Sets premark segment order. 
        /// </summary>
        /// <param name="segIds">An ordered enumerable collection of segment ids (order is indicated by index)</param>
        public void SetPremarkSegmentOrder(IEnumerable<int> segIds) {
            // The list index of each id is its position in the premark order.
            SegmentCoreWrapper.SetSegmentOrders(segIds.ToList());
        }

        /// <summary>
        /// Gets currently defined premark segment order. 
        /// </summary>
        /// <returns>An ordered enumerable collection of segment ids (order is indicated by index)</returns>
        public IEnumerable<int> GetPremarkSegmentOrder() {
            return SegmentCoreWrapper.GetSegmentOrders();
        }
    }
}
