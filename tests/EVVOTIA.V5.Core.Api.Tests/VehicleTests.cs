/*
 * Exercises the vehicle API against sessions opened on the shared fixture. Each test opens
 * Cars_Current_UK, fetches one vehicle by uid through the Vehicle helper, then reads, builds,
 * unbuilds, edits, saves, duplicates or extends it and asserts the outcome. Answer supplies the
 * callback that BuildOption and UnbuildOption call when a rule needs a decision. It records every
 * relationship it is asked about, so a test can check which rules fired and in what order. The two
 * tests whose saves succeed use uids 700102 and 700103, and the others use 700101 and 700102.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using Xunit;

namespace EVVOTIA.V5.Core.Api.Tests
{
    /// <summary>
    /// xUnit never runs classes of one collection in parallel, so sessions opened from the fixture
    /// by these tests and by the other Core classes do not overlap. The CoreFixture taken by the
    /// constructor is supplied by xUnit.
    /// </summary>
    [Collection("Core")]
    public class VehicleTests
    {
        /// <summary>
        /// Shared by every test in the class; each test opens and disposes its own session through
        /// it.
        /// </summary>
        private readonly CoreFixture _core;

        public VehicleTests(CoreFixture core)
        {
            _core = core;
        }

        /// <summary>
        /// Queries for the selected element ids, filtered by element 176 equal to the uid written
        /// as text, and returns the one matching vehicle. Single throws when the filter matches
        /// none or several, so a wrong uid fails the test at once.
        /// </summary>
        private static IVehicle Vehicle(ISession session, int uid, params int[] selected)
        {
            return session.Query(true, selected).Where(176, OperatorType.Equals, uid.ToString()).Run().Vehicles.Single();
        }

        private static OptionBuildWarning Answer(bool goOn, List<IOptionRelationship> asked)
        {
            // The lambda fits OptionBuildWarning: it appends the relationship it is asked about to
            // asked, never names unwanted options, and returns goOn. As the tests show,
            // Answer(false, …) makes the build leave nothing built, and Answer(true, …) lets it go
            // on with the rule's consequences.
            return (IOption option, IOptionRelationship relationship, out List<IOption> unwanted) =>
            {
                asked.Add(relationship);
                unwanted = null;
                return goOn;
            };
        }

        [Fact]
        public void AVehicleGivesItsValuesAndItsOptionsWithPricesAndRules()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                ISubjectGroup schema = session.GetSubjectGroup();
                IVehicle vehicle = Vehicle(session, 700101, 111);

                // Element 111 was selected in the query, and its single value is read as text.
                Assert.Equal("Abrant", vehicle.RetrieveValues(schema.Search(111)).GetValue());
                var paint = (IItemValue)vehicle.RetrieveValues(schema.Search(404));
                Assert.Equal("Solid", paint.GetValue());
                // Attribute values hang off the item value and are found by attribute id. GetValue
                // reads attribute 405 of the first instance.
                Assert.Equal("White", paint.AttributeValues.First(a => a.Attribute.Id == 405).GetValue());
                List<IOption> options = vehicle.GetOptions().ToList();
                // The order of GetOptions is asserted, and the indexes below rely on it:
                // options[1] is NAV and options[2] is TECH.
                Assert.Equal(new[] { "SUNR", "NAV", "TECH", "ALLOY" }, options.Select(o => o.Code));
                // Prices yields one entry for NAV while AllPrices yields three. Value, type and
                // description are compared together as one array.
                IPrice price = options[1].Prices.Single();
                Assert.Equal(new object[] { 900f, PriceDataType.RetailPrice, "Retail price" }, new object[] { price.Value, price.Type, price.Description });
                Assert.Equal(3, options[1].AllPrices.Count());
                IOptionRelationship includes = options[2].Relationships.Single();
                Assert.Equal(RelationshipType.Includes, includes.RelationshipType);
                // The Includes rule has one child node, whose own children are option nodes;
                // TECH's rule includes NAV and ALLOY.
                Assert.Equal(new[] { "NAV", "ALLOY" }, includes.Children.Single().Children.Cast<IRelationshipOptionNode>().Select(n => n.Option.Code));
                // Passing an item restricts GetOptions to the options tied to element 402, which
                // are NAV and TECH here.
                Assert.Equal(new[] { "NAV", "TECH" }, vehicle.GetOptions((IItem)schema.Search(402)).Select(o => o.Code));
            }
        }

        [Fact]
        public void APackIsBuiltWithWhatItIncludesAndUnbuiltWithIt()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                // Elements 302, 402 and 403 are selected so their values can be compared before
                // and after the build.
                IVehicle vehicle = Vehicle(session, 700101, 302, 402, 403);
                float price = vehicle.Value(302).GetValue<float>().Value;
                IOption pack = vehicle.GetOptions().Single(o => o.Code == "TECH");
                var asked = new List<IOptionRelationship>();

                vehicle.BuildOption(new[] { pack }, Answer(true, asked));

                Assert.Equal(new[] { "NAV", "TECH", "ALLOY" }, vehicle.Built());
                // Building TECH also builds NAV and ALLOY through its Includes rule, and element
                // 302 rises by 1400 in all. Unbuilding TECH drops all three and brings 302 back to
                // its starting value.
                Assert.Equal(price + 1400, vehicle.Value(302).GetValue<float>());
                Assert.Equal("Built option", vehicle.Value(402).GetValue());
                vehicle.UnbuildOption(new[] { pack }, Answer(true, asked));
                Assert.Empty(vehicle.Built());
                Assert.Equal(price, vehicle.Value(302).GetValue<float>());
                Assert.Equal("Optional", vehicle.Value(403).GetValue());
                // Includes never prompts: asked stays empty across both the build and the unbuild.
                Assert.Empty(asked);
            }
        }

        [Fact]
        public void BuildingAndUnbuildingAsksWhenARuleIsBrokenAndFollowsTheAnswer()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                IVehicle vehicle = Vehicle(session, 700101);
                var options = vehicle.GetOptions().ToDictionary(o => o.Code);
                var asked = new List<IOptionRelationship>();

                // NAV requires ALLOY. Declining the Requires prompt leaves nothing built, and
                // accepting it builds NAV together with ALLOY.
                vehicle.BuildOption(new[] { options["NAV"] }, Answer(false, asked));
                Assert.Empty(vehicle.Built());
                vehicle.BuildOption(new[] { options["NAV"] }, Answer(true, asked));
                Assert.Equal(new[] { "NAV", "ALLOY" }, vehicle.Built());
                // Unbuilding ALLOY prompts on NAV's Requires rule and, once accepted, removes NAV
                // as well.
                vehicle.UnbuildOption(new[] { options["ALLOY"] }, Answer(true, asked));
                Assert.Empty(vehicle.Built());
                vehicle.BuildOption(new[] { options["SUNR"] }, Answer(true, asked));
                // The final list has no SUNR, so building TECH removed the SUNR built just before,
                // after an Excludes prompt.
                vehicle.BuildOption(new[] { options["TECH"] }, Answer(true, asked));
                Assert.Equal(new[] { "NAV", "TECH", "ALLOY" }, vehicle.Built());

                // Five calls record four prompts: Requires at the declined NAV build, the accepted
                // NAV build and the ALLOY unbuild, then Excludes at the TECH build. The SUNR build
                // therefore adds none.
                Assert.Equal("Requires Requires Requires Excludes", string.Join(" ", asked.Select(r => r.RelationshipType)));
            }
        }

        [Fact]
        public void EditedInstancesAreSavedWithTheElementsRelatedToThem()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                ISubjectGroup schema = session.GetSubjectGroup();
                // Uid 700102 starts with three instances of element 404, as GetValueCount checks.
                IVehicle vehicle = Vehicle(session, 700102, 404);
                var paint = (IItemValue)vehicle.RetrieveValues(schema.Search(404));
                Assert.Equal(3, paint.GetValueCount());

                // The index argument edits only instance 2, the third one counted from zero, of
                // attribute 405.
                paint.AttributeValues.First(a => a.Attribute.Id == 405).SetValue("Pearl white", 2);
                vehicle.SaveVehicle();

                paint = (IItemValue)vehicle.RetrieveValues(schema.Search(404));
                // After re-reading, the item and attribute 405 keep all three instances in order.
                // Element 140 still holds its three values, so saving one edited instance kept the
                // related elements.
                Assert.Equal(new[] { "Solid", "Metallic", "Metallic" }, paint.GetValues());
                Assert.Equal(new[] { "White", "Ember red", "Pearl white" }, paint.AttributeValues.First(a => a.Attribute.Id == 405).GetValues());
                Assert.Equal(new[] { "UK", "DE", "FR" }, vehicle.RetrieveValues(schema.Search(140)).GetValues());
            }
        }

        [Fact]
        public void AnAddedInstanceIsSavedWithTheElementsRelatedToIt()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                ISubjectGroup schema = session.GetSubjectGroup();
                // Uid 700103 starts with one instance, whose attribute 405 is Graphite, as the
                // final assertion shows.
                IVehicle vehicle = Vehicle(session, 700103, 404);
                var paint = (IItemValue)vehicle.RetrieveValues(schema.Search(404));

                // AddInstance appends an instance and its return value is used as the index
                // SetValue writes to.
                paint.AttributeValues.First(a => a.Attribute.Id == 405).SetValue("Pearl white", paint.AddInstance());
                vehicle.SaveVehicle();

                paint = (IItemValue)vehicle.RetrieveValues(schema.Search(404));
                Assert.Equal(new[] { "Graphite", "Pearl white" }, paint.AttributeValues.First(a => a.Attribute.Id == 405).GetValues());
                Assert.Equal("UK", vehicle.RetrieveValues(schema.Search(140)).GetValue());
            }
        }

        [Fact]
        public void SavingAttributesOfOneItemWithDifferentValueCountsFailsAndKeepsTheEdits()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                IVehicle vehicle = Vehicle(session, 700101, 130, 140);
                IValue body = vehicle.Value(130), markets = vehicle.Value(140);
                // Element 130 holds one value and 140 holds two. Per the test name both belong to
                // one item, and saving them with differing counts is expected to throw.
                Assert.Equal(new object[] { 1, 2 }, new object[] { body.GetValueCount(), markets.GetValueCount() });
                body.SetValue("Estate");
                // Index 1 replaces the second value of 140, so the counts stay at 1 and 2 and the
                // save is refused.
                markets.SetValue("France", 1);

                Assert.Throws<InvalidOperationException>(() => vehicle.SaveVehicle());

                // The refused save leaves both in-memory edits in place.
                Assert.Equal("Estate", body.GetValue());
                Assert.Equal(new[] { "UK", "France" }, markets.GetValues());
            }
        }

        [Fact]
        public void DeletingAnInstanceKeepsTheEditStatesOfTheOthers()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                var paint = (ItemValue)Vehicle(session, 700102, 404).RetrieveValues(session.GetSubjectGroup().Search(404));
                paint.SetValueEditState(2, ValueEditState.Modified);

                // Edit states are indexed like instances: instance 2 is marked, instance 0 is
                // deleted, and the mark must follow its instance down to index 1.
                paint.DeleteInstance(0);

                Assert.Equal(ValueEditState.Modified, paint.GetValueEditState(1));
            }
        }

        [Fact]
        public void ADuplicateIsEditedAndBuiltWithoutChangingTheOriginal()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                IVehicle vehicle = Vehicle(session, 700101, 111);
                // The copy must be independent: building SUNR and changing 111 on it leaves the
                // original's value at Abrant and its built list empty.
                IVehicle copy = vehicle.Duplicate();

                copy.BuildOption(new[] { copy.GetOptions().Single(o => o.Code == "SUNR") }, Answer(true, new List<IOptionRelationship>()));
                copy.Value(111).SetValue("Korvel");

                Assert.Equal(new[] { "SUNR" }, copy.Built());
                Assert.Equal("Abrant", vehicle.Value(111).GetValue());
                Assert.Empty(vehicle.Built());
            }
        }

        [Fact]
        public void AnOptionCreatedForAnItemIsAddedToTheVehicle()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                IVehicle vehicle = Vehicle(session, 700101, 404);
                // CreateOption gives an option for item 404 that already has one item value and
                // one price. The test fills them in before AddOption.
                IOption pearl = vehicle.CreateOption((IItem)session.GetSubjectGroup().Search(404));
                pearl.Code = "PRL";
                pearl.Description = "Pearl paint";
                pearl.ItemValues.Single().AttributeValues.Single(a => a.Attribute.Id == 405).SetValue("Pearl white");
                pearl.AllPrices.Single().Value = 950;

                vehicle.AddOption(pearl);

                IOption added = vehicle.GetOptions().Single(o => o.Code == "PRL");
                // The added option keeps the Id that CreateOption gave it, along with its price
                // and its attribute 405 value.
                Assert.Equal(pearl.Id, added.Id);
                Assert.Equal(950f, added.Prices.Single().Value);
                Assert.Equal("Pearl white", added.ItemValues.Single().AttributeValues.First(a => a.Attribute.Id == 405).GetValue());
            }
        }
    }
}
