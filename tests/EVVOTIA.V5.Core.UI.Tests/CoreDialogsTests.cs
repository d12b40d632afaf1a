using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.Api.Tests;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Core.UI.OptionViewer;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using Xunit;

namespace EVVOTIA.V5.Core.UI.Tests
{
    /// <summary>
    /// The dialogs' work that runs without WPF, through 016's own classes on 015 and its core stand-in.
    /// Bulk build goes through OptionManager, which CoreDialogsHelper.BuildOptions/UnBuildOptions call:
    /// CoreDialogsHelper itself keeps its views in a static field typed with WPF's Window, so Mono
    /// cannot load the class.
    /// </summary>
    [Collection("Core")]
    public class CoreDialogsTests
    {
        private readonly CoreFixture _core;

        public CoreDialogsTests(CoreFixture core)
        {
            _core = core;
        }

        [Fact]
        public void BulkBuildAndUnbuildWorkOnEachOfAQuerysVehiclesAndRefreshOnce()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                List<IVehicle> vehicles = session.Query(true, 2000101).Where(112, OperatorType.Equals, "AB:12").Run().Vehicles.ToList();
                int refreshed = 0;
                var param = new OptionBuilderParameters
                {
                    VehiclesToBuildOrUnbuild = vehicles.Select(v => new KeyValuePair<IVehicle, List<IOption>>(v, v.GetOptions().Where(o => o.Code == "TECH").ToList())).ToList(),
                    RefreshData = () => refreshed++
                };

                OptionManager.Build(param);

                Assert.Equal(new[] { 700101, 700102 }, vehicles.Select(v => v.UID));
                Assert.All(vehicles, v => Assert.Contains("TECH", v.Built()));
                Assert.Equal(new[] { "NAV", "TECH", "ALLOY" }, vehicles[0].Built());
                OptionManager.UnBuild(param);
                Assert.All(vehicles, v => Assert.Empty(v.Built()));
                Assert.Equal(2, refreshed);
            }
        }

        [Fact]
        public void AListConditionWrittenByThePredicateEditorIsReadByTheQuery()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                IQuery query = session.Query(false, 2000101);
                ISchemaElement power = query.SubjectGroup.Search(201);
                var editor = (PredicatesConditionViewModel)ConditionViewModelBase.Get(power, query.Conditions, query);
                editor.Operator = PredicateType.IsIn;
                editor.Values.Add("70");
                editor.Values.Add("60");

                Assert.True(editor.Apply());
                query.Conditions.Add(power, editor.Condition);

                Assert.Equal(new[] { 700101, 700201 }, query.Run().Vehicles.Select(v => v.UID).OrderBy(u => u));
            }
        }

        [Fact]
        public void AnExcludingPickListConditionLeavesOutThePickedValues()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                IQuery query = session.Query(false, 2000101);
                ISchemaElement fuel = query.SubjectGroup.Search(202);
                var editor = (PickListConditionViewModel)ConditionViewModelBase.Get(fuel, query.Conditions, query);
                editor.Values.Single(v => v.Value == "P").IsSelected = true;
                editor.IsExclude = true;

                Assert.True(editor.Apply());
                query.Conditions.Add(fuel, editor.Condition);

                Assert.Equal(new[] { 700103, 700202 }, query.Run().Vehicles.Select(v => v.UID).OrderBy(u => u));
            }
        }

        /// <summary>
        /// The models of the choose page's tree, made from 015's makes and models as AddModels makes
        /// them (ChooseVehicleViewModel itself has a grid-typed field, so Mono cannot load it).
        /// </summary>
        [Fact]
        public void TickingAModelOfTheChoosePageAsksForItsVersionsByMakeAndModelCodes()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                KeyValuePair<string, string> make = session.GetMakesForCountry("UK").First();
                KeyValuePair<int, string> model = session.GetModelsForMake("UK", make.Key).First();
                ModelItemEventArgs ticked = null;
                ModelItemEx.ModelSelectionEventHandler handler = (sender, e) => ticked = e;
                ModelItemEx.ModelSelectionChanges += handler;

                new ModelItemEx() { Name = model.Value, Id = model.Key.ToString(), MakeId = make.Key, Make = make.Value, CountryEvvotiaCode = "UK" }.IsSelected = true;

                ModelItemEx.ModelSelectionChanges -= handler;
                Assert.Equal(new[] { 700101, 700102 }, session.GetVersionsForModel(ticked.CountryEvvotiaCode, ticked.MakeId, ticked.ModelId).Vehicles.Select(v => v.UID));
            }
        }

        [Fact]
        public void TheUserDefinedVehicleManagerUpdatesAnEquipmentItemAsStandardEquipment()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                IVehicle vehicle = session.Query(true, 2000101, 402).Where(112, OperatorType.Equals, "AB:30").Run().Vehicles.Single();

                var manager = UDV.ManagerViewModel.Get(new UDVParameters { Vehicle = vehicle, ItemValue = (IItemValue)vehicle.Value(402), OpenMode = OpenMode.Update });

                Assert.IsType<UDV.UpdateStandard_ManagerViewModel>(manager);
            }
        }

        [Fact]
        public void TheControlPanelsBuildAnalysisLinesAndChooseTabsOpenOnASpecsDatabase()
        {
            using (ISession session = _core.Open("JMS_UK"))
            {
                IJATOSettingsProvider settings = new EVVOTIASettingsProvider();
                IDatabase database = session.Database;
                ISubjectGroup subjectGroup = session.GetSubjectGroup();

                var build = new BuildPageViewModel("KeyBuild_2", new BuildSettings(settings, false, database.Code, database.Type));
                var analysisLines = new AnalysisLinesPageViewModel("KeyEvvotiaPrefTip", new AnalysisLinesSettings(new Api.DatabaseManager(), subjectGroup, settings, null, database.Code, database.Description, database.Type));
                var choose = new ChoosePageViewModel("KeyChoose_2", new ChooseVersionSettings(subjectGroup, settings, false, database.Code, database.Type));

                Assert.True(build.TabEnabled && analysisLines.TabEnabled && choose.TabEnabled);
                Assert.Contains(choose.GetItemSelectionList, item => item.AttributeName == "Make");
            }
        }

        [Fact]
        public void TheControlPanelsBuildTabSavesItsSettingsAndLoadsThemBack()
        {
            IJATOSettingsProvider settings = new EVVOTIASettingsProvider();
            var tab = new BuildPageViewModel("KeyBuild_2", new BuildSettings(settings, false, "Cars_Current_UK", DatabaseType.Cars_Current));
            tab.BuildMethods = BuildMethods.StandardOrBuiltOrOptional;
            tab.MustBStdOrBuiltOrNA = true;
            tab.BuildInitialisation = BuildInitialisation.KeepAllBuiltOptions;
            tab.OnlyCompareAvailability = true;
            tab.PutAddedItemIntoWorkSheet = false;
            tab.MaxTimeToAttmtBuild = "0";

            tab.Save();
            var loaded = new BuildPageViewModel("KeyBuild_2", new BuildSettings(settings, false, "Cars_Current_UK", DatabaseType.Cars_Current));

            Assert.Equal(new object[] { BuildMethods.StandardOrBuiltOrOptional, true, BuildInitialisation.KeepAllBuiltOptions, true, false, "180" },
                new object[] { loaded.BuildMethods, loaded.MustBStdOrBuiltOrNA, loaded.BuildInitialisation, loaded.OnlyCompareAvailability, loaded.PutAddedItemIntoWorkSheet, loaded.MaxTimeToAttmtBuild });
        }
    }
}
