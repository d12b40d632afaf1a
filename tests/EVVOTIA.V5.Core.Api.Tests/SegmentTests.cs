/*
 * Builds a runtime segment whose single query keeps vehicles where element 202 equals E, saves and
 * executes it, checks the stored copy, queries element 501 for the segment id to find its members,
 * then deletes it.
 */
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using Xunit;

namespace EVVOTIA.V5.Core.Api.Tests
{
    [Collection("Core")]
    public class SegmentTests
    {
        private readonly CoreFixture _core;

        public SegmentTests(CoreFixture core)
        {
            _core = core;
        }

        [Fact]
        public void ASegmentIsCreatedRunQueriedOnAndDeleted()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                ISegmentManager segments = session.SegmentManager;
                ISegment electric = segments.CreateSegment();
                electric.Name = "Electric";
                electric.Type = SegmentType.Runtime;
                ISegmentQuery byFuel = electric.CreateSegmentQuery();
                ICondition fuel = byFuel.CreateCondition();
                fuel.OperatorType = OperatorType.Equals;
                fuel.Criteria.Add("E");
                byFuel.Conditions.Add(session.GetSubjectGroup().Search(202), fuel);
                electric.SegmentQueries.Add(byFuel);

                // Save stores the definition only; the stored segment stays not up to date until
                // Execute fills it.
                electric.Save();
                Assert.False(segments.GetSegment(electric.Id).IsUpToDate);
                electric.Execute();

                ISegment stored = segments.GetSegment(electric.Id);
                Assert.True(stored.IsUpToDate);
                Assert.Equal(new object[] { "Electric", SegmentType.Runtime }, new object[] { stored.Name, stored.Type });
                Assert.Equal(new[] { "E" }, stored.SegmentQueries.Single().Conditions.Get(202, "FUEL").Criteria);
                // Element 501 is matched against the segment id as a string, and its value on a
                // member vehicle reads as the segment name, so only 700202 belongs to Electric.
                IQueryResult inSegment = session.Query(false, 501).Where(501, OperatorType.Equals, electric.Id.ToString()).Run();
                Assert.Equal(new[] { 700202 }, inSegment.Vehicles.Select(v => v.UID));
                Assert.Equal("Electric", inSegment.Vehicles.Single().Value(501).GetValue());
                segments.DeleteSegment(electric.Id);
                // After DeleteSegment, GetSegments no longer lists the id.
                Assert.DoesNotContain(segments.GetSegments(), s => s.Id == electric.Id);
            }
        }
    }
}
