/*
 * Turns an IOption into view state for an option viewer and, in the derived class, lets the user
 * build or unbuild it. Description and prices are set at construction, but comprise, relation and
 * non-coded item collections are built only when ShowDetail is first set true, and remembered
 * flags are then reapplied. ApplyAdditionalOptionName recomputes descriptions through
 * OptionDescriptionConverter and rewrites display values of a non-coded item's attributes.
 * OptionBuildViewModel maps the option's build state to a BuiltState, picks build or unbuild, runs
 * OptionBuild with a shared HelperViewModel, then fires callbacks and a helper refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using System.Collections.ObjectModel;

namespace EVVOTIA.V5.Core.UI.OptionViewer
{
    public class OptionViewModel : Notifier
    {
        protected IOption _option;
        protected bool _showDetail;
        protected string _description;
        /// <summary>
        /// Both flags are stored even before details load, so ShowDetail can reapply them and build
        /// or unbuild can pass them to the helper.
        /// </summary>
        protected bool _applyAdditionalOptionName;
        protected bool _showAttributes;
        /// <summary>
        /// Left null by the base constructors; OptionBuildViewModel copies it from the helper.
        /// </summary>
        protected string _ISOCurrencyCode;

        private List<PriceViewModel> _prices;
        /// <summary>
        /// Null until ShowDetail is first set true; AreComprisesLoaded and AreRelationsLoaded test
        /// exactly this.
        /// </summary>
        protected ObservableCollection<CompriseViewModel> _compriseItems;
        protected ObservableCollection<CompriseViewModel> _nonCodedItems;
        protected ObservableCollection<RelationViewModel> _relationItems;

        #region Properties

        public string Code
        {
            get { return _option.Code; }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        public IOption Option
        {
            get { return _option; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public bool IsIncludedOnWorksheet { get; set; }

        public string CurrencySymbol
        {
            get { return CurrencyHelper.GetSymbol(_ISOCurrencyCode); }
        }

        public List<PriceViewModel> Prices
        {
            get { return _prices; }
            set { _prices = value; }
        }

        public bool IsBase
        {
            get
            {
                return _option.Type == OptionType.Base;
            }
        }

        /// <summary>
        /// Setting true builds each missing collection once and notifies its property; later sets,
        /// including false, keep the collections as they are, while ShowDetail itself is notified
        /// on every set.
        /// </summary>
        public bool ShowDetail
        {
            get { return _showDetail; }
            set
            {
                _showDetail = value;

                if (_showDetail)
                {
                    if (_compriseItems == null)
                    {
                        _compriseItems = new ObservableCollection<CompriseViewModel>(GetComprises());
                        OnPropertyChanged("CompriseItems");
                    }

                    if (_relationItems == null)
                    {
                        _relationItems = new ObservableCollection<RelationViewModel>(GetRelations().Select(item => new RelationViewModel(item)));
                        OnPropertyChanged("RelationItems");
                    }

                    if (_nonCodedItems == null)
                    {
                        _nonCodedItems = new ObservableCollection<CompriseViewModel>(GetNonCodedItems());
                        OnPropertyChanged("AreThereAnyNonCodedItems");
                        OnPropertyChanged("NonCodedItems");

                        // Reapplied only here, after all three collections exist, because
                        // ApplyAdditionalOptionName walks the relation items and edits the
                        // non-coded items; once the collections exist, later openings reapply
                        // nothing.
                        if (_applyAdditionalOptionName)
                        {
                            ApplyAdditionalOptionName(_applyAdditionalOptionName);
                        }

                        if (_showAttributes)
                        {
                            ShowAttributes(true);
                        }
                    }
                }
                OnPropertyChanged("ShowDetail");
            }
        }

        public bool AreComprisesLoaded
        {
            get
            {
                return _compriseItems != null;
            }
        }

        public ObservableCollection<CompriseViewModel> CompriseItems
        {
            get { return _compriseItems; }
        }

        public bool AreRelationsLoaded
        {
            get
            {
                return _relationItems != null;
            }
        }

        public ObservableCollection<RelationViewModel> RelationItems
        {
            get { return _relationItems; }
        }

        public ObservableCollection<CompriseViewModel> NonCodedItems
        {
            get { return _nonCodedItems; }
        }

        /// <summary>
        /// False before details load as well as when the option has no non-coded items.
        /// </summary>
        public bool AreThereAnyNonCodedItems
        {
            get
            {
                return _nonCodedItems != null && _nonCodedItems.Count > 0;
            }
        }

        /// <summary>
        /// Reads the option directly, so it answers before details load; 38601 is the same schema
        /// type IsNonCodedItem treats as non-coded.
        /// </summary>
        public bool AreThereAdditionalOptionNames
        {
            get
            {
                return _option.ItemValues.Any(x => (int)x.Item.SchemaType == 38601);
            }
        }

        #endregion

        /// <summary>
        /// Recursively sets the description of every option detail reached in one relationship. For
        /// if-base nodes only conditions holding option details are updated, and nested relation
        /// items are visited only when the node is also an If_RelationshipNodeViewModel. Any other
        /// node is updated when its own detail is an option detail.
        /// </summary>
        private void TraverseRelationships(RelationViewModel relationship, OptionDescriptionConverter converter)
        {
            foreach (var node in relationship.Nodes)
            {
                var ifBase = node as IfBase_RelationshipNodeViewModel;
                var ifNode = node as If_RelationshipNodeViewModel;

                if (ifBase != null)
                {
                    var ifConditions = ifBase.Conditions.Where(x => x.Detail is Option_DetailNodeViewModel).ToList();
                    ifConditions.ForEach(n => ((Option_DetailNodeViewModel)n.Detail).Description = converter.GetDescription(((Option_DetailNodeViewModel)n.Detail).Option));

                    if (ifNode != null)
                    {
                        foreach (var ifItem in ifNode.RelationItems)
                        {
                            TraverseRelationships(ifItem, converter);
                        }
                    }
                }
                else if (node.Detail is Option_DetailNodeViewModel)
                {
                    ((Option_DetailNodeViewModel)node.Detail).Description = converter.GetDescription(((Option_DetailNodeViewModel)node.Detail).Option);
                }
            }
        }

        /// <summary>
        /// The flag is stored before the null check so ShowDetail can reapply it later. With an
        /// option present, Description and all reachable relation descriptions are recomputed with
        /// UseAlternate set to the flag. Then the first non-coded item of schema type 38601 gets
        /// the display values of its 38602 and 38603 attributes rewritten at one shared index.
        /// </summary>
        public void ApplyAdditionalOptionName(bool apply)
        {
            _applyAdditionalOptionName = apply;

            if (_option != null)
            {
                OptionDescriptionConverter converter = new OptionDescriptionConverter();
                converter.UseAlternate = apply;
                Description = converter.GetDescription(_option);

                if (_relationItems != null)
                {
                    foreach (var item in _relationItems)
                    {
                        TraverseRelationships(item, converter);
                    }
                }

                if (_nonCodedItems != null)
                {
                    var item = _nonCodedItems.FirstOrDefault(x => (int)x.ItemValue.Item.SchemaType == 38601);
                    if (item != null)
                    {
                        var attrib = item.AttributeItems.FirstOrDefault(x => (int)x.AttributeValue.Attribute.SchemaType == 38602);
                        var attribred = item.AttributeItems.FirstOrDefault(x => (int)x.AttributeValue.Attribute.SchemaType == 38603);

                        if (attrib != null && attribred != null)
                        {
                            // Takes the first allowed value whose Value reads "INT"; its
                            // Description is then searched for among the 38602 attribute's raw
                            // values. Example: if that description is D and the raw values are [X,
                            // D], the loop stops with indexToChange 1.
                            var allownValueToChange = attrib.AttributeValue.Attribute.AllowValues.Values.FirstOrDefault(x => x.Value.ToString() == "INT");
                            // Stays -1 when no value matches, and the index writes below are then
                            // skipped.
                            int indexToChange = -1;
                            for (int i = 0; i < attrib.AttributeValue.GetValueCount(); i++)
                            {
                                if (allownValueToChange != null && attrib.AttributeValue.GetValue(i).ToString() == allownValueToChange.Description)
                                {
                                    indexToChange = i;
                                    break;
                                }
                            }

                            if (indexToChange == -1)
                            { return; }
                            // Only the display collections change; the underlying attribute values
                            // stay untouched, which is what lets the else branch restore from
                            // them.
                            if (apply)
                            {
                                string defaultValue = EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyDefault");
                                attrib.Values[indexToChange] = defaultValue; // add value
                                attribred.Values[indexToChange] = _option.Description; // add value
                            }
                            else
                            {
                                // The 38602 slot goes back to the allowed value's description, the
                                // text its raw value matched.
                                attrib.Values[indexToChange] = allownValueToChange.Description;
                                // Restore old value
                                attribred.Values[indexToChange] = attribred.AttributeValue.GetValue(indexToChange);
                            }
                        }
                    }
                }

            }
        }

        #region Ctor
        protected OptionViewModel()
        {
        }

        /// <summary>
        /// The option must not be null, as its description is read at once; prices are wrapped here
        /// while detail collections wait for ShowDetail.
        /// </summary>
        public OptionViewModel(IOption option)
        {
            _option = option;
            _description = option.Description;

            SetPrices();
        }

        protected bool _isVisible = true;


        #endregion

        /// <summary>
        /// Stores the flag for later reapplication and pushes it to already loaded items: every
        /// comprise item, every node of Includes relations, and the comprise-detail conditions of
        /// If nodes in If relations. Nodes of an Includes relation are cast with as to
        /// Includes_RelationshipNodeViewModel, so that relation is expected to hold only that node
        /// type.
        /// </summary>
        internal void ShowAttributes(bool apply)
        {
            _showAttributes = apply;
            if (_compriseItems != null)
            {
                _compriseItems.ToList().ForEach(ci => ci.ShowAttributes = apply);
            }

            if (_relationItems != null)
            {
                _relationItems.Where(rI => rI.RelationshipType == RelationshipType.Includes).ToList().ForEach(rI =>
                {
                    rI.Nodes.ToList().ForEach(node =>
                    {
                        (node as Includes_RelationshipNodeViewModel).ShowAttributes = apply;
                    });
                });

                _relationItems.Where(rI => rI.RelationshipType == RelationshipType.If).ToList().ForEach(rI =>
                {
                    rI.Nodes.Where(node => node is If_RelationshipNodeViewModel).ToList().ForEach(node =>
                    {
                        ((If_RelationshipNodeViewModel)node).Conditions.ToList().Where(cond => cond.Detail is CompriseViewModel).ToList().ForEach(cvm => ((CompriseViewModel)cvm.Detail).ShowAttributes = apply);
                    });
                });
            }
        }

        #region Item Creation / Manipulation

        private List<IOptionRelationship> GetRelations()
        {
            return new List<IOptionRelationship>(_option.Relationships.Select(item => item));
        }

        /// <summary>
        /// Together with GetNonCodedItems this splits the item values by IsNonCodedItem, so each
        /// item value lands in exactly one of the two collections.
        /// </summary>
        private List<CompriseViewModel> GetComprises()
        {
            return new List<CompriseViewModel>(_option.ItemValues.Where(item => !IsNonCodedItem(item.Item)).Select(item => new CompriseViewModel(item)));
        }

        private bool IsNonCodedItem(IItem item)
        {
            return item.SchemaType == Api.Interface.SchemaType.ITEMISNON || (int)item.SchemaType == 38601; // 38601 - Alternate Option Name - Item of Schema type ADDOPTNM.
        }

        private List<CompriseViewModel> GetNonCodedItems()
        {
            return new List<CompriseViewModel>(_option.ItemValues.Where(item => IsNonCodedItem(item.Item)).Select(item => new CompriseViewModel(item)));
        }

        #endregion

        #region Prices

        /// <summary>
        /// Prices is never empty: with null or zero prices it holds one PriceViewModel.Get(null)
        /// entry; with three prices it holds three wrapped entries in the same order.
        /// </summary>
        private void SetPrices()
        {
            if (_option.Prices == null || _option.Prices.Count() == 0)
            {
                _prices = new List<PriceViewModel>() { PriceViewModel.Get(null) };
            }
            else
            {
                _prices = new List<PriceViewModel>(_option.Prices.Select(p => PriceViewModel.Get(p)));
            }
        }
        #endregion
    }

    /// <summary>
    /// Adds a build/unbuild command on top of OptionViewModel, tracking the option's build state
    /// and notifying owners through OnItemBuilt, OnItemUnbuilt and the helper's refresh callback.
    /// </summary>
    public class OptionBuildViewModel : OptionViewModel
    {
        private HelperViewModel _helper;
        private BuiltState _state;
        private delegate void BuildDelegate();

        /// <summary>
        /// Points at BuildItem or UnBuildItem as chosen by SetState, or is null when neither
        /// applies.
        /// </summary>
        private BuildDelegate BuildOrUnBuild { get; set; }

        internal delegate void ItemDelegate(OptionBuildViewModel item);
        internal ItemDelegate OnItemBuilt { get; set; }
        internal ItemDelegate OnItemUnbuilt { get; set; }

        public BuiltState State { get { return _state; } }
        public RelayCommand BuildOrUnBuildCommand { get; set; }

        private readonly int _licenceNumber;

        #region Ctor

        private OptionBuildViewModel()
            : base()
        {
        }

        /// <summary>
        /// The helper must be assigned before its currency code is copied; SetState chooses the
        /// initial action the command will invoke.
        /// </summary>
        public OptionBuildViewModel(IOption option, HelperViewModel helper, int LicenceNumber)
            : base(option)
        {
            _helper = helper;
            _ISOCurrencyCode = _helper._ISOCurrencyCode;

            SetState();

            SetBuildOrUnBuildCommand();

            _licenceNumber = LicenceNumber;
        }

        #endregion

        /// <summary>
        /// Records a usage statistic, hands the current alternate-name and show-attributes flags to
        /// the helper, and asks OptionBuild to build. A cancelled warning ends silently; any state
        /// other than BUILT afterwards shows the failure notification and leaves this view model
        /// unchanged. On success state and action are refreshed, OnItemBuilt is raised, then the
        /// helper refresh runs.
        /// </summary>
        private void BuildItem()
        {
            V5Monitor.Shared.Client.AddStatsWCF(_licenceNumber, @"OptionViewerBuild", null, "127.0.0.1");

            OptionBuild optionBuild = new OptionBuild();
            _helper._alternateOptionName = _applyAdditionalOptionName;
            _helper._showAttributes = _showAttributes;
            optionBuild.BuildOption(_option, _helper);
            if (optionBuild.BuildWarningCancelled)
            { return; }
            if (_option.BuildState != OptionBuildState.BUILT)
            {
                DisplayBuildUnbuild_FailedMessage();
                return;
            }

            BuildOrUnBuild = UnBuildItem;
            SetState();

            if (OnItemBuilt != null)
            {
                OnItemBuilt(this);
            }

            RefreshData();
        }

        /// <summary>
        /// Mirrors BuildItem, except success requires the option to end in AVAILABLE and
        /// OnItemUnbuilt is raised.
        /// </summary>
        private void UnBuildItem()
        {
            V5Monitor.Shared.Client.AddStatsWCF(_licenceNumber, @"OptionViewerUnbuild", null, "127.0.0.1");
            OptionBuild optionBuild = new OptionBuild();
            _helper._alternateOptionName = _applyAdditionalOptionName;
            _helper._showAttributes = _showAttributes;
            optionBuild.UnBuildOption(_option, _helper);
            if (optionBuild.BuildWarningCancelled)
            { return; }

            if (_option.BuildState != OptionBuildState.AVAILABLE)
            {
                DisplayBuildUnbuild_FailedMessage();
                return;
            }

            BuildOrUnBuild = BuildItem;
            SetState();

            if (OnItemUnbuilt != null)
            {
                OnItemUnbuilt(this);
            }

            RefreshData();
        }

        /// <summary>
        /// Maps BUILT to Built, BUILT_IN_ERROR to Added, AVAILABLE to Available,
        /// FORCED_UNBUILD_PENDING_REBUILD to Excluded and anything else to None. It then picks the
        /// action: build for Available or Excluded, unbuild for Built, none for Added or None.
        /// </summary>
        public void SetState()
        {
            switch (_option.BuildState)
            {
                case OptionBuildState.BUILT:
                    _state = BuiltState.Built;
                    break;

                case OptionBuildState.BUILT_IN_ERROR:
                    _state = BuiltState.Added;
                    break;

                case OptionBuildState.AVAILABLE:
                    _state = BuiltState.Available;
                    break;

                case OptionBuildState.FORCED_UNBUILD_PENDING_REBUILD:
                    _state = BuiltState.Excluded;
                    break;

                case OptionBuildState.NOT_APPLICABLE:
                default:
                    _state = BuiltState.None;
                    break;
            }

            OnPropertyChanged("State");

            BuildOrUnBuild = null;
            if ((_state == BuiltState.Available) || (_state == BuiltState.Excluded))
            {
                BuildOrUnBuild = BuildItem;
            }
            else if (_state == BuiltState.Built)
            {
                BuildOrUnBuild = UnBuildItem;
            }
        }

        private void RefreshData()
        {
            if (_helper._RefreshData != null)
            {
                _helper._RefreshData();
            }
        }

        /// <summary>
        /// Execution calls whichever action SetState last chose. CanExecute allows non-base options
        /// unless the state is Added or None, and base options unless they are Built. So a built
        /// base option cannot be unbuilt here, and a base option in Added or None passes the check
        /// while no action is set, making execution do nothing.
        /// </summary>
        private void SetBuildOrUnBuildCommand()
        {
            BuildOrUnBuildCommand = new RelayCommand(() =>
            {
                if (BuildOrUnBuild != null) BuildOrUnBuild();
            }, () =>
            {
                return ((!IsBase && State != BuiltState.Added && State != BuiltState.None) ||
                    IsBase && State != BuiltState.Built);
            });
        }

        /// <summary>
        /// Shows notification 34124 with no window handle and no arguments.
        /// </summary>
        private void DisplayBuildUnbuild_FailedMessage()
        {
            StylesManager.ShowNotification(IntPtr.Zero, 34124, new string[] { });
        }
    }
}
