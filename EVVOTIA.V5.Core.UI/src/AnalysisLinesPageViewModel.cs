/*
 * A settings tab view model that exposes an IAnalysisLinesSettings object to data binding; nearly
 * every property reads and writes straight through to that object and raises a change notification
 * on set. Construction copies the enabled flag, calls Load, then records whether the match-field
 * entries with SpecsID 111, 112 and 101 start selected. Two commands react to list selection
 * changes. One copies the volume-weight queries into SelectedSpecs. The other copies the match
 * fields into SelectedMFD and keeps entry 101 apart from the pair 111 and 112. Load and Save hand
 * off to the settings object.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Core.UI
{
    public class AnalysisLinesPageViewModel : TabPageViewModel
    {
        /// <summary>
        /// Owns all state shown on the tab; the properties below read and write through it rather
        /// than holding their own copies.
        /// </summary>
        private IAnalysisLinesSettings _AnalSett;
        /// <summary>
        /// These three flags hold the Selected state of entries 111, 112 and 101 as of construction
        /// or the last selection change, so the selection command can tell which entry the user
        /// just toggled.
        /// </summary>
        private bool makeSelected;
        private bool modelSelected;
        private bool uiSelected;

        public DelegateCommand QueriesSelectionChangedCommand { get; set; }

        public DelegateCommand MatchFieldsDataSelectionChangedCommand { get; set; }

        #region construct
        /// <summary>
        /// headerKey is a language key that Header resolves, not display text.
        /// </summary>
        public AnalysisLinesPageViewModel(string headerKey, IAnalysisLinesSettings AnalSett)
        {
            _header = headerKey;
            _AnalSett = AnalSett;

            // Captured once here, so TabEnabled does not follow later changes to the settings
            // object.
            _isEnabled = _AnalSett.IsEnabled;

            makeSelected = false;
            modelSelected = false;
            uiSelected = false;

            // Load runs before the flags are read so that they reflect the loaded match-field
            // values.
            Load();

            if (_AnalSett.MatchFieldsDataValues != null)
            {
                // The null-conditional and "== true" make a missing entry count as unselected
                // instead of throwing.
                makeSelected = _AnalSett.MatchFieldsDataValues.FirstOrDefault(it => it.SpecsID == 111)?.Selected == true;
                modelSelected = _AnalSett.MatchFieldsDataValues.FirstOrDefault(it => it.SpecsID == 112)?.Selected == true;
                uiSelected = _AnalSett.MatchFieldsDataValues.FirstOrDefault(it => it.SpecsID == 101)?.Selected == true;
            }

            // The items argument is only type-checked: SelectedSpecs is rebuilt from all
            // volume-weight queries, not just the highlighted ones, and CurrentSpec is set only
            // while it is still null.
            QueriesSelectionChangedCommand = new DelegateCommand(
            (items) =>
            {
                if (items is System.Collections.IList && VolumeWeightQueries != null)
                {
                    var qdItem = VolumeWeightQueries.Cast<VolumeWeightQD>().Select(item => item).ToArray();
                    SelectedSpecs = new BindingList<VolumeWeightQD>(qdItem);
                    if (CurrentSpec == null)
                    {
                        CurrentSpec = SelectedSpecs.FirstOrDefault();
                    }
                }
            },
                (items) => { return true; });

            // Selected flags are written on the entries in SelectedMFD, while the items argument
            // only says which entries the view currently highlights; 101 and the pair 111/112 are
            // kept from being on together, and 112 pulls 111 in.
            MatchFieldsDataSelectionChangedCommand = new DelegateCommand(
               (items) =>
               {
                   // Does nothing while ApplyVolumesBasedOn is false, because
                   // MatchFieldsDataValues then returns null.
                   if (items is System.Collections.IList && MatchFieldsDataValues != null)
                   {
                       var selItems = (items as System.Collections.IList);
                       var qdItem = MatchFieldsDataValues.Cast<MatchFieldsData>().Select(item => item).ToArray();
                       SelectedMFD = new BindingList<MatchFieldsData>(qdItem);
                       if (CurrentMFD == null)
                       {
                           CurrentMFD = SelectedMFD.FirstOrDefault();
                       }
                       // Copies the non-generic IList into a typed list so that the SpecsID
                       // lookups below can use LINQ; any item that is not a MatchFieldsData throws
                       // on the cast.
                       List<MatchFieldsData> mfds = new List<MatchFieldsData>();
                       for (int i = 0; i < selItems.Count; i++)
                       {
                           mfds.Add((MatchFieldsData)selItems[i]);
                       }

                       // 101 was on and has left the selection, so 111 and 112 are switched on in
                       // its place.
                       if (uiSelected && mfds.FirstOrDefault(it => it.SpecsID == 101) == null)
                       {
                           SelectedMFD.FirstOrDefault(it => it.SpecsID == 111).Selected = true;
                           SelectedMFD.FirstOrDefault(it => it.SpecsID == 112).Selected = true;
                       }
                       else if (uiSelected && (mfds.FirstOrDefault(it => it.SpecsID == 111) != null || mfds.FirstOrDefault(it => it.SpecsID == 112) != null))
                       {
                           // 101 was on and 111 or 112 was added. If 112 came without 111, 111 is
                           // added, and then 101 is turned off. Example: the flags show only 101
                           // on, and the view selection is {101, 112}; 111 becomes Selected and
                           // 101 is cleared.
                           if (mfds.FirstOrDefault(it => it.SpecsID == 112) != null)
                           {
                               if (mfds.FirstOrDefault(it => it.SpecsID == 111) == null) { SelectedMFD.FirstOrDefault(it => it.SpecsID == 111).Selected = true; }
                           }

                           SelectedMFD.FirstOrDefault(it => it.SpecsID == 101).Selected = false;
                       }
                       else if (((makeSelected || modelSelected)) && mfds.FirstOrDefault(it => it.SpecsID == 101) != null)
                       {
                           // 111 or 112 was on and 101 was added, so 111 and 112 are cleared and
                           // 101 stands alone.
                           SelectedMFD.FirstOrDefault(it => it.SpecsID == 111).Selected = false;
                           SelectedMFD.FirstOrDefault(it => it.SpecsID == 112).Selected = false;
                       }
                       else if (((makeSelected || modelSelected)) && mfds.FirstOrDefault(it => it.SpecsID == 111) == null && mfds.FirstOrDefault(it => it.SpecsID == 112) != null)
                       {
                           // 112 is highlighted without 111, so 111 is turned on as well.
                           SelectedMFD.FirstOrDefault(it => it.SpecsID == 111).Selected = true;
                       }
                       else if (((makeSelected || modelSelected)) && mfds.FirstOrDefault(it => it.SpecsID == 111) == null && mfds.FirstOrDefault(it => it.SpecsID == 112) == null)
                       {
                           // Both 111 and 112 have been dropped, so the code falls back to 101.
                           SelectedMFD.FirstOrDefault(it => it.SpecsID == 101).Selected = true;
                       }
                       else if (((makeSelected || modelSelected)) && mfds.FirstOrDefault(it => it.SpecsID != 101) == null)
                       {
                           SelectedMFD.FirstOrDefault(it => it.SpecsID == 111).Selected = false;
                           SelectedMFD.FirstOrDefault(it => it.SpecsID == 112).Selected = false;
                       }

                       // Refreshes the remembered flags for the next change. These lookups and the
                       // assignments above assume that entries 111, 112 and 101 all exist;
                       // otherwise FirstOrDefault returns null and the property access throws.
                       makeSelected = SelectedMFD.FirstOrDefault(it => it.SpecsID == 111).Selected;
                       modelSelected = SelectedMFD.FirstOrDefault(it => it.SpecsID == 112).Selected;
                       uiSelected = SelectedMFD.FirstOrDefault(it => it.SpecsID == 101).Selected;
                   }

               },
                (items) => { return true; });

        }
        #endregion construct

        #region Display props
        public override string Header
        {
            get
            {
                // Looked up on every read rather than cached.
                return LanguageManager.GetLanguageString(_header);
            }
        }
        #endregion Display props

        public override bool TabEnabled
        {
            get { return _isEnabled; }
        }

        public bool RetailBasePrice            
        {
            get { return _AnalSett.RetailBasePrice; }
            // Each setter here writes to the settings object and then raises PropertyChanged under
            // the property's own name so that bound controls refresh.
            set { _AnalSett.RetailBasePrice = value; OnPropertyChanged("RetailBasePrice"); }
        }

        public bool DataCompareToBenchmark
        {
            get { return _AnalSett.DataCompareToBenchmark; }
            set { _AnalSett.DataCompareToBenchmark = value; OnPropertyChanged("DataCompareToBenchmark"); }
        }

        public bool IndexCompareToBenchmark
        {
            get { return _AnalSett.IndexCompareToBenchmark; }
            set { _AnalSett.IndexCompareToBenchmark = value; OnPropertyChanged("IndexCompareToBenchmark"); }
        }

        public bool DataBenchmarkAsComparison
        {
            get { return _AnalSett.DataBenchmarkAsComparison; }
            set { _AnalSett.DataBenchmarkAsComparison = value; OnPropertyChanged("DataBenchmarkAsComparison"); }
        }

        public bool IndexBenchmarkAsComparison
        {
            get { return _AnalSett.IndexBenchmarkAsComparison; }
            set { _AnalSett.IndexBenchmarkAsComparison = value; OnPropertyChanged("IndexBenchmarkAsComparison"); }
        }

        public bool DataCompareToAverage
        {
            get { return _AnalSett.DataCompareToAverage; }
            set { _AnalSett.DataCompareToAverage = value; OnPropertyChanged("DataCompareToAverage"); }
        }

        public bool IndexCompareToAverage
        {
            get { return _AnalSett.IndexCompareToAverage; }
            set { _AnalSett.IndexCompareToAverage = value; OnPropertyChanged("IndexCompareToAverage"); }
        }

        public bool DataCompareToAverageExclBenchmark
        {
            get { return _AnalSett.DataCompareToAverageExclBenchmark; }
            set { _AnalSett.DataCompareToAverageExclBenchmark = value; OnPropertyChanged("DataCompareToAverageExclBenchmark"); }
        }

        public bool IndexCompareToAverageExclBenchmark
        {
            get { return _AnalSett.IndexCompareToAverageExclBenchmark; }
            set { _AnalSett.IndexCompareToAverageExclBenchmark = value; OnPropertyChanged("IndexCompareToAverageExclBenchmark"); }
        }

        public bool ShowAlternativeCurrency
        {
            get { return _AnalSett.ShowAlternativeCurrency; }
            set { _AnalSett.ShowAlternativeCurrency = value; OnPropertyChanged("ShowAlternativeCurrency"); }
        }

        /// <summary>
        /// Fetched from the settings object on every read, as is the weighting list below.
        /// </summary>
        public IEnumerable<string> ListOfAvailDBs { get { return _AnalSett.GetListOfAvailableDBs(); } }

        public string SelectedDB
        {
            get { return _AnalSett.SelectedDB; }
            set { _AnalSett.SelectedDB = value; OnPropertyChanged("SelectedDB"); }
        }

        public string SelectedDBName
        {
            get { return _AnalSett.SelectedDBName; }
            set { _AnalSett.SelectedDBName = value; OnPropertyChanged("SelectedDBName"); }
        }
        
        public Dictionary<string,string> Currencies { get { return _AnalSett.Currencies; } }
        public List<string> GetVolumesWeightingList { get { return _AnalSett.GetVolumesWeightingList(); } }

        public BindingList<MatchFieldsData> MatchFieldsDataValues 
        { 
            get 
            {
                // Both list properties return null unless volumes are applied, which also makes
                // the two selection commands do nothing.
                if (ApplyVolumesBasedOn == false)
                {
                    return null;
                }
                return _AnalSett.MatchFieldsDataValues;
            } 
        }

        public BindingList<VolumeWeightQD> VolumeWeightQueries 
        { 
            get 
            {
                if (ApplyVolumesBasedOn == false)
                {
                    return null;
                }
                return _AnalSett.VolumeWeightQueries; 
            } 
        }
        /// <summary>
        /// Bound as SelectedCurrency but stored as AlternativeSelectedCurrency.
        /// </summary>
        public string SelectedCurrency 
        { 
            get { return _AnalSett.AlternativeSelectedCurrency; } 
            set { _AnalSett.AlternativeSelectedCurrency = value; OnPropertyChanged("SelectedCurrency"); }
        }

        public bool ApplyVolumesBasedOn          
        {
            get { return _AnalSett.ApplyVolumesBasedOn; }
            // The two list getters depend on this flag, so their notifications are raised too and
            // bound lists refill or clear.
            set { _AnalSett.ApplyVolumesBasedOn = value; 
                OnPropertyChanged("ApplyVolumesBasedOn"); 
                OnPropertyChanged("MatchFieldsDataValues");
                OnPropertyChanged("VolumeWeightQueries"); 
            }
        }

        public string VolumesWeightingDesc { get { return _AnalSett.VolumesWeightingDesc; } set { _AnalSett.VolumesWeightingDesc = value; OnPropertyChanged("VolumesWeightingDesc"); } }

        public string MatchFieldsDesc { get { return _AnalSett.MatchFieldsDesc; } set { _AnalSett.MatchFieldsDesc = value; OnPropertyChanged("MatchFieldsDesc"); } }

        public bool ActualVolumesOnly { get { return _AnalSett.ActualVolumesOnly; } set { _AnalSett.ActualVolumesOnly = value; OnPropertyChanged("ActualVolumesOnly"); } }

        /// <summary>
        /// These four pass-throughs raise no change notification, so values the commands assign are
        /// not pushed to bindings.
        /// </summary>
        public BindingList<VolumeWeightQD> SelectedSpecs { get { return _AnalSett.SelectedVols; } set { _AnalSett.SelectedVols = value; } }

        public VolumeWeightQD CurrentSpec { get { return _AnalSett.CurrentVol; } set { _AnalSett.CurrentVol = value; } }

        public BindingList<MatchFieldsData> SelectedMFD { get { return _AnalSett.SelectedMFD; } set { _AnalSett.SelectedMFD = value; } }

        public MatchFieldsData CurrentMFD { get { return _AnalSett.CurrentMFD; } set { _AnalSett.CurrentMFD = value; } }

        #region TabPageViewModel
        /// <summary>
        /// Reports valid unconditionally; nothing on this tab is checked.
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Also called by the constructor; returns whatever LoadSettings reports.
        /// </summary>
        public override bool Load()
        {
            return _AnalSett.LoadSettings();
        }

        /// <summary>
        /// Persisting is left entirely to the settings object.
        /// </summary>
        public override bool Save()
        {
            return _AnalSett.SaveSettings();
        }
        #endregion TabPageViewModel
    }
}
