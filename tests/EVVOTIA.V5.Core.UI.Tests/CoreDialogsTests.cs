/*
 * Drives the dialog and control-panel view models with no window. Each test opens a session or a
 * fresh settings provider and asserts what a view model computes, saves or loads back. The
 * condition tests get an editor from ConditionViewModelBase.Get, apply it, add its Condition to
 * the query by hand, then check which uids the query returns. The settings tests save through one
 * view model and read the values back through a new one built on another provider. Rule recasts a
 * relationship from the data under another RelationshipType, and OpenControlPanel builds the panel
 * for tests that run its OK command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVVOTIA.V5.Core.Api;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.Api.Tests;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Core.UI.OptionViewer;
using EVVOTIA.V5.Shared.Licencing;
using EVVOTIA.V5.Shared.Messaging;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Model.Proxy;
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
        /// <summary>
        /// Supplies the sessions each test opens. Its Sessions list is also handed to the control
        /// panel and to the default-query settings.
        /// </summary>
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
                // The filter of element 112 equal to AB:12 matches 700101 and 700102, as asserted
                // below. Each vehicle is paired with its own TECH option.
                List<IVehicle> vehicles = session.Query(true, 2000101).Where(112, OperatorType.Equals, "AB:12").Run().Vehicles.ToList();
                int refreshed = 0;
                var param = new OptionBuilderParameters
                {
                    VehiclesToBuildOrUnbuild = vehicles.Select(v => new KeyValuePair<IVehicle, List<IOption>>(v, v.GetOptions().Where(o => o.Code == "TECH").ToList())).ToList(),
                    RefreshData = () => refreshed++
                };

                // Build and UnBuild each call RefreshData once for the whole list rather than once
                // per vehicle. With two vehicles, refreshed therefore ends at 2 after both calls
                // rather than 4.
                OptionManager.Build(param);

                Assert.Equal(new[] { 700101, 700102 }, vehicles.Select(v => v.UID));
                Assert.All(vehicles, v => Assert.Contains("TECH", v.Built()));
                // On the first vehicle TECH brings NAV and ALLOY with it, as in the single-vehicle
                // build.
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
                // Get picks the editor for element 201, and the cast fails the test unless it is a
                // predicate editor.
                var editor = (PredicatesConditionViewModel)ConditionViewModelBase.Get(power, query.Conditions, query);
                // IsIn with 70 and 60 keeps vehicles whose element 201 matches either value.
                // Across the database that gives 700101 and 700201.
                editor.Operator = PredicateType.IsIn;
                editor.Values.Add("70");
                editor.Values.Add("60");

                // Apply returns true when the condition is valid and fills Condition, which is not
                // added to the query until the next line.
                Assert.True(editor.Apply());
                query.Conditions.Add(power, editor.Condition);

                // The uids are sorted before comparing, so the query's own order does not matter.
                Assert.Equal(new[] { 700101, 700201 }, query.Run().Vehicles.Select(v => v.UID).OrderBy(u => u));
            }
        }

        [Fact]
        public void AnIsNotUnknownConditionReopensAsSavedInThePredicateEditor()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                IQuery query = session.Query(false, 2000101);
                ISchemaElement power = query.SubjectGroup.Search(201);
                var editor = (PredicatesConditionViewModel)ConditionViewModelBase.Get(power, query.Conditions, query);
                // IsNotUnknown takes no values, so Apply succeeds with none added.
                editor.Operator = PredicateType.IsNotUnknown;
                Assert.True(editor.Apply());
                query.Conditions.Add(power, editor.Condition);

                // Get runs again on the same conditions, so the editor is rebuilt from the stored
                // condition.
                var reopened = (PredicatesConditionViewModel)ConditionViewModelBase.Get(power, query.Conditions, query);

                Assert.Equal(PredicateType.IsNotUnknown, reopened.Operator);
                // The stored condition carries OperatorType.Undefined, so the reopened operator
                // cannot come from OperatorType alone.
                Assert.Equal(OperatorType.Undefined, query.Conditions.Get(power).OperatorType);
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
                // Picking P and then setting IsExclude turns the pick into a leave-out. Only
                // vehicles without P, 700103 and 700202, remain.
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
                // The first make for UK and its first model supply the codes that the ticked item
                // carries.
                KeyValuePair<string, string> make = session.GetMakesForCountry("UK").First();
                KeyValuePair<int, string> model = session.GetModelsForMake("UK", make.Key).First();
                ModelItemEventArgs ticked = null;
                // ModelSelectionChanges is static, so the handler is removed right after use to
                // keep it from firing in later tests.
                ModelItemEx.ModelSelectionEventHandler handler = (sender, e) => ticked = e;
                ModelItemEx.ModelSelectionChanges += handler;

                // Setting IsSelected raises ModelSelectionChanges. The event args it passes are
                // then used to ask the session for that model's versions.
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
                // The filter on element 112 matches a single vehicle, and element 402 is selected
                // so its item value can be passed to the manager.
                IVehicle vehicle = session.Query(true, 2000101, 402).Where(112, OperatorType.Equals, "AB:30").Run().Vehicles.Single();

                var manager = UDV.ManagerViewModel.Get(new UDVParameters { Vehicle = vehicle, ItemValue = (IItemValue)vehicle.Value(402), OpenMode = OpenMode.Update });

                // In update mode on this item, the factory is expected to return the
                // standard-equipment update view model. IsType fails on a subclass as well as on
                // another type.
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

                // Each page takes a resource key and a settings object built from one provider and
                // from the session database's code and type.
                var build = new BuildPageViewModel("KeyBuild_2", new BuildSettings(settings, false, database.Code, database.Type));
                var analysisLines = new AnalysisLinesPageViewModel("KeyEvvotiaPrefTip", new AnalysisLinesSettings(new Api.DatabaseManager(), subjectGroup, settings, null, database.Code, database.Description, database.Type));
                var choose = new ChoosePageViewModel("KeyChoose_2", new ChooseVersionSettings(subjectGroup, settings, false, database.Code, database.Type));

                Assert.True(build.TabEnabled && analysisLines.TabEnabled && choose.TabEnabled);
                Assert.Contains(choose.GetItemSelectionList, item => item.AttributeName == "Make");
            }
        }

        [Fact]
        public void TickingTheIdentityMatchFieldOverStoredMakeAndModelFieldsSwitchesThoseOff()
        {
            IJATOSettingsProvider settings = new EVVOTIASettingsProvider();
            // Ids 101, 111 and 112 are registered in the Specs section so the page lists them as
            // match fields. The MatchFields setting below stores 111 and 112 as already selected.
            foreach (string id in new[] { "101", "111", "112" })
            {
                settings.Set(SourceSettings.User, "Specs", id, id);
            }
            settings.Set(SourceSettings.User, "Build", "PREF_VOLUMES_WEIGHTED", true);
            settings.Set(SourceSettings.User, "Cars_Current_UK", "MatchFields", "111,112");
            var page = new AnalysisLinesPageViewModel("KeyEvvotiaPrefTip", new AnalysisLinesSettings(new DatabaseManager(), null, settings, null, "Cars_Current_UK", "", DatabaseType.Cars_Current));

            // Ticking 101 and running the selection command with all three ticked leaves only 101
            // selected, so the command switches 111 and 112 off.
            page.MatchFieldsDataValues.Single(f => f.SpecsID == 101).Selected = true;
            page.MatchFieldsDataSelectionChangedCommand.Execute(page.MatchFieldsDataValues.Where(f => f.Selected).ToList());

            Assert.Equal(new long[] { 101 }, page.MatchFieldsDataValues.Where(f => f.Selected).Select(f => f.SpecsID));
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
            // A timeout of 0 is saved, and the reloaded page is expected to show 180 in its place.
            tab.MaxTimeToAttmtBuild = "0";

            tab.Save();
            var loaded = new BuildPageViewModel("KeyBuild_2", new BuildSettings(settings, false, "Cars_Current_UK", DatabaseType.Cars_Current));

            // All six values are compared as one array, so any mismatch shows the whole row.
            Assert.Equal(new object[] { BuildMethods.StandardOrBuiltOrOptional, true, BuildInitialisation.KeepAllBuiltOptions, true, false, "180" },
                new object[] { loaded.BuildMethods, loaded.MustBStdOrBuiltOrNA, loaded.BuildInitialisation, loaded.OnlyCompareAvailability, loaded.PutAddedItemIntoWorkSheet, loaded.MaxTimeToAttmtBuild });
        }

        [Fact]
        public void APrintingFooterWithABlankLineKeepsTheLinesAfterIt()
        {
            IJATOSettingsProvider settings = new EVVOTIASettingsProvider();
            var tab = new PrintingPageViewModel("KeyPrinting", new PrintingSettings(settings, false));
            // The footer's second line is empty.
            tab.CentreFooter = "EVVOTIA\n\nPrices\nPage";

            tab.Save();

            var loaded = new PrintingPageViewModel("KeyPrinting", new PrintingSettings(settings, false));
            // The empty line is dropped between save and load, while the two lines after it
            // survive.
            Assert.Equal("EVVOTIA\nPrices\nPage", loaded.CentreFooter);
        }

        [Fact]
        public void TheControlPanelOpensOnAFreshProfileAndAgainAfterOKWhichKeepsTheSettingsAndTheHeaderItSaved()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                IJATOSettingsProvider settings = new EVVOTIASettingsProvider();
                // Database and date format are set before the panel opens, and after two OK passes
                // they must be unchanged.
                settings.Set(SourceSettings.User, "User", "Database", "Cars_Current_UK");
                settings.Set(SourceSettings.User, "Output", "DateFormat", "yyyy-mm-dd");
                ControlPanelViewModel panel = OpenControlPanel(session);
                // The left header is changed in the first panel and must reappear in a second
                // panel opened after OK.
                panel.TabItems.OfType<PrintingPageViewModel>().Single().LeftHeader = "EVVOTIA\nPrices";

                panel.OKCommand.Execute(null);
                ControlPanelViewModel reopened = OpenControlPanel(session);
                Assert.Equal("EVVOTIA\nPrices", reopened.TabItems.OfType<PrintingPageViewModel>().Single().LeftHeader);
                reopened.OKCommand.Execute(null);

                // WorkbookPath is expected to be the Workbooks folder under the provider's
                // support-files path.
                Assert.Equal(new[] { "Cars_Current_UK", "yyyy-mm-dd", Path.Combine(settings.DefaultSupportFilesPath, "Workbooks") },
                    new[] { settings.Query<string>(SourceSettings.User, "User", "Database"), settings.Query<string>(SourceSettings.User, "Output", "DateFormat"), settings.WorkbookPath });
            }
        }

        [Fact]
        public void TheControlPanelsProxyTabSavesInUserIniWhereTheClientsReadIt()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                ControlPanelViewModel panel = OpenControlPanel(session);
                ProxyPageViewModel proxy = panel.TabItems.OfType<ProxyPageViewModel>().Single();
                // A custom proxy with a host and port is saved through OK. A new provider then
                // reads them back from the Proxy section of the user settings.
                proxy.ProxyType = ProxyType.CUSTOM_PROXY_CONFIG;
                proxy.ProxyHost = "proxy.example";
                proxy.ProxyPort = "3128";

                panel.OKCommand.Execute(null);

                IJATOSettingsProvider settings = new EVVOTIASettingsProvider();
                Assert.Equal(new[] { "proxy.example", "3128" }, new[] { "ProxyHost", "ProxyPort" }.Select(k => settings.Query<string>(SourceSettings.User, "Proxy", k)));
            }
        }

        [Fact]
        public void TheBuildWarningAndAFailedBulkBuildHaveATextForEveryKeyAndIdTheyCompose()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                List<IOption> options = session.Query(true, 2000101).Where(112, OperatorType.Equals, "AB:12").Run().Vehicles.First().GetOptions().ToList();
                // Only the Excludes and Requires rules are taken from the first vehicle's options.
                IOptionRelationship[] rules = options.SelectMany(o => o.Relationships).Where(r => r.RelationshipType == RelationshipType.Excludes || r.RelationshipType == RelationshipType.Requires).ToArray();

                // Every RelationshipType, in both build and unbuild mode, is crossed with every
                // taken rule. A conflict text still starting with Key counts as a key left without
                // a text.
                IEnumerable<string> conflictTexts = from type in Enum.GetValues(typeof(RelationshipType)).Cast<RelationshipType>()
                                                    from mode in new[] { BuildMode.Build, BuildMode.UnBuild }
                                                    from rule in rules
                                                    select OptionViewer.Warning.BuildViewModel.Get("UK car", options[0], new Rule(type, rule), mode, false, false).ConflictText;
                var messages = new NotificationManager();

                Assert.DoesNotContain(conflictTexts, t => t.StartsWith("Key"));
                // Notifications 5139 and 5140 are looked up for en-IN. A text beginning with
                // Message counts as missing.
                Assert.DoesNotContain(new[] { 5139, 5140 }.Select(id => messages.GetNotificationText(id, "en-IN")), t => t.StartsWith("Message"));
            }
        }

        [Fact]
        public void TheCurrencyListLeavesOutABlankRowOfTheCurrencySheet()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // The sheet is written as comma-separated lines: a title row, a header row, then two
            // currencies with a wholly blank row between them.
            File.WriteAllLines(Path.Combine(folder, "CURRENCY.XLS"), new[] { "Currencies", "Name,Code,,,Country", "Euro,EUR,,,EU", ",,,,", "Pound,GBP,,,UK" });

            // The folder is passed with a trailing separator.
            List<Utility.CurrencyNames> currencies = Utility.ControlPanelUtility.GetCurrenciesFromCurrencyManager(folder + Path.DirectorySeparatorChar, new Microsoft.Office.Interop.Excel.Application());

            // The list is expected to start with an NTV entry that is not in the sheet, then EUR
            // and GBP. The blank row adds nothing.
            Assert.Equal(new[] { "NTV", "EUR", "GBP" }, currencies.Select(c => c.CurrencyCode));
        }

        [Fact]
        public void TheWizardListsEachDatabaseTypeOnce()
        {
            // The wizard page receives every database the manager knows, with Specs as the
            // selected data type.
            var page = new SelectDbTypeViewModel(new QuerySharedData { Databases = new DatabaseManager().GetDatabases(), SelectedDataType = ChooseQueryWizard.ViewModel.DataType.Specs });

            List<DatabaseType> types = page.DbTypes.Select(t => t.Type).ToList();

            // Comparing the list with its Distinct form fails on any repeat while still checking
            // the order.
            Assert.Equal(types.Distinct(), types);
        }

        [Fact]
        public void TheChooseTabSortsTheStoredColumnsByTheirOneBasedPositions()
        {
            using (ISession session = _core.Open("JMS_UK"))
            {
                IJATOSettingsProvider settings = new EVVOTIASettingsProvider();
                // The stored info names the columns 110, 112 and 2000101. By the assertion below,
                // the sort string -1,3 sorts the first column descending and the third ascending.
                settings.Set(SourceSettings.User, "Query", "VersionInfo", "0,110,0,112,0,2000101");
                settings.Set(SourceSettings.User, "Query", "VersionSort", "-1,3");
                var choose = new ChooseVersionSettings(session.GetSubjectGroup(), settings, false, "JMS_UK", session.Database.Type);

                choose.LoadSettings();
                choose.GetItemSelectionList();

                // Sort indexes count from 1 and 0 marks an unsorted column. That gives 110 first
                // and descending, 2000101 second and ascending, and 112 unsorted.
                Assert.Equal(new[] { "110 1 False", "112 0 True", "2000101 2 True" }, choose.GetOutputSelectionList().Select(c => c.SchemaId + " " + c.SortIndex + " " + c.SortAscending));
            }
        }

        [Fact]
        public void TheDefaultQueryTabListsTheDefaultChoiceWhenNoSessionIsOpen()
        {
            var databaseManager = new DatabaseManager();
            // No session is opened in this test, so the list for Cars_Current_UK is expected to
            // hold only DefaultSelect.
            var defaultQueries = new DBQuerySettings(new EVVOTIASettingsProvider(), true, databaseManager.GetDatabases().ToList(), _core.Sessions, null);

            Assert.Equal(new[] { defaultQueries.DefaultSelect }, defaultQueries.GetQueryList("Cars_Current_UK").Select(q => q.QueryName));
        }

        [Fact]
        public void TheInformationTabLoadsTheUserDetailsWithoutALogFileOrAnOrganisation()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                IJATOSettingsProvider settings = new EVVOTIASettingsProvider();
                // A description and a mail address are set but no organisation, so
                // OrganisationName must come back as an empty string.
                settings.Set(SourceSettings.User, "User", "Description", "Jane Doe");
                settings.Set(SourceSettings.User, "Licence Control", "UserMail", "jane@example.com");

                InformationPageViewModel information = OpenControlPanel(session).TabItems.OfType<InformationPageViewModel>().Single();

                Assert.Equal(new[] { "Jane Doe", "", "jane@example.com" }, new[] { information.UserName, information.OrganisationName, information.EmailAddress });
            }
        }

        [Fact]
        public void AHistoryConditionIsAppliedOnApplyAndNotWhenAskedWhetherItCanBe()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                // Element 301 is wrapped as a SchemaItem, and applySelection is replaced so the
                // test can capture what is applied.
                var history = History_ConditionViewModel.Get(SchemaItem.Get(session.GetSubjectGroup().Search(301)), null, true);
                var applied = new List<List<IHistoryValue>>();
                history.applySelection = values => applied.Add(values);
                history.Years.Single(y => y.Year == 2024).Periods.Single().IsSelected = true;

                // CanExecute must apply nothing; only Execute hands the selected periods to
                // applySelection.
                Assert.True(history.ApplyHistoryCommand.CanExecute(null));
                Assert.Empty(applied);
                history.ApplyHistoryCommand.Execute(null);

                // Each value is flattened as year times 100 plus period, so 2024 with period 1
                // gives 202401.
                Assert.Equal(new[] { 202401 }, applied.Single().Select(v => v.Year * 100 + v.Period));
            }
        }

        [Fact]
        public void TheOptionViewerShowsAPriceAsItsNumberAndTheBuildWarningPicksARulesOnlyOption()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                IOption tech = session.Query(true, 2000101).Where(112, OperatorType.Equals, "AB:12").Run().Vehicles.First().GetOptions().Single(o => o.Code == "TECH");
                IOptionRelationship include = tech.Relationships.Single();
                // The first grandchild node of TECH's Includes rule is wrapped as a Rule, and the
                // warning is expected to list exactly one conflict.
                var warning = OptionViewer.Warning.BuildViewModel.Get("UK car", tech, new Rule(include.RelationshipType, include.Children[0].Children[0]), BuildMode.Build, false, false);

                warning.SelectedConflict = warning.Conflicts.Single();

                // Selecting the conflict marks it for build or unbuild.
                Assert.True(warning.SelectedConflict.IsSelectedForBuildUnbuild);
                // The price 1400 is shown as its plain number, with no currency sign or decimals.
                Assert.Equal("1400", new OptionViewModel(tech).Prices.Single().StringValue);
            }
        }

        [Fact]
        public void TheSortOrderDialogMovesAFieldToTheBottom()
        {
            using (ISession session = _core.Open("Cars_Current_UK"))
            {
                // The dialog takes the selections of a query built from ids 2000101, 201 and 202.
                var dialog = new QuerySortOrderViewModel(session.Query(true, 2000101, 201, 202).Selections);
                QuerySortItemViewModel first = dialog.SortedItems[0];
                dialog.SelectedItem = first;

                Assert.True(dialog.MoveBottomCommand.CanExecute(null));
                dialog.MoveBottomCommand.Execute(null);
                // Same checks that the very same view-model object ended last, not just an equal
                // one.
                Assert.Same(first, dialog.SortedItems.Last());
            }
        }

        /// <summary>A rule the core gave, as a rule of another type (the core stand-in's data holds a few types), or one node of it.</summary>
        private class Rule : IOptionRelationship
        {
            /// <summary>
            /// Keeps the relationship's children but reports the given type, so one rule from the
            /// data can be tried under every RelationshipType.
            /// </summary>
            public Rule(RelationshipType type, IOptionRelationship rule)
            {
                RelationshipType = type;
                Children = rule.Children;
            }

            /// <summary>
            /// Wraps a single node as the only child, under the given type.
            /// </summary>
            public Rule(RelationshipType type, IRelationshipNode node)
            {
                RelationshipType = type;
                Children = new[] { node };
            }

            public RelationshipType RelationshipType { get; }

            /// <summary>
            /// Always an empty text and no parent, so a Rule stands as a top-level relationship.
            /// </summary>
            public string RelationshipText => "";

            public IList<IRelationshipNode> Children { get; }

            public IRelationshipNode Parent => null;
        }

        /// <summary>The control panel as the add-in (024) opens it, at its first tab.</summary>
        private ControlPanelViewModel OpenControlPanel(ISession session)
        {
            // One DatabaseManager supplies both the manager and its database list, and the
            // session's database is passed as the current one.
            var databaseManager = new DatabaseManager();
            return new ControlPanelViewModel(databaseManager, databaseManager.GetDatabases().ToList(), session.Database, _core.Sessions, session, null, new LicenceManager(), "", "", "", "", 0, null);
        }
    }
}
