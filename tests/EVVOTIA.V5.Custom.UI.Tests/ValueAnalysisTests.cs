/*
 * Tests that value-analysis view models and their row types follow changes made to the settings
 * and rows they were given, and that they open with empty or missing currency lists. Opened and
 * Headers build minimal inputs for the view model constructors. Each test builds its objects,
 * changes a setting or row, then asserts on the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Xunit;

namespace EVVOTIA.V5.Custom.UI.Tests
{
    public class ValueAnalysisTests
    {
        /// <summary>
        /// Generic so each settings subclass comes back under its own type and can go straight to
        /// its matching view model. The three string settings are blanked with one chained
        /// assignment.
        /// </summary>
        static T Opened<T>(T settings) where T : TalvedexValueAnalysisSettings
        {
            settings.VolumesNotEmpty = true;
            settings.PsCurlyBrackets = settings.PsNoBackground = settings.PsPriceDataLabel = "";
            return settings;
        }

        /// <summary>
        /// Three headers, each with an empty header text and a one-entry customer text array.
        /// </summary>
        static T[] Headers<T>() where T : BMWFSVAAHeader, new()
        {
            return Enumerable.Range(0, 3).Select(i => new T { PsHeader = "", asCustomerText = new[] { "" } }).ToArray();
        }

        [Fact]
        public void TickingSortCompetitorsEnablesTheVolumesSort()
        {
            var talvedex = Opened(new TalvedexValueAnalysisSettings());
            var bmwfsvaa = Opened(new BMWFSVAASettings { PsDatabase = "A" });
            var welvedex = Opened(new WELVEDEXValueAnalysisFullSummarisedSettings { PsDatabase = "A" });
            var talvedexVM = new TalvedexValueAnalysisViewModel(IntPtr.Zero, talvedex, null, null, Headers<TalvedexValueAnalysisHeader>(), new TalvedexValueAnalysisTranslation[0], new string[0]);
            var bmwfsvaaVM = new BMWFSVAAViewModel(IntPtr.Zero, bmwfsvaa, null, null, Headers<BMWFSVAAHeader>(), new BMWFSVAATranslation[0], new string[0]);
            var welvedexVM = new WELVEDEXValueAnalysisFullSummarisedViewModel(IntPtr.Zero, welvedex, null, null,
                Headers<WELVEDEXValueAnalysisFullSummarisedHeader>(), new WELVEDEXValueAnalysisFullSummarisedTranslation[0], new string[0]);

            // The flag is set only after the view models exist, so IsVolumesEnabled has to follow
            // the live settings object rather than a value copied at construction.
            talvedex.PbSortCompetitors = bmwfsvaa.PbSortCompetitors = welvedex.PbSortCompetitors = true;

            Assert.True(talvedexVM.IsVolumesEnabled);
            Assert.True(bmwfsvaaVM.IsVolumesEnabled);
            Assert.True(welvedexVM.IsVolumesEnabled);
        }

        [Fact]
        public void DialogsOpenWithoutCurrenciesAndTakeTheValueSetCurrencyBeforeASheet()
        {
            // Runs twice, once with a null currency list and once with an empty one; in both cases
            // no currency matches "EUR", so the country-and-code text stays null.
            foreach (var currencies in new[] { null, new CurrencyNames[0] })
            {
                var selrozo = new SelrozoNAValueAnalysisViewModel(IntPtr.Zero, null, new[] { new SelrozoNAValueAnalysisValueSheetNames { sCurrencyCode = "EUR" } },
                    null, null, currencies, null, new SelrozoNAValueAnalysisPrices[0]);
                var zalvirio = new ZalvirioProductIndexReportViewModel(IntPtr.Zero, null, new[] { new ZalvirioProductIndexReportValueSheetNames { sCurrencyCode = "EUR" } }, currencies);

                Assert.Null(selrozo.ValueSheetNamesList[0].sCurrencyCountryAndCode);
                Assert.Null(zalvirio.ValueSheetNamesList[0].sCurrencyCountryAndCode);

                // No sheet is selected yet.
                selrozo.UseValueSetCurrency = true;
                // The setter must neither throw nor drop the value when no sheet is selected.
                Assert.True(selrozo.UseValueSetCurrency);
            }
        }

        [Fact]
        public void HeaderColumnChangesReachBindingsThroughTheInterface()
        {
            var raised = new List<string>();
            // Declared as the interface so the handlers attach the way a binding would.
            INotifyPropertyChanged bmwfvaa = new BMWFVAAHeaderInformation(), selrozo = new SelrozoNAValueAnalysisHeaderInformation();
            bmwfvaa.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            selrozo.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            ((BMWFVAAHeaderInformation)bmwfvaa).SText = "A";
            ((SelrozoNAValueAnalysisHeaderInformation)selrozo).BSelected = true;

            // Exactly one event per assignment, in the order the properties were set.
            Assert.Equal(new[] { "SText", "BSelected" }, raised);
        }

        [Fact]
        public void QueryRowIsMarkedUpdatedOnlyWhenItsCategoryOrStatusChanges()
        {
            var same = new BMWFSVAAQuery { SCategory = "Header", SStatus = "Always" };
            var changed = new BMWFSVAAQuery { SCategory = "Missing", SStatus = "Always" };
            // Built only for its effect on the rows; no reference to it is kept.
            new BMWFSVAA_Category_StatusViewModel("KeyQueries", new ObservableCollection<BMWFSVAAQuery> { same, changed });

            // Assigning a row's current values must not count as a change.
            same.SCategory = "Header";
            same.SStatus = "Always";
            changed.SStatus = "Missing";

            Assert.False(same.bUpdated);
            Assert.True(changed.bUpdated);
        }
    }
}
