/*
 * Runs queries on Cars_Current_UK through the shared Core fixture: conditions filter the vehicles
 * and selections sort them, a result can be reordered by index, market values are limited to
 * licensed countries, and blank or unknown values read back as null while keeping their state.
 */
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using Xunit;

namespace EVVOTIA.V5.Core.Api.Tests
{
    [Collection("Core")]
    public class QueryTests
    {
        private readonly CoreFixture _core;

        public QueryTests(CoreFixture core)
        {
            _core = core;
        }

        [Fact]
        public void AQueryRunsItsConditionsAndSortsByItsSelectionsAndKeepsARearrangedOrder()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                // Selects three elements and adds two conditions to the same query; only two
                // vehicles, 700103 and 700102, meet both.
                IQuery query = session.Query(false, 2000101, 201, 302)
                    .Where(111, OperatorType.Equals, "AB")
                    .Where(201, OperatorType.GreaterThan, "80");
                // Sorting element 302 descending puts 700103, whose value is 31400, ahead of
                // 700102.
                query.Selections.Get(302, "RRP").SortOrder = SortOrder.Desc;

                IQueryResult result = query.Run();

                Assert.Equal(Query_RunState.Query_RunState_Normal, result.RunState);
                Assert.Equal(new[] { 700103, 700102 }, result.Vehicles.Select(v => v.UID));
                IVehicle thirty = result.Vehicles.First();
                Assert.Equal("Thirty 2.0d Estate", thirty.Value(2000101).GetValue());
                Assert.Equal(31400f, thirty.Value(302).GetValue<float>());
                // RearrangeQueryResult takes vehicle Index values in the new order; reversing the
                // two indexes swaps the vehicles, and GetQueryResult returns the new order.
                query.RearrangeQueryResult(result.Vehicles.Select(v => v.Index).Reverse().ToList());
                Assert.Equal(new[] { 700102, 700103 }, query.GetQueryResult().Vehicles.Select(v => v.UID));
            }
        }

        [Fact]
        public void AllowedMarketsAreOnlyTheLicensedCountries()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                ISubjectGroup schema = session.GetSubjectGroup();

                // No licence has been validated here, so no country is licensed.
                Assert.Empty(schema.Search(140).AllowValues.Values);
                // Element 140 offers nothing either for display or for querying.
                Assert.Empty(schema.Search(140).AllowValues.ValuesForQuery);
                // Element 110 lists all three configured countries in their configuration order,
                // but only UK is offered for querying.
                Assert.Equal(new[] { "UK", "DE", "FR" }, schema.Search(110).AllowValues.Values.Select(v => v.Value));
                Assert.Equal(new[] { "UK" }, schema.Search(110).AllowValues.ValuesForQuery.Select(v => v.Value));
            }
        }

        [Fact]
        public void BlankAndUnknownValuesReadAsNullAndKeepTheirState()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                // The In operator with two UIDs as strings keeps exactly those two vehicles.
                var vehicles = session.Query(false, 2000101, 201, 203, 404).Where(176, OperatorType.In, "700103", "700202").Run().Vehicles.ToList();
                IVehicle thirty = vehicles.Single(v => v.UID == 700103);
                IVehicle five = vehicles.Single(v => v.UID == 700202);

                Assert.Equal(ValueDataState.Unknown, thirty.Value(203).GetValueState());
                Assert.Null(thirty.Value(203).GetValue());
                Assert.Equal(ValueDataState.Blank, five.Value(404).GetValueState());
                Assert.Null(five.Value(404).GetValue());
                IValue power = thirty.Value(201);
                Assert.Equal(140, power.GetValue<int>());
                // On element 201, whose values read as int, "?" makes the value Unknown and " "
                // makes it Blank, both reading as null; "150" parses back to a number.
                power.SetValue("?");
                Assert.Equal(ValueDataState.Unknown, power.GetValueState());
                Assert.Null(power.GetValue());
                power.SetValue(" ");
                Assert.Equal(ValueDataState.Blank, power.GetValueState());
                power.SetValue("150");
                Assert.Equal(150, power.GetValue<int>());
                IValue version = thirty.Value(2000101);
                Assert.Equal(ValueDataState.Normal, version.GetValueState());
                // Unlike element 201, element 2000101 becomes Unknown on "?" but still returns the
                // text "?".
                version.SetValue("?");
                Assert.Equal(ValueDataState.Unknown, version.GetValueState());
                Assert.Equal("?", version.GetValue());
            }
        }
    }
}
