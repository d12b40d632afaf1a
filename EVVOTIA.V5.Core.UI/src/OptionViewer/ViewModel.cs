/*
 * Presents a vehicle's options for building, split between an available list and a built list.
 * Options come from the helper's vehicle. Available ones go into OptionPackItems and into four
 * type groups; built ones go into BuiltOptionPackItems. Each option item calls back into
 * OnItemBuiltorUnbuilt when it is built or unbuilt, which rebuilds both lists and re-sorts them.
 * The display toggles push their state onto the items and write it back into the shared
 * OptionViewerParameters object. Instances are created through Get, and Dispose saves the
 * additional-names choice if it changed.
 */
#region Header

#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;

#endregion

#endregion

namespace EVVOTIA.V5.Core.UI.OptionViewer
{
    public class ViewModel : ViewBaseModel<ViewModel>, ISearchProperty, IDisposable
    {
        #region Variables

        /// <summary>
        /// Created from the parameters in the constructor and set to null by Dispose; it supplies
        /// the vehicle and the short description.
        /// </summary>
        HelperViewModel _helper;
        /// <summary>
        /// Licence number read from user settings, with 0 as the default; it is handed to every
        /// OptionBuildViewModel this class creates.
        /// </summary>
        readonly int    LicenceNumber;
        /// <summary>
        /// When set, options are scoped to this one item rather than to the whole worksheet, and
        /// the filter labels change to match.
        /// </summary>
        IItemValue      _item;

        bool            _showAttributes;
        bool            _showCTOptions;
        bool            _worksheetOptionsOnly;
        bool            _useAdditionalOptionNames;
        bool            _settingUseAdditionalOptionNames;
        bool            _groupOptions;


        /// <summary>
        /// The caller's parameters object; every toggle setter writes its new value back here, so
        /// the caller can read the user's choices.
        /// </summary>
        OptionViewerParameters OptionViewerParameters;
        #endregion

        #region Properties
        public string ShortDescription { get { return _helper.ShortDescription; } }
        public ObservableCollection<OptionGroupViewModel> OptionGroups { get; set; }
        public ObservableCollection<OptionBuildViewModel> OptionPackItems { get; set; }
        public ObservableCollection<OptionBuildViewModel> BuiltOptionPackItems { get; set; }
        public bool ShowAttributes
        {
            get { return _showAttributes; }
            set
            {
                _showAttributes = value;
                // The attributes flag is pushed to items in both lists, so BuiltOptionPackItems
                // must already exist before this setter first runs.
                ApplyShowAttributes();
                OptionViewerParameters.ShowAttributes = value;

                NotifyPropertyChanged("ShowAttributes");
            }
        }
        public bool ShowCTOptions
        {
            get
            {
                return _showCTOptions;
            }
            set
            {
                _showCTOptions = value;
                ApplyOptionsFilter();
                OptionViewerParameters.ShowCTOptions = value;
                NotifyPropertyChanged("ShowCTOptions");
            }
        }

        /// <summary>
        /// Setting this reapplies visibility to the available list only, then raises change
        /// notifications for the derived properties that depend on visibility.
        /// </summary>
        public bool WorksheetOptionsOnly
        {
            get
            {
                return _worksheetOptionsOnly;
            }
            set
            {
                _worksheetOptionsOnly = value;
                OptionViewerParameters.WorksheetOptionsOnly = value;
                ApplyOptionsFilter();

                NotifyPropertyChanged("WorksheetOptionsOnly");
                NotifyPropertyChanged("AreThereAnyAvailableOptions");
                NotifyPropertyChanged("ShowAdditionalOptionName");
                NotifyPropertyChanged("OptionPackItems");
            }
        }

        /// <summary>
        /// The value is only stored and passed to the parameters; no item is regrouped or
        /// refiltered here.
        /// </summary>
        public bool GroupOptions
        {
            get
            {
                return _groupOptions;
            }
            set
            {
                _groupOptions = value;
                OptionViewerParameters.GroupOptions = value;

                NotifyPropertyChanged("GroupOptions");
            }
        }

        /// <summary>
        /// True when at least one item in either list is visible; the built list's items get no
        /// visibility changes in this class.
        /// </summary>
        public bool AreThereAnyAvailableOptions
        {
            get
            {
                return (this.OptionPackItems.Any(x => x.IsVisible) || this.BuiltOptionPackItems.Any(x => x.IsVisible));
            }

        }

        public bool ShowAdditionalOptionName
        {
            get
            {
                return (this.OptionPackItems.Any(x => x.IsVisible && x.AreThereAdditionalOptionNames)
                    || this.BuiltOptionPackItems.Any(x => x.IsVisible && x.AreThereAdditionalOptionNames));
            }
        }
        /// <summary>
        /// The value is pushed to every item in both lists before it is written to the parameters.
        /// </summary>
        public bool AdditionalOptionNames
        {
            get
            {
                return _useAdditionalOptionNames;
            }
            set
            {
                _useAdditionalOptionNames = value;
                ApplyAdditionalOptionNames();
                this.OptionViewerParameters.UseAdditionalOptionNames = value;
                NotifyPropertyChanged("ApplyAdditionalOptionName");
            }
        }
        private void ApplyAdditionalOptionNames()
        {
            this.OptionPackItems.ToList().ForEach(opI => opI.ApplyAdditionalOptionName(_useAdditionalOptionNames));
            this.BuiltOptionPackItems.ToList().ForEach(opI => opI.ApplyAdditionalOptionName(_useAdditionalOptionNames));
        }
        /// <summary>
        /// With no item the label uses the worksheet key, otherwise the item column key; the filter
        /// description follows the same rule.
        /// </summary>
        public string FilterText { get { string key = _item == null ? "KeyWorksheet" : "KeyItemColumn"; return LanguageManager.GetLanguageString(key); } }
        public string FilterDescription { get { string key = _item == null ? "KeyOptionWorksheetFilter" : "KeyOptionItemFilter"; return LanguageManager.GetLanguageString(key); } }

        /// <summary>
        /// A new list is built on each call, naming the two item properties that the search matches
        /// against.
        /// </summary>
        public IList<string> PropertiesToSearch { get { return new List<string> { "Code", "Description" }; } }

        #endregion

        #region Constructor

        /// <summary>
        /// The three cases work like this: filtering with an item gives that item's options,
        /// filtering without an item gives options for every vehicle item, and no filtering gives
        /// all of the vehicle's options.
        /// </summary>
        private IEnumerable<IOption> GetOptions(bool applyFilter)
        {
            IEnumerable<IOption> options;
            if (_item != null && applyFilter != false)
            {
                options = _helper._vehicle.GetOptions(_item.Item);
            }
            else if (applyFilter)
            {
                options = _helper._vehicle.GetOptions(_helper._vehicle.Items.Select(x => x.Item));
            }
            else
            {
                options = _helper._vehicle.GetOptions();
            }
            return options;
        }

        /// <summary>
        /// Every option whose BuildState is not BUILT gets a visible OptionBuildViewModel that
        /// calls back on build or unbuild. Each is added to the flat list and to one group, and
        /// then both are sorted.
        /// </summary>
        private void InitAvailOptions(IEnumerable<IOption> options)
        {
            var availOptions = options.Where(option => option.BuildState != OptionBuildState.BUILT);

            foreach (IOption option in availOptions)
            {
                var newbie = new OptionBuildViewModel(option, _helper, LicenceNumber)
                {
                    OnItemBuilt = OnItemBuiltorUnbuilt,
                    OnItemUnbuilt = OnItemBuiltorUnbuilt,
                    IsVisible = true
                };
                OptionPackItems.Add(newbie);
                // Group indexes follow the order the groups are created in the constructor: 0
                // Base, 1 Pack, 2 any other type, 3 TrimAndColour.
                switch (option.Type)
                {
                    case OptionType.Base:
                        OptionGroups[0].Add(newbie);
                        break;
                    case OptionType.Pack:
                        OptionGroups[1].Add(newbie);
                        break;
                    case OptionType.TrimAndColour:
                        OptionGroups[3].Add(newbie);
                        break;
                    default:
                        OptionGroups[2].Add(newbie);
                        break;
                }
            }
            foreach (var grpVM in OptionGroups)
            {
                grpVM.Sort();
            }

            Sort_AfterBuildOrUnbuild();
        }

        /// <summary>
        /// Order matters here. The groups must exist before InitAvailOptions fills them, and the
        /// built list must exist before ShowAttributes and AdditionalOptionNames are set, since
        /// both loop over it.
        /// </summary>
        private ViewModel(OptionViewerParameters optionViewerParameters)
        {            
            OptionViewerParameters = optionViewerParameters;

            _item = optionViewerParameters.ItemValue;

            _helper = new HelperViewModel(optionViewerParameters);

            OptionPackItems = new ObservableCollection<OptionBuildViewModel>();

            OptionGroups = new ObservableCollection<OptionGroupViewModel>();

            OptionGroups.Add(new OptionGroupViewModel() { GroupName = LanguageManager.GetLanguageString("KeyBaseReq") });
            OptionGroups.Add(new OptionGroupViewModel() { GroupName = LanguageManager.GetLanguageString("KeyPackText") });
            OptionGroups.Add(new OptionGroupViewModel() { GroupName = LanguageManager.GetLanguageString("KeyOptions") });
            OptionGroups.Add(new OptionGroupViewModel() { GroupName = LanguageManager.GetLanguageString("KeyColourAndTrim") });
            var setInter = new EVVOTIASettingsProvider();
            // The licence number must be read before any OptionBuildViewModel is created, because
            // each one takes it in its constructor.
            LicenceNumber = setInter.Query<int>(SourceSettings.User, "Licence Control", "LicenceNo", 0);

            // All options are loaded without filtering; worksheet membership is worked out later
            // by ApplyOptionsFilter.
            var options = GetOptions(false);
            InitAvailOptions(options);

            // With an item, the caller's parameters object itself is changed so that the worksheet
            // filter is always on.
            if (_item != null)
            {
                optionViewerParameters.WorksheetOptionsOnly = true;
            }
            // At this point ShowCTOptions still holds its default false, so TrimAndColour options
            // start hidden; setting ShowCTOptions below reapplies the filter with the real value.
            WorksheetOptionsOnly = optionViewerParameters.WorksheetOptionsOnly;
            GroupOptions = optionViewerParameters.GroupOptions;

            var builtOptions = options.Where(option => option.BuildState == OptionBuildState.BUILT);
            // Built options get the same callbacks but no IsVisible value, unlike the available
            // ones.
            var models = new List<OptionBuildViewModel>(builtOptions.Select(option => new OptionBuildViewModel(option, _helper, LicenceNumber)
            {
                OnItemBuilt = OnItemBuiltorUnbuilt,
                OnItemUnbuilt = OnItemBuiltorUnbuilt
            }));

            // The built list starts out ordered by description.
            BuiltOptionPackItems = new ObservableCollection<OptionBuildViewModel>(models.OrderBy(aO => aO.Description));
            // For each built option, any available item whose State is Added is moved into the
            // built list right after it.
            models.ForEach(o => ManageAdded_AfterBuildOrUnbuild(o));


            ShowAttributes = optionViewerParameters.ShowAttributes;
            ShowCTOptions = optionViewerParameters.ShowCTOptions;
            WorksheetOptionsOnly = optionViewerParameters.WorksheetOptionsOnly;
            // The starting value is kept so that Dispose saves the setting only when the user
            // changed it.
            _settingUseAdditionalOptionNames = optionViewerParameters.UseAdditionalOptionNames;
            AdditionalOptionNames = optionViewerParameters.UseAdditionalOptionNames;

        }
        /// <summary>
        /// Returns null instead of throwing when no parameters are given.
        /// </summary>
        public static ViewModel Get(OptionViewerParameters optionViewerParameters)
        {
            if (optionViewerParameters == null) { return null; }
            return new ViewModel(optionViewerParameters);
        }

        #endregion

        #region Private Methods

        private void ApplyShowAttributes()
        {
            OptionPackItems.ToList().ForEach(opI => ApplyShowAttributes(opI));
            BuiltOptionPackItems.ToList().ForEach(opI => ApplyShowAttributes(opI));
        }

        private void ApplyShowAttributes(OptionBuildViewModel optionPackItem)
        {
            optionPackItem.ShowAttributes(ShowAttributes);
        }

        /// <summary>
        /// Worksheet membership is computed only while no available item is flagged as included.
        /// Once any item is flagged, the flags are reused on later calls and the query is not
        /// repeated.
        /// </summary>
        private void ApplyOptionsFilter()
        {
            if (WorksheetOptionsOnly)
            {
                if (!OptionPackItems.Any(x => x.IsIncludedOnWorksheet))
                {
                    // Because WorksheetOptionsOnly is true here, this gives the options for the
                    // item, or for all worksheet items when there is no item.
                    IEnumerable<IOption> options = GetOptions(WorksheetOptionsOnly);

                    foreach (OptionBuildViewModel optionPackItem in OptionPackItems)
                    {
                        //Check if the option is included in the worksheet
                        optionPackItem.IsIncludedOnWorksheet = options.Contains(optionPackItem.Option);
                    }
                }
            }

            // Visibility is set only on available items; TrimAndColour items are checked first, so
            // hiding them wins over the worksheet flag.
            foreach (OptionBuildViewModel optionPackItem in OptionPackItems)
            {
                //If we have the CT options flag set to false, we need to make sure it is never shown
                if (!ShowCTOptions && optionPackItem.Option.Type == OptionType.TrimAndColour)
                {
                    optionPackItem.IsVisible = false;
                    continue;
                }
                // If the toggle is set it will be visible if its apart of the worksheet otherwise it needs to allways be visble
                optionPackItem.IsVisible = WorksheetOptionsOnly ? optionPackItem.IsIncludedOnWorksheet : true;
            }
        }
        /// <summary>
        /// Runs whenever any option is built or unbuilt. First every built item goes back to the
        /// available list and its group, and every available item recomputes its state with
        /// SetState. Then the triggering option, if Built, goes to the top of the built list
        /// followed by its Added items, and other Built items follow. If the option was unbuilt, it
        /// simply stays available after the first step.
        /// </summary>
        private void OnItemBuiltorUnbuilt(OptionBuildViewModel option)
        {
            int indexToInsertAfter;
            BuiltOptionPackItems.ToList().ForEach(opI =>
            {
                BuiltOptionPackItems.Remove(opI);
                OptionPackItems.Add(opI);
                switch (opI.Option.Type)
                {
                    case OptionType.Base:
                        OptionGroups[0].Add(opI);
                        break;
                    case OptionType.Pack:
                        OptionGroups[1].Add(opI);
                        break;
                    case OptionType.TrimAndColour:
                        OptionGroups[3].Add(opI);
                        break;
                    default:
                        OptionGroups[2].Add(opI);
                        break;
                }
            });
            // States are recomputed only after every item is back in the available list, so each
            // SetState sees the whole set.
            OptionPackItems.ToList().ForEach(opI => { opI.SetState(); });
            indexToInsertAfter = 0;
            if (option.State == BuiltState.Built)
            {

                OptionPackItems.Remove(option);
                //Remove it from any optiongroup it may be in.
                switch (option.Option.Type)
                {
                    case OptionType.Base:
                        OptionGroups[0].Remove(option);
                        break;
                    case OptionType.Pack:
                        OptionGroups[1].Remove(option);
                        break;
                    case OptionType.TrimAndColour:
                        OptionGroups[3].Remove(option);
                        break;
                    default:
                        OptionGroups[2].Remove(option);
                        break;
                }
                // Inserting at index 0 puts the option that triggered the build first in the built
                // list.
                BuiltOptionPackItems.Insert(0, option);
                indexToInsertAfter++;
                ManageAdded_AfterBuildOrUnbuild(option);
            }
            // Other items that became Built are inserted in order starting at indexToInsertAfter.
            // For example, with [opt, A] already built, X goes to index 1, which gives [opt, X,
            // A].
            OptionPackItems.Where(opI => opI.State == BuiltState.Built).ToList().ForEach(opI =>
            {
                OptionPackItems.Remove(opI);
                switch (opI.Option.Type)
                {
                    case OptionType.Base:
                        OptionGroups[0].Remove(opI);
                        break;
                    case OptionType.Pack:
                        OptionGroups[1].Remove(opI);
                        break;
                    case OptionType.TrimAndColour:
                        OptionGroups[3].Remove(opI);
                        break;
                    default:
                        OptionGroups[2].Remove(opI);
                        break;
                }
                BuiltOptionPackItems.Insert(indexToInsertAfter++, opI);
            });

            // Each built item then pulls any remaining Added items from the available list in
            // after itself; the next pass does the same only for base items.
            BuiltOptionPackItems.Where(opI => opI.State == BuiltState.Built).ToList().ForEach(opI =>
            {
                ManageAdded_AfterBuildOrUnbuild(opI);
            });

			BuiltOptionPackItems.Where(opI => opI.State == BuiltState.Built && opI.IsBase).ToList().ForEach(opI =>
			{
				ManageAdded_AfterBuildOrUnbuild(opI);
			});

            Sort_AfterBuildOrUnbuild();
            NotifyPropertyChanged("AreThereAnyAvailableOptions");
        }
        /// <summary>
        /// Base items come first, then items by State in enum order, then by description. The flat
        /// list is replaced by a new collection, so the OptionPackItems notification is needed for
        /// bindings to pick it up.
        /// </summary>
        private void Sort_AfterBuildOrUnbuild()
        {
            var sorted = OptionPackItems.OrderByDescending(x => x.IsBase).ThenBy(x => x.State).ThenBy(x => x.Description);
            OptionPackItems = new ObservableCollection<OptionBuildViewModel>(sorted);


            // The groups are not rebuilt from the new flat list; only the category items inside
            // each group are re-sorted.
            foreach (OptionGroupViewModel grpViewModel in OptionGroups)
            {
                for(int i = 0; i < grpViewModel.OptionCategoryItems.Count; i++)
                {
                    grpViewModel.OptionCategoryItems[i].Sort();
                }
            }
            NotifyPropertyChanged("OptionCategoryItems");
            NotifyPropertyChanged("OptionPackItems");

        }
        /// <summary>
        /// The option's index is read once, and every Added item is inserted at that index plus
        /// one. So later moves land before earlier ones: with the option at 0 and Added items A
        /// then B, the result is [option, B, A].
        /// </summary>
        private void ManageAdded_AfterBuildOrUnbuild(OptionBuildViewModel option)
        {
            int optionIndex = BuiltOptionPackItems.IndexOf(option);
            //Move all added items onto the built screen
            OptionPackItems.Where(opI => opI.State == BuiltState.Added).ToList().ForEach(opI =>
            {
                OptionPackItems.Remove(opI);
                //Remove it from any of the opgrps it may be in.
                switch (opI.Option.Type)
                {
                    case OptionType.Base:
                        OptionGroups[0].Remove(opI);
                        break;
                    case OptionType.Pack:
                        OptionGroups[1].Remove(opI);
                        break;
                    case OptionType.TrimAndColour:
                        OptionGroups[3].Remove(opI);
                        break;
                    default:
                        OptionGroups[2].Remove(opI);
                        break;
                }
                // If the option is not in the built list, IndexOf returns -1, so the items are
                // inserted at index 0.
                BuiltOptionPackItems.Insert((optionIndex + 1), opI);
            });
        }

        #endregion

        /// <summary>
        /// The setting is saved as the bool's string form, "True" or "False", and only when it
        /// differs from the starting value. The helper's refresh callback is then cleared and the
        /// helper dropped, so ShortDescription can no longer be read.
        /// </summary>
        public void Dispose()
        {
            if(_settingUseAdditionalOptionNames!=_useAdditionalOptionNames)
            {
                IJATOSettingsProvider setInt = new EVVOTIASettingsProvider();
                setInt.Set<string>(SourceSettings.User,"User","UseAdditionalOptionName",_useAdditionalOptionNames.ToString());
            }
            if (_helper != null)
            {
                _helper._RefreshData = null;
            }
            _helper = null;
        }
    }
}
