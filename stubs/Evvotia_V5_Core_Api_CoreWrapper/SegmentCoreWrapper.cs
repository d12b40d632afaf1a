// Stand-in for SegmentCoreWrapper of the native vehicle-data core's wrapper
// (Evvotia_V5_Core_Api_CoreWrapper), which is not shipped: the segments of the selected task's
// database, their conditions and the running of them.
using System.Collections.Generic;
using System.Linq;

namespace Evvotia_V5_Core_Api_CoreWrapper
{
    public class SegmentCoreWrapper
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Text { get; set; }

        /// <summary>The segment's SegmentType character.</summary>
        public string Type { get; set; }

        public bool isUpToDate;

        /// <summary>The conditions to store, grouped into segment queries by queryId.</summary>
        public List<ConditionCoreWrapper> conditions = new List<ConditionCoreWrapper>();

        public static SegmentCoreWrapper GetSegment(int segmentId)
        {
            SegmentDef segment = Database.Segments.FirstOrDefault(s => s.Id == segmentId);
            return segment == null ? null : From(segment);
        }

        public static List<SegmentCoreWrapper> GetSegmentList()
        {
            return Database.Segments.Select(From).ToList();
        }

        /// <summary>The ids of the segments in their premark order.</summary>
        public static List<int> GetSegmentOrders()
        {
            return Database.SegmentOrder.Where(id => Database.Segments.Any(s => s.Id == id)).ToList();
        }

        public static void SetSegmentOrders(List<int> segmentIds)
        {
            Database.SegmentOrder = segmentIds.ToList();
        }

        /// <summary>Stores a new, empty segment and returns it with its id.</summary>
        public static SegmentCoreWrapper CreateSegment()
        {
            var segment = new SegmentDef { Id = NextId() };
            Database.Segments.Add(segment);
            return From(segment);
        }

        public static void Delete(int segmentId)
        {
            Database.Segments.RemoveAll(s => s.Id == segmentId);
            Database.SegmentOrder.Remove(segmentId);
        }

        public List<ConditionCoreWrapper> LoadConditions()
        {
            SegmentDef segment = Database.Segments.FirstOrDefault(s => s.Id == Id);
            return segment == null ? new List<ConditionCoreWrapper>() : segment.Conditions.Select(c => c.Copy()).ToList();
        }

        /// <summary>Stores this as a new segment and takes its id.</summary>
        public void Save()
        {
            var segment = new SegmentDef { Id = NextId() };
            Database.Segments.Add(segment);
            Id = segment.Id;
            Store(segment);
        }

        /// <summary>Stores this over the segment with its id, which then needs running again.</summary>
        public void ModifySegment()
        {
            SegmentDef segment = Find();
            Store(segment);
            segment.UpToDate = false;
        }

        /// <summary>Runs the stored segment: marks the database vehicles that meet one of its queries.</summary>
        public void Execute()
        {
            CoreEngine.Run(Database, Find());
        }

        private static DatabaseDef Database
        {
            get { return CoreEngine.RequireCurrentTask().Database; }
        }

        private static int NextId()
        {
            return CoreData.Databases.Values.SelectMany(d => d.Segments).Select(s => s.Id).DefaultIfEmpty(0).Max() + 1;
        }

        private static SegmentCoreWrapper From(SegmentDef segment)
        {
            return new SegmentCoreWrapper
            {
                Id = segment.Id,
                Name = segment.Name,
                Text = segment.Text,
                Type = segment.Type,
                isUpToDate = segment.UpToDate,
                conditions = segment.Conditions.Select(c => c.Copy()).ToList()
            };
        }

        private SegmentDef Find()
        {
            SegmentDef segment = Database.Segments.FirstOrDefault(s => s.Id == Id);
            if (segment == null)
            {
                throw new CoreException("No segment " + Id);
            }
            return segment;
        }

        private void Store(SegmentDef segment)
        {
            segment.Name = Name ?? string.Empty;
            segment.Text = Text ?? string.Empty;
            segment.Type = string.IsNullOrEmpty(Type) ? segment.Type : Type;
            segment.Conditions = (conditions ?? new List<ConditionCoreWrapper>()).Select(c => c.Copy()).ToList();
        }
    }
}
