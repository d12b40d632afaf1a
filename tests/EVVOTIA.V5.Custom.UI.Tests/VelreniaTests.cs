/*
 * Tests the bubble chart and trend analysis view models. It covers axis scales taken from the
 * length and width ranges or from volume-weighted prices, the checks on user-typed minimum,
 * maximum and step strings, currency selection and whether OK is enabled. A rejected entry throws
 * FormatException. Ranges and Row give every test the same axis limits and a compact way to build
 * data rows.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace EVVOTIA.V5.Custom.UI.Tests
{
    public class VelreniaTests
    {
        /// <summary>
        /// Length runs from 3800 to 5200 and width from 1600 to 2000, so a length step may span at
        /// most 1400 and a width step at most 400. The assertions below are measured against these
        /// limits.
        /// </summary>
        static VelreniaAxisRanges Ranges()
        {
            return new VelreniaAxisRanges { plMinLength = 3800, plMaxLength = 5200, plMinWidth = 1600, plMaxWidth = 2000 };
        }

        static VelreniaBubbleChartVolumesWeightingData Row(string model, float price, int volume)
        {
            // Two price schemas and two volume periods; the tests choose the second of each.
            return new VelreniaBubbleChartVolumesWeightingData { Make = "A", Model = model, BodyType = "HA", Prices = new[] { 1F, price }, Volumes = new[] { 1, volume } };
        }

        [Fact]
        public void BubbleChartPriceAxisIsTheRangeOfVolumeWeightedAverages()
        {
            var settings = new VelreniaBubbleChartSettings { pbYPrice = true, pbXWidth = true, plPriceSchemaID = 7 };
            var prices = new[] { new VelreniaPrices { plSchemaID = 3 }, new VelreniaPrices { plSchemaID = 7 } };
            var volumes = new[] { new VolumesInfo(), new VolumesInfo { BSelected = true } };
            // X averages to 11,000,000 / 400 = 27500. Y gives 10000 once its zero-priced row is
            // dropped; if its 900 units were counted, the result would be 10000*50/950, about 526.
            // Z has no volume and adds nothing.
            var rows = new[] { Row("X", 20000, 100), Row("X", 30000, 300), Row("Y", 10000, 50), Row("Y", 0, 900), Row("Z", 99000, 0) };

            var vm = new VelreniaBubbleChartViewModel(settings, Ranges(), prices, new CurrencyNames[0], volumes, rows);

            // X: (20000*100 + 30000*300) / 400; Y: its unpriced row left out; Z: no volume.
            Assert.Equal(10000F.ToString("0.00"), vm.MinVerticalScale);
            Assert.Equal(27500F.ToString("0.00"), vm.MaxVerticalScale);
            // The horizontal scale comes straight from the width range, with no decimals, while
            // the price scale uses the "0.00" format.
            Assert.Equal("1600", vm.MinHorizontalScale);
            Assert.Equal("2000", vm.MaxHorizontalScale);

            // A user scale must enclose the data.
            Assert.Throws<FormatException>(() => vm.SetUserDefinedVerticalMinimum = "12000");
            // 1900 falls below the 2000 width maximum, just as 12000 lies above the lowest average
            // of 10000.
            Assert.Throws<FormatException>(() => vm.SetUserDefinedHorizontalMaximum = "1900");
            vm.SetUserDefinedVerticalMinimum = "9000";
            // An accepted entry is parsed and stored as a float on the settings.
            Assert.Equal(9000F, settings.pfUserDefinedVerticalMinimum);

            // Another price schema weighs other prices: schema 3 prices every row at 1.
            vm.SelectedPrice = prices[0];
            // Every row's schema 3 price is 1, so every model averages to 1 and the maximum drops
            // to 1.
            Assert.Equal(1F.ToString("0.00"), vm.MaxVerticalScale);
        }

        [Fact]
        public void BubbleChartWithoutASelectedVolumePeriodHasAnEmptyPriceAxis()
        {
            var settings = new VelreniaBubbleChartSettings { pbYPrice = true, plPriceSchemaID = 7 };
            var vm = new VelreniaBubbleChartViewModel(settings, Ranges(), new[] { new VelreniaPrices { plSchemaID = 7 } },
                null, new[] { new VolumesInfo() }, new[] { Row("X", 20000, 100) });

            // No volume period is selected, so no row has a weight and the axis falls back to 0.
            Assert.Equal(0F.ToString("0.00"), vm.MaxVerticalScale);
        }

        [Fact]
        public void BubbleChartOpensOnTheFirstCountryOfTheStoredCurrency()
        {
            var settings = new VelreniaBubbleChartSettings { psPriceCurrency = "EUR" };
            var currencies = new[] { new CurrencyNames { SCountryName = "United Kingdom", SISOAbbr = "GBP" },
                new CurrencyNames { SCountryName = "France", SISOAbbr = "EUR" }, new CurrencyNames { SCountryName = "Germany", SISOAbbr = "EUR" } };

            var vm = new VelreniaBubbleChartViewModel(settings, Ranges(), null, currencies, null, null);

            // France is the first of the two EUR entries, and the name is shown as "Country
            // (ISO)".
            Assert.Equal("France (EUR)", vm.SelectCurrencyName);
        }

        [Fact]
        public void BubbleChartTickingCurrencyRaisesTheCurrencyListEnabled()
        {
            var settings = new VelreniaBubbleChartSettings { pbYPrice = true };
            var vm = new VelreniaBubbleChartViewModel(settings, Ranges(), null, null, null, null);
            var raised = new List<string>();
            vm.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            // Changed on the settings, not on the view model, so the view model has to pass the
            // change on.
            settings.pbPriceCurrency = true;

            Assert.Contains("PriceCurrencyEnabled", raised);
        }

        [Fact]
        public void BubbleChartStepsEnteredBeforeAMaximumAreCheckedAgainstTheAxisRanges()
        {
            var settings = new VelreniaBubbleChartSettings { pbYLength = true, pbXWidth = true };
            var vm = new VelreniaBubbleChartViewModel(settings, Ranges(), null, null, null, null);

            // With no maximum typed in yet, steps are checked against the axis span: 500 fits the
            // length span of 1400 but not the width span of 400.
            vm.SetUserDefinedVerticalStep = "500";
            vm.SetUserDefinedHorizontalStep = "100";
            Assert.Throws<FormatException>(() => vm.SetUserDefinedHorizontalStep = "500");

            // The rejected horizontal step leaves the earlier 100 in place.
            Assert.Equal(500F, settings.pfUserDefinedVerticalStep);
            Assert.Equal(100F, settings.pfUserDefinedHorizontalStep);
        }

        [Fact]
        public void TrendAnalysisUserScaleIsCheckedAgainstTheAxisRanges()
        {
            var settings = new VelreniaTrendAnalysisSettings { pbLength = true, pbUserDefinedScale = true };
            var vm = new VelreniaTrendAnalysisViewModel(settings, Ranges(), null);
            Assert.Equal("3800", vm.MinScale);

            // 4000 does not reach down to the 3800 length minimum, and 5000 does not reach up to
            // the 5200 maximum.
            Assert.Throws<FormatException>(() => vm.SetUserDefinedMinimum = "4000");
            Assert.Throws<FormatException>(() => vm.SetUserDefinedMaximum = "5000");
            vm.SetUserDefinedMinimum = "3500";
            vm.SetUserDefinedMaximum = "6000";
            // 2600 is wider than the typed scale of 6000 - 3500 = 2500.
            Assert.Throws<FormatException>(() => vm.SetUserDefinedStep = "2600");
            vm.SetUserDefinedStep = "500";
            Assert.Equal(6000F, settings.pfUserDefinedMaximum);
            Assert.True(vm.OKCommand.CanExecute(null));

            // A rejected entry keeps OK disabled although the settings still hold the last valid one.
            Assert.Throws<FormatException>(() => vm.SetUserDefinedMaximum = "abc");
            // OK follows the last entry, valid or not.
            Assert.False(vm.OKCommand.CanExecute(null));
        }

        [Fact]
        public void TrendAnalysisStepAsWideAsTheScaleIsAcceptedAndEnablesOK()
        {
            var settings = new VelreniaTrendAnalysisSettings { pbLength = true, pbUserDefinedScale = true };
            var vm = new VelreniaTrendAnalysisViewModel(settings, Ranges(), null);
            vm.SetUserDefinedMinimum = "3500";
            vm.SetUserDefinedMaximum = "6000";

            // A step equal to the 2500 span is on the accepted side of the boundary.
            vm.SetUserDefinedStep = "2500";

            Assert.True(vm.OKCommand.CanExecute(null));
        }

        [Fact]
        public void TrendAnalysisStepEnteredBeforeAMaximumIsCheckedAgainstTheAxisRange()
        {
            var settings = new VelreniaTrendAnalysisSettings { pbLength = true, pbUserDefinedScale = true };
            var vm = new VelreniaTrendAnalysisViewModel(settings, Ranges(), null);

            vm.SetUserDefinedStep = "500";
            // With no maximum entered, the limit is the 1400 length span: 500 is accepted and 1500
            // is rejected.
            Assert.Throws<FormatException>(() => vm.SetUserDefinedStep = "1500");

            Assert.Equal(500F, settings.pfUserDefinedStep);
        }

        [Fact]
        public void TrendAnalysisOpensWithASavedScaleOutsideTheRangesAndOKDisabled()
        {
            // The saved minimum of 1700 is above the 1600 width minimum, so the stored scale does
            // not enclose the data. The maximum of 2500 and the step of 100 are within limits.
            var settings = new VelreniaTrendAnalysisSettings { pbWidth = true, pbUserDefinedScale = true,
                pfUserDefinedMinimum = 1700, pfUserDefinedMaximum = 2500, pfUserDefinedStep = 100 };

            var vm = new VelreniaTrendAnalysisViewModel(settings, Ranges(), null);

            Assert.False(vm.OKCommand.CanExecute(null));
            vm.SetUserDefinedMinimum = "1500";
            // Lowering the minimum to 1500 is the only change made, and it is enough to enable OK.
            Assert.True(vm.OKCommand.CanExecute(null));
        }
    }
}
