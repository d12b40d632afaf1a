/*
 * Builds the view models that show an option relationship as a flat list of nodes.
 * RelationViewModel picks a way to build its nodes from the relationship type. Most paths walk the
 * relationship's node tree with FlatteningBinaryTree, which turns leaves into node view models and
 * uses PositionNodeAccordingToItsDepth to set depth and operator type on the first item of each
 * subtree. An If relationship with exactly two children instead becomes one If node, which holds a
 * flattened condition list plus either a nested RelationViewModel for the consequence or a list of
 * prices. Option detail nodes expose code, description and operator label, and PriceViewModel
 * formats values with a number format read from settings.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EVVOTIA.V5.Core.UI.OptionViewer
{
    public class RelationViewModel : Notifier
    {
        #region Private Member
        /// <summary>
        /// Every property reads this on demand, and the constructor switches on its type, so a null
        /// relation throws during construction.
        /// </summary>
        private IOptionRelationship _relation;
        /// <summary>
        /// Built once in the constructor and never replaced afterwards.
        /// </summary>
        private ObservableCollection<RelationshipNodeViewModel> _nodes;
        #endregion

        internal RelationshipType RelationshipType
        {
            get { return this._relation.RelationshipType; }
        }
        public string Type
        {
            get { return _relation.RelationshipType.ToString(); }
        }

        public string Description
        {
            get { return _relation.RelationshipText; }
        }

        public ObservableCollection<RelationshipNodeViewModel> Nodes
        {
            get { return _nodes; }
        }

        public bool IsAdded
        {
            get
            { 
                // IsAdded and IsExcluded test disjoint sets of types, so a type listed in neither
                // gives false for both.
                return RelationshipType == RelationshipType.Force ||
                       RelationshipType == RelationshipType.Dependency ||
                       RelationshipType == RelationshipType.Standard ||
                       RelationshipType == RelationshipType.If ||
                       RelationshipType == RelationshipType.Which ||
                       RelationshipType == RelationshipType.Includes ||
                       RelationshipType == RelationshipType.Requires;
            }
        }

        public bool IsExcluded
        {
            get
            { 
                return RelationshipType == RelationshipType.Excludes ||
                       RelationshipType == RelationshipType.Exclusive ||
                       RelationshipType == RelationshipType.Not;
            }
        }

        public RelationViewModel(IOptionRelationship relation)
        {
			_relation = relation;
			// Order matters: the nodes must exist before ClearFirstNodeType reads Nodes[0].
			_nodes = new ObservableCollection<RelationshipNodeViewModel>(GetRelationshipNodes());
            ClearFirstNodeType();
        }

        private void ClearFirstNodeType()
        {
			//The first Must not have Type
			if (Nodes.Count > 0 && Nodes[0].Detail != null)
			{
				Nodes[0].Detail.ClearType();
			}
        }

        // Postorder Tree Traversal with Recursion
        public static List<T> FlatteningBinaryTree<T>(IList<IRelationshipNode> nodes, 
                                                        Func<IRelationshipNode, T> instantiateNewObject,
                                                        Action<List<T>, IRelationshipNode> dealWithTreeDepth = null,
                                                        int branchId = 0)
                                            where T : class
		{
            // Leaves become items through instantiateNewObject, and inner nodes recurse into their
            // children. Sub-results are appended in place, so items come out in left-to-right leaf
            // order. A null from the factory is dropped.
            List<T> list = new List<T>();

            nodes.ToList().ForEach(
                node => {
                    if (node.Children != null && node.Children.Count > 0)
                    {
                        // Only children that are themselves RelationshipNodeViewModel are checked
                        // for OR. The increment changes the captured parameter, so later siblings
                        // at this level also get the raised id. For example, with branchId 0, if
                        // the first inner node has an OR child, its leaves get 1, and a later leaf
                        // sibling also gets 1.
                        if (node.Children.Where(c => c is RelationshipNodeViewModel)
                            .ToList()
                            .Any(cr => ((RelationshipNodeViewModel) cr).NodeType == NodeType.OR))
                        {
                            branchId++;
                        }

                        // branchId is passed by value, so increments made inside the subtree don't
                        // flow back to this level.
                        List<T> subList = FlatteningBinaryTree(node.Children, instantiateNewObject, dealWithTreeDepth, branchId);
                        if (subList != null && subList.Count > 0)
                        {
                            // The callback gets the inner node whose leaves produced subList, not
                            // the leaves themselves. This runs only for a non-empty subList, which
                            // PositionNodeAccordingToItsDepth relies on when it reads subList[0].
                            if (dealWithTreeDepth != null)
                                dealWithTreeDepth(subList, node);

                            list.AddRange(subList);
                        }
                    }
                    else
                    {
                        // Reached only for leaves, meaning nodes whose Children is null or empty.
                        T item = instantiateNewObject(node);
                        if (item != null)
                        {
                            // Branch is set only when the factory builds a
                            // RelationshipNodeViewModel or a subclass of it.
                            if (item is RelationshipNodeViewModel)
                            {
                                (item as RelationshipNodeViewModel).Branch = branchId;
                            }
                            list.Add(item);
                        }
                    }
                });
			return list;
		}

        /// <summary>
        /// Expects a non-empty subList whose items are RelationshipNodeViewModel.
        /// </summary>
        public static void PositionNodeAccordingToItsDepth<T>(List<T> subList, IRelationshipNode node)
            where T : class
        {
            // This runs at every enclosing inner node on the way back up the recursion. A leaf
            // under three nested inner nodes therefore ends with Depth raised by 3, less any
            // corrections made below.
            subList.ForEach(rVM =>
            {
                (rVM as RelationshipNodeViewModel).Depth += 1;
            });

            // Under an operator parent, the subtree's first item takes that operator's type, both
            // on the item and in its Detail label. It then drops one level, so it sits one less
            // deep than its siblings; for example, depths 1,1 under OR become OR at 0, then 1. If
            // the first item already has that type, nothing changes.
            if (node.Parent is IRelationshipOperatorNode)
            {
                NodeType type = (node.Parent as IRelationshipOperatorNode).NodeType;
                if ((subList[0] as RelationshipNodeViewModel).NodeType != type || !(subList[0] as RelationshipNodeViewModel).NodeType.HasValue)
                {
                    (subList[0] as RelationshipNodeViewModel).NodeType = type;
                    (subList[0] as RelationshipNodeViewModel).Detail.SetType(type);
                    (subList[0] as RelationshipNodeViewModel).Depth -= 1;
                }
            }
        }

        private List<RelationshipNodeViewModel> GetRelationshipNodes()
        {
            // Only If and Includes get their own builders; every other type, listed or not, uses
            // the generic flattening.
            switch (this._relation.RelationshipType)
            {
                case RelationshipType.If:
                    return GetIfBased_Relationship();
                case RelationshipType.Excludes:
                case RelationshipType.Which:
                case RelationshipType.Requires:
                case RelationshipType.Standard:
                case RelationshipType.Exclusive:
                case RelationshipType.Not:
                case RelationshipType.Force:
                case RelationshipType.Dependency:
                    return GetAnyOther_Relationship();
                case RelationshipType.Includes:
                    return GetIncludes_Relationship(); 
                default:
                    return GetAnyOther_Relationship();
            }
        }

        private List<RelationshipNodeViewModel> GetAnyOther_Relationship()
        {
            // Each leaf becomes a plain RelationshipNodeViewModel tagged with this relationship's
            // type.
            return FlatteningBinaryTree(_relation.Children,
                                        node => new RelationshipNodeViewModel(node, _relation.RelationshipType),
                                        PositionNodeAccordingToItsDepth).ToList();
        }

        private List<RelationshipNodeViewModel> GetIncludes_Relationship()
        {
            // Same walk, but leaves become Includes_RelationshipNodeViewModel;
            // ToList<RelationshipNodeViewModel> widens the list to the base type.
            return FlatteningBinaryTree(_relation.Children,
                                        node => new Includes_RelationshipNodeViewModel(node, _relation.RelationshipType),
                                        PositionNodeAccordingToItsDepth).ToList<RelationshipNodeViewModel>();
        }

        private List<RelationshipNodeViewModel> GetIfBased_Relationship()
        {
            if (_relation.Children == null || _relation.Children.Count == 0)
            {
                // With no children, the list holds a single placeholder built with the
                // parameterless constructor.
                return new List<RelationshipNodeViewModel>() { new RelationshipNodeViewModel() };
            }

            // Exactly two children with a price node form a condition/price pair. Two children
            // without one form a condition/consequence pair. Any other count falls back to generic
            // flattening.
            if (_relation.Children.Count == 2)
            {
                if (_relation.Children.Any(node => node is IRelationshipNewPriceNode))
                {
                    return GetIfRelationship_NewPrice();
                }
            }

            if (_relation.Children.Count == 2)
            {
                return GetIfRelationship();
            }

            return GetAnyOther_Relationship();
        }

        private List<RelationshipNodeViewModel> GetIfRelationship_NewPrice()
        {
            // The condition is the first non-price child. If both children are price nodes,
            // relationshipNode is null and the fallback is taken.
            IRelationshipNode relationshipNode = _relation.Children.FirstOrDefault(rN => !(rN is IRelationshipNewPriceNode));
            IRelationshipNewPriceNode pricesRelationshipNode = _relation.Children.FirstOrDefault(rN => rN is IRelationshipNewPriceNode) as IRelationshipNewPriceNode;

            if (relationshipNode == null || pricesRelationshipNode == null)
            {
                return GetAnyOther_Relationship();
            }
            return new List<RelationshipNodeViewModel>() { new IfNewPrice_RelationshipNodeViewModel(relationshipNode, pricesRelationshipNode) };
        }

        private List<RelationshipNodeViewModel> GetIfRelationship()
        {
            // If both children are relationships, relationShipNode is null; if neither is,
            // consequenceRelationship is null. Either case falls back to generic flattening.
            IRelationshipNode relationShipNode = _relation.Children.FirstOrDefault(rN => !(rN is IOptionRelationship));
            IOptionRelationship consequenceRelationship = _relation.Children.FirstOrDefault(rN => rN is IOptionRelationship) as IOptionRelationship;

            if (relationShipNode == null || consequenceRelationship == null)
            {
                return GetAnyOther_Relationship();
            }

            // The consequence gets its own RelationViewModel, so a nested relationship goes
            // through the same type dispatch again.
            return new List<RelationshipNodeViewModel>() { new If_RelationshipNodeViewModel(relationShipNode, consequenceRelationship) };
        }
    }

    /// <summary>
    /// An If-style node that also keeps its condition subtree as its own flattened list, with the
    /// first operator cleared.
    /// </summary>
    public class IfBase_RelationshipNodeViewModel : RelationshipNodeViewModel
    {
        #region Private Member
        private ObservableCollection<RelationshipNodeViewModel> _conditions;
        #endregion

        #region Public Properties
        public ObservableCollection<RelationshipNodeViewModel> Conditions
        {
            get { return _conditions; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves _conditions unset, so Conditions returns null for instances built this way.
        /// </summary>
        public IfBase_RelationshipNodeViewModel()
        {
        }

        public IfBase_RelationshipNodeViewModel(IRelationshipNode relationShipNode)
            : base(relationShipNode, RelationshipType.If)
        {
            this.InitialiseConditions();
            // Must come after InitialiseConditions, which creates the collection it reads.
            RemoveFirstConditionOperator();
        }

        private void InitialiseConditions()
        {
            // A condition node without children is shown as one condition wrapping the node
            // itself.
            if (this._relationShipNode.Children == null || this._relationShipNode.Children.Count == 0)
            {
                _conditions = new ObservableCollection<RelationshipNodeViewModel>
                {
                    new RelationshipNodeViewModel(this._relationShipNode, RelationshipType.If)
                };
                return;
            }

            _conditions = new ObservableCollection<RelationshipNodeViewModel>
            (
                RelationViewModel.FlatteningBinaryTree(_relationShipNode.Children,
                                    node => new RelationshipNodeViewModel(node, RelationshipType.If),
                                    RelationViewModel.PositionNodeAccordingToItsDepth).
                                    ToList()
            );
        }

        private void RemoveFirstConditionOperator()
        {
            //The first Must not have the Operator
            if (_conditions.Count > 0 && Conditions[0].Detail != null)
            {
                Conditions[0].Detail.ClearType();
            }
        }

        #endregion
    }

    public class If_RelationshipNodeViewModel : IfBase_RelationshipNodeViewModel
    {
        /// <summary>
        /// Starts with exactly one item, the consequence relationship; the public setter lets
        /// callers replace it.
        /// </summary>
        public ObservableCollection<RelationViewModel> RelationItems { get; set; }
        public If_RelationshipNodeViewModel(IRelationshipNode relationShipNode, IOptionRelationship consequenceRelationship)
            : base(relationShipNode)
        {
            RelationItems = new ObservableCollection<RelationViewModel>() { new RelationViewModel(consequenceRelationship) };
        }
    }

    public class IfNewPrice_RelationshipNodeViewModel : IfBase_RelationshipNodeViewModel
    {
        #region Protected Member
        protected IRelationshipNewPriceNode _pricesRelationshipNode;
        #endregion

        #region Private Member
        private List<PriceViewModel> _prices;
        #endregion Private Member

        #region Public Properties
        /// <summary>
        /// Built on first read and then cached, so later changes to the price node are not picked
        /// up.
        /// </summary>
        public List<PriceViewModel> Prices
        {
            get
            {
                if (_prices == null)
                {
                    _prices = GetPrices();
                }
                return _prices;
            }
        }
        #endregion Public Properties
        #region Construnctors
        public IfNewPrice_RelationshipNodeViewModel(IRelationshipNode relationshipNode, IRelationshipNewPriceNode pricesRelationshipNode)
            : base(relationshipNode)
        {
            // Stored after the base constructor has built the conditions; prices are not built
            // until Prices is read.
            this._pricesRelationshipNode = pricesRelationshipNode;
        }
        #endregion Constructors

        #region Private Methods
        private List<PriceViewModel> GetPrices()
        {
            // A missing node, or a null or empty price sequence, gives one placeholder price with
            // the "not defined" label and value 0.
            if (_pricesRelationshipNode == null || _pricesRelationshipNode.NewPrices == null || _pricesRelationshipNode.NewPrices.Count() == 0)
            {
                return new List<PriceViewModel>() { PriceViewModel.Get(null) };
            }

            // One PriceViewModel per price, kept in source order.
            return new List<PriceViewModel>(_pricesRelationshipNode.NewPrices.Select(price => PriceViewModel.Get(price)));
        }
        #endregion
    }

    public class Option_DetailNodeViewModel : Base_DetailNodeViewModel
    {
        private IRelationshipOptionNode _node;
        private string _description;

        #region Public Properties
        /// <summary>
        /// Holds the operator label set through SetType and ClearType. Unlike Description, changing
        /// it raises no property-change notification.
        /// </summary>
        public string Type { get; set; }

        public string Not
        {
            // Gives "NOT" for a negated option node, otherwise an empty string.
            get { return _node.Not ? "NOT" : string.Empty; }
        }

        public string Code
        {
            get { return _node.Option.Code; }
        }

        public IOption Option
        {
            get { return _node.Option; }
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
        #endregion

        #region Constructors

        public Option_DetailNodeViewModel(IRelationshipOptionNode node)
        {
            this._node = node;
            // Description is copied once here and can be edited later, while Code and Option
            // always read from the node.
            _description = _node.Option.Description;
        }
        #endregion

        internal override void ClearType()
        {
            Type = string.Empty;
        }

        internal override void SetType(Api.Interface.NodeType currentNodeType)
        {
            // The label is the enum member name, so OR gives "OR".
            Type = currentNodeType.ToString();
        }
    }

    /// <summary>
    /// The constructor is private, so instances come only from Get, and values cannot change after
    /// creation.
    /// </summary>
    public class PriceViewModel
    {
        private string _label;
        private float _value;
        private string _numberFormat;
        public string Label
        {
            get { return _label; }
        }

        public float Value
        {
            get { return _value; }
        }

        public string NumberFormat
        {
            get { return _numberFormat; }
        }

        public string StringValue
        {
            // With the format "#0.##", 12.5 shows as "12.5", 3 as "3" and 2.456 as "2.46", using
            // the current culture's decimal separator.
            get { return _value.ToString(_numberFormat); }
        }

        /// <summary>
        /// Retrieve EVVOTIASettingProvider instance. Using EXTERNAL_XML provider
        /// </summary>
        EVVOTIASettingsProvider V5Settings = new EVVOTIASettingsProvider();

        private PriceViewModel()
        {
            // Each instance uses its own settings provider, created by the field initializer, and
            // reads Output/NumberFormat from the external XML source with "#0.##" as the last
            // argument.
            _numberFormat = V5Settings.Query<string>(SourceSettings.EXTERNAL_XML, "Output", "NumberFormat", "#0.##");
        }

        public static PriceViewModel Get(IPrice price)
        {
            if (price == null)
            {
                // A null price gives a label-only instance whose value stays 0.
                return new PriceViewModel()
                {
                    _label = LanguageManager.GetLanguageString("KeyPriceNotDefined")
                };
            }

            return new PriceViewModel()
            {
                _label = TranslateType(price.Type),
                _value = price.Value
            };
        }

        private static string TranslateType(PriceDataType priceDataType)
        {
            switch (priceDataType)
            {
                case PriceDataType.Base:
                    return LanguageManager.GetLanguageString("KeyBasePrice");
                case PriceDataType.Retail:
                    return LanguageManager.GetLanguageString("KeyRetailPrice");
                case PriceDataType.Wholesale:
                    return LanguageManager.GetLanguageString("KeyWholesalePrice");
                default:
                    // Any other price type gives an empty label.
                    return string.Empty;
            }
        }
    }
}
