/*
 * Checks database listing and session use: the databases from the fixture's user list, their
 * subject groups and schema, saved queries loaded, saved under a new id and deleted, the default
 * sort order, and version lookup by country, make and model.
 */
using System;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.Model;
using Xunit;

namespace EVVOTIA.V5.Core.Api.Tests
{
    [Collection("Core")]
    public class SessionTests
    {
        private readonly CoreFixture _core;

        public SessionTests(CoreFixture core)
        {
            _core = core;
        }

        [Fact]
        public void DatabasesOfTheUserListOpenOnTheirSubjectGroups()
        {
            var databases = new DatabaseManager().GetDatabases().ToList();

            // The codes come back in ordinal order, not in the fixture's list order, so index 1
            // below is Cars_Current_UK.
            Assert.Equal(new[] { "Cars_Current_DE", "Cars_Current_UK", "JMS_UK" }, databases.Select(d => d.Code));
            IDatabase uk = databases[1];
            Assert.Equal(DatabaseType.Cars_Current, uk.Type);
            Assert.Equal("United Kingdom", uk.Country.Name);
            Assert.Equal("UK current cars", uk.Description);
            Assert.Equal(new DateTime(2024, 3, 1, 6, 0, 0), uk.GetLastUpdateDate());
            Assert.Equal("Specifications", uk.GetSubjectGroups()[uk.DefaultSubjectGroupId]);
            // Subject group 7 is not among the database's groups; Assert.Throws demands exactly
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => _core.Sessions.CreateSession(uk, 7));
            using (ISession session = _core.Sessions.CreateSession(uk, 1))
            {
                ISubjectGroup schema = session.GetSubjectGroup();
                Assert.Equal(new[] { "ID", "ENG", "PRC", "EQP", "SEG" }, schema.Subjects.Select(s => s.Code));
                Assert.Equal(SchemaType.Master, schema.Search(111).SchemaType);
                Assert.Equal("PRICE", schema.Search(302).Parent.Code);
                Assert.Equal(new[] { "BODY", "MKT" }, schema.Subjects.First().Attributes.Select(a => a.Code));
            }
        }

        [Fact]
        public void SavedQueriesAreLoadedSavedAndDeleted()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                // Single throws unless exactly one saved query has this name.
                IQueryInfo stored = session.GetSavedQueries().Single(q => q.Name == "Abrant range");
                Assert.True(stored.HasConditions && stored.HasSelections);
                // Starting at true lets the assertion below prove that LoadQuery wrote false.
                bool lost = true;

                IQuery query = session.LoadQuery(stored, ref lost);

                Assert.False(lost);
                Assert.Equal(new[] { "AB" }, query.Conditions.Get(111, "MAKE").Criteria);
                Assert.Equal(SortOrder.Asc, query.Selections.Get(302, "RRP").SortOrder);
                query.Name = "Abrant diesels";
                query.Where(202, OperatorType.Equals, "D");
                // SaveAs_Query gives the edited query a new id and keeps the stored one unchanged.
                session.SaveAs_Query(query);
                Assert.NotEqual(stored.Id, query.Id);
                IQuery saved = session.LoadQuery(query.Id, ref lost);
                Assert.Equal("Abrant diesels", saved.Name);
                Assert.Equal(new[] { "D" }, saved.Conditions.Get(202, "FUEL").Criteria);
                // Where added only a condition, so all four selections come from the stored query.
                Assert.Equal(4, saved.Selections.GetKeys().Count);
                // Deleting the copy leaves only the original, so later tests see the same saved
                // list.
                session.DeleteQuery(query.Id);
                Assert.Equal(new[] { "Abrant range" }, session.GetSavedQueries().Select(q => q.Name));
            }
        }

        [Fact]
        public void TheDefaultSortOrderGetsTheHeaderElementsItLacks()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                // For a new query with no selections, the default sort order gets elements 111,
                // 112 and 2000101 with priorities 1, 2 and 0.
                IQueryProperty<ISelection> sorts = session.GetDefaultSortOrderSelections(session.CreateQuery(), session.GetSubjectGroup());

                Assert.Equal(new[] { 111, 112, 2000101 }, sorts.GetKeys().Select(k => k.Id));
                Assert.Equal(new[] { 1, 2, 0 }, sorts.GetValues().Select(s => s.SortOrderPriority));
            }
        }

        [Fact]
        public void VersionsAreChosenByCountryMakeAndModel()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                // A session on the UK database offers only one country, with ISO code GB.
                Assert.Equal("GB", session.GetCountries().Single().IsoCode);
                Assert.Equal(new[] { "Abrant", "Korvel", "Minova" }, session.GetMakesForCountry("UK").Values);
                // Model keys are ints here, while GetVersionsForModel takes the model as the
                // string "12".
                Assert.Equal(new[] { 12, 30 }, session.GetModelsForMake("UK", "AB").Keys);

                IQueryResult versions = session.GetVersionsForModel("UK", "AB", "12");

                Assert.Equal(new[] { 700101, 700102 }, versions.Vehicles.Select(v => v.UID));
            }
        }
    }
}
