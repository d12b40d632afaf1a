/*
 * Round-trip tests for the queries, segments and user-defined vehicles kept with an installed
 * database. The constructor installs UK and imports two queries, one segment and two vehicles, one
 * of them marked for deletion, so every test starts from that set in fresh folders. Test
 * parallelization is off for the assembly because EVVOTIA_DB_DIR is process-wide.
 */
using System;
using System.IO;
using System.Linq;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.DataUpdate.Tests;
using Xunit;

namespace EVVOTIA.V5.DataUpdate.Database.Utilities.Tests
{
    public sealed class UserDataTests : IDisposable
    {
        /// <summary>
        /// "Estates" has no Description; the overwrite theory relies on that to tell the kept query
        /// from the replaced one.
        /// </summary>
        private const string QueriesAndSegments = @"{ ""Database"": ""UK"",
  ""Queries"": [ { ""Name"": ""Small cars"", ""Description"": ""Hatchbacks under 4 m"", ""Definition"": { ""BodyType"": ""HA"", ""MaxLength"": 4000 } },
                 { ""Name"": ""Estates"", ""Definition"": { ""BodyType"": ""ES"" } } ],
  ""Segments"": [ { ""Name"": ""City"", ""Definition"": [ ""A"", ""B"" ] } ] }";

        /// <summary>
        /// "Concept 2" has no Definition and MarkedForDeletion; GetUDVItemNames is expected to list
        /// it, GetUDVImportItemNames not.
        /// </summary>
        private const string Vehicles = @"{ ""Database"": ""UK"", ""Vehicles"": [
  { ""Name"": ""Concept 1"", ""Definition"": { ""Price"": 19990 } },
  { ""Name"": ""Concept 2"", ""MarkedForDeletion"": true } ] }";

        private readonly DataUpdateFolders _folders = new DataUpdateFolders();

        public UserDataTests()
        {
            _folders.Installed("UK", new DateTime(2024, 1, 31, 0, 0, 0, DateTimeKind.Utc));
            // The overwrite flag is false; the database was just installed, so nothing can clash.
            UserQuerySegmentManager.Import("UK", _folders.Input("mine.EXP", QueriesAndSegments), false);
            UserDefinedVehicleManager.Import("UK", _folders.Input("mine.TFF", Vehicles));
        }

        public void Dispose()
        {
            _folders.Dispose();
        }

        /// <summary>
        /// What the Data Update service does around a database install: export the user data,
        /// install the new database (which has none), import it back.
        /// </summary>
        [Fact]
        public void UserDataExportedBeforeAReinstallIsImportedBackWhole()
        {
            // Both exports share one stem, UK240131, with .EXP for queries and segments and .TFF
            // for vehicles.
            string queries = Path.Combine(_folders.Root, "UK240131.EXP"), vehicles = Path.ChangeExtension(queries, ".TFF");
            UserQuerySegmentManager.Export("UK", queries);
            UserDefinedVehicleManager.Export("UK", vehicles);

            // A newer package replaces the database; the next assert checks the reinstall left no
            // queries, so what follows proves the import alone restored them.
            _folders.Installed("UK", new DateTime(2024, 2, 29, 0, 0, 0, DateTimeKind.Utc));
            Assert.Empty(UserQuerySegmentManager.GetQueriesFromDatabase("UK"));
            UserQuerySegmentManager.Import("UK", queries, true);
            UserDefinedVehicleManager.Import("UK", vehicles);

            Assert.Equal(new[] { "Small cars", "Estates" }, UserQuerySegmentManager.GetQueriesFromDatabase("UK").Select(q => q.Name));
            Assert.Equal("Hatchbacks under 4 m", UserQuerySegmentManager.GetQueriesFromDatabase("UK").First().Description);
            Assert.Equal(new[] { "City" }, UserQuerySegmentManager.GetSegmentsFromDatabase("UK").Select(s => s.Name));
            Assert.Equal(new[] { "Concept 1", "Concept 2" }, UserDefinedVehicleManager.GetUDVItemNames("UK"));
            string again = Path.Combine(_folders.Root, "again.EXP");
            UserQuerySegmentManager.Export("UK", again);
            // Comparing a second export's text with the first checks the whole round trip,
            // including order, descriptions, definitions and segments, beyond the names asserted
            // above.
            Assert.Equal(File.ReadAllText(queries), File.ReadAllText(again));
        }

        [Theory]
        [InlineData(true, "Station wagons")]
        [InlineData(false, null)]
        public void ImportReplacesAQueryOfTheSameNameOnlyWhenAskedTo(bool overwrite, string description)
        {
            // The name is lower-case "estates": the test expects it to match the existing
            // "Estates" regardless of case, replacing the description only when overwrite is true.
            string file = _folders.Input("changed.EXP", @"{ ""Database"": ""UK"", ""Queries"": [ { ""Name"": ""estates"", ""Description"": ""Station wagons"" } ] }");

            UserQuerySegmentManager.Import("UK", file, overwrite);

            // Single also asserts the import added no second query differing only in case.
            DatabaseUserDataItem estates = UserQuerySegmentManager.GetQueriesFromDatabase("UK").Single(q => q.Name.Equals("Estates", StringComparison.OrdinalIgnoreCase));
            // An empty description is read as the name, so in the false case the untouched
            // "Estates" compares equal to description ?? "Estates".
            Assert.Equal(description ?? "Estates", string.IsNullOrEmpty(estates.Description) ? estates.Name : estates.Description);
        }

        [Fact]
        public void ListedItemsAloneAreExportedAndDeleted()
        {
            // Items are picked out by type and name only.
            var estates = new DatabaseUserDataItem { DataType = UserDataType.Queries, Name = "Estates" };
            string file = Path.Combine(_folders.Root, "estates.EXP");

            // Export and Delete get the same one-item list: the file must hold only Estates and no
            // segments, and the database keeps Small cars and City.
            UserQuerySegmentManager.Export("UK", file, new[] { estates }.ToList());
            UserQuerySegmentManager.Delete("UK", new[] { estates }.ToList());

            Assert.Equal(new[] { "Estates" }, UserQuerySegmentManager.GetQueriesFromFile(file, "UK").Select(q => q.Name));
            Assert.Empty(UserQuerySegmentManager.GetSegmentsFromFile(file, "UK"));
            Assert.Equal(new[] { "Small cars" }, UserQuerySegmentManager.GetQueriesFromDatabase("UK").Select(q => q.Name));
            Assert.Single(UserQuerySegmentManager.GetSegmentsFromDatabase("UK"));
        }

        [Fact]
        public void VehiclesMarkedForDeletionAreNoImportItems()
        {
            // Concept 2 is left out because it is marked for deletion.
            Assert.Equal(new[] { "Concept 1" }, UserDefinedVehicleManager.GetUDVImportItemNames("UK"));
        }

        [Fact]
        public void VehiclesOfOneDatabaseDoNotImportIntoAnother()
        {
            // DE is installed first, so the refusal below cannot come from DE being absent.
            _folders.Installed("DE", new DateTime(2024, 1, 31, 0, 0, 0, DateTimeKind.Utc));
            string file = Path.Combine(_folders.Root, "UK.TFF");
            UserDefinedVehicleManager.Export("UK", file);

            Assert.Throws<InvalidDataException>(() => UserDefinedVehicleManager.Import("DE", file));
            // The refused import must also leave no vehicles behind in DE.
            Assert.Empty(UserDefinedVehicleManager.GetVehiclesFromDatabase("DE"));
        }
    }
}
