using System.Collections.Generic;

namespace EVVOTIA.V5.Core.Api.Interface
{
    /// <summary>
    /// A named set of vehicles, given by one or more segment queries.
    /// </summary>
    public interface ISegment
    {
        int Id { get; }

        SegmentType Type { get; set; }

        /// <summary>Whether the segment has been run since it last changed.</summary>
        bool IsUpToDate { get; }

        string Name { get; set; }

        string Description { get; set; }

        IList<ISegmentQuery> SegmentQueries { get; }

        void Save();

        /// <summary>Runs the stored segment: marks the vehicles it holds.</summary>
        void Execute();

        ISegmentQuery CreateSegmentQuery();
    }

    /// <summary>
    /// Conditions a vehicle must meet together to be in a segment.
    /// </summary>
    public interface ISegmentQuery
    {
        IQueryProperty<ICondition> Conditions { get; }

        ICondition CreateCondition();

        bool IsGlobal { get; set; }

        ISegmentQuery Clone();
    }

    public interface ISegmentManager
    {
        ISegment GetSegment(int segmentId);

        IEnumerable<ISegment> GetSegments();

        ISegment CreateSegment();

        void DeleteSegment(int segmentId);
    }
}
