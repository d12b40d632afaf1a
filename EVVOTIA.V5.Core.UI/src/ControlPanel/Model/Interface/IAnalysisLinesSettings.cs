/*
 * Describes what an analysis lines page model offers a view. Besides the inherited LoadSettings
 * and SaveSettings, four flags set how data is compared and four more set how indexes are
 * compared. The match fields and volumes weighting queries appear both as bindable lists and as a
 * current item, and currency and database are chosen as strings. IsEnabled is the only read-only
 * member, and the two Get methods hand back string lists.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using System.Collections.Generic;
using System.ComponentModel;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// The analysis lines page: comparisons, indexes, volumes weighting, match fields and currency.
    /// </summary>
    public interface IAnalysisLinesSettings : ISettingsBase
    {
        bool ActualVolumesOnly { get; set; }
        string AlternativeSelectedCurrency { get; set; }
        bool ApplyVolumesBasedOn { get; set; }
        Dictionary<string, string> Currencies { get; set; }
        /// <summary>
        /// CurrentMFD and CurrentVol each hold a single item, whereas SelectedMFD and SelectedVols
        /// hold bindable lists of the same types.
        /// </summary>
        MatchFieldsData CurrentMFD { get; set; }
        VolumeWeightQD CurrentVol { get; set; }
        bool DataBenchmarkAsComparison { get; set; }
        bool DataCompareToAverage { get; set; }
        bool DataCompareToAverageExclBenchmark { get; set; }
        bool DataCompareToBenchmark { get; set; }
        List<string> GetListOfAvailableDBs();
        List<string> GetVolumesWeightingList();
        bool IndexBenchmarkAsComparison { get; set; }
        bool IndexCompareToAverage { get; set; }
        bool IndexCompareToAverageExclBenchmark { get; set; }
        bool IndexCompareToBenchmark { get; set; }
        bool IsEnabled { get; }
        BindingList<MatchFieldsData> MatchFieldsDataValues { get; set; }
        string MatchFieldsDesc { get; set; }
        bool RetailBasePrice { get; set; }
        string SelectedDB { get; set; }
        string SelectedDBName { get; set; }
        BindingList<MatchFieldsData> SelectedMFD { get; set; }
        BindingList<VolumeWeightQD> SelectedVols { get; set; }
        bool ShowAlternativeCurrency { get; set; }
        BindingList<VolumeWeightQD> VolumeWeightQueries { get; set; }
        string VolumesWeightingDesc { get; set; }
    }
}
