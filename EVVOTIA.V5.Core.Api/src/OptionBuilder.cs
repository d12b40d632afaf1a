/*
 * Turns the core wrapper's option data into Option objects that carry item and attribute values,
 * filtered price queues and trees of relationship nodes. One constructor wraps options that
 * already exist. The other indexes the subject group's items by CoreId and keeps the price filter,
 * and BuildOption depends on both of those fields. BuildVehicleOptions builds every option before
 * it builds any relationships, because option nodes find their target by Id in _options.
 * Relationships arrive from the core as a flat list with indent levels, and
 * BuildOptionRelationships rebuilds them into nested trees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using EVVOTIA.V5.Core.Api.Interface;
using static Evvotia_V5_Core_Api_CoreWrapper.OptionCoreWrapper;
using static Evvotia_V5_Core_Api_CoreWrapper.VehicleCoreWrapper;
using static Evvotia_V5_Core_Api_CoreWrapper.CoreRelationshipNode;
using Evvotia_V5_Core_Api_CoreWrapper;

namespace EVVOTIA.V5.Core.Api
{
    /// <summary>
    /// Builds options for one vehicle index, or holds options handed in directly.
    /// </summary>
    public class OptionBuilder
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set by the first constructor, or replaced on each BuildVehicleOptions call; relationship
        /// option nodes search this list.
        /// </summary>
        private List<Option> _options;
        /// <summary>
        /// Keyed by each item's CoreId, which is the id the core wrapper uses for option items and
        /// relationship nodes.
        /// </summary>
        private Dictionary<int, Item> _items = new Dictionary<int, Item>();
        /// <summary>
        /// Decides which price indexes go into the filtered Prices queues; only the subject-group
        /// constructor sets it.
        /// </summary>
        private IPrices _optionPrices;
        public bool SetAllprices { get; set; }

        public OptionBuilder(IEnumerable<IOption> options)
        {
            // An element that is not an Option becomes a null entry here rather than being
            // dropped.
            _options = options.Select(x => x as Option).ToList();
        }

        public OptionBuilder(ISubjectGroup subjectGroup, IPrices prices)
        {
            // Flattens the items of every subject in the group; Cast throws if an element is not
            // an Item.
            foreach (Item i in subjectGroup.Subjects.SelectMany(s => s.Items).Cast<Item>())
            {
                // Dictionary.Add throws on a duplicate CoreId, so CoreIds must be unique across
                // the whole subject group.
                _items.Add(i.CoreId, i);
            }
            _optionPrices = prices;
        }

        public IEnumerable<IOption> BuildVehicleOptions(int vehIndex)
        {
            // Starts a fresh list, so results from an earlier call on the same builder are
            // discarded.
            _options = new List<Option>();
            List<OptionCoreWrapper> opts = VehicleCoreWrapper.GetAllOptions(vehIndex);
            foreach (OptionCoreWrapper opt in opts)
            {
                Option option = BuildOption(opt);
                if (option != null)
                    _options.Add(option);
            }
           
            // This second pass runs only after every option is in _options, so a relationship can
            // point to any option of the vehicle, whatever its position in the list.
            opts.ForEach(opt => BuildOptionRelationships(opt, _options));
            return _options;
        }

        /// <summary>
        /// Walks the core item entries in order. A non-indented entry is either a known schema item
        /// or starts a sub-header. Indented entries become attributes of the most recent
        /// sub-header. A repeated id adds another value column instead of another entry.
        /// </summary>
        private Option BuildOption(OptionCoreWrapper coreOpt)
        {
            Dictionary<int, ItemValue> itemValues = new Dictionary<int, ItemValue>();
            ItemValue subHeaderItem = null;
            foreach (CoreWrapperItem optItem in coreOpt.optionItems)
            {
                if (!optItem.isIndent)
                {
                    // A non-indented entry ends the current sub-header. If the entry is a known
                    // item, subHeaderItem stays null, so the indented entries that follow it are
                    // ignored.
                    subHeaderItem = null;
                    Item item = null;
                    List<IAttributeValue> attributeValues = new List<IAttributeValue>();
                    if (_items.TryGetValue(optItem.id, out item))
                    {
                        // The price and standard-flag attributes are excluded because they are
                        // carried as Price objects on the Option instead.
                        foreach (IAttribute atr in item.Attributes)
                        {
                            //Don't include Mainprice, Additional EU, Additional Domestic(already included under Prices.MAINPRICE, Prices.ADDITIONALEUROPEAN, Prices.ADDITIONALDOMESTIC)
                            if (atr.SchemaType != SchemaType.REGULAR_OPTION_MAINPRICE && atr.SchemaType != SchemaType.REGULAR_OPTION_ADDITIONALEURO &&
                                atr.SchemaType != SchemaType.REGULAR_OPTION_ADDITIONALDOMESTIC 
                                && atr.SchemaType != SchemaType.REGULAR_OPTION_IS_STANDARD 
                                && atr.SchemaType != SchemaType.OPTION_NET_PRICE_FLAG)
                            {
                                // The id is reset on the core wrapper's own list, so the consumed
                                // entry keeps id -1 for the rest of this loop and a repeated
                                // attribute id matches its next occurrence.
                                CoreWrapperItem itm = coreOpt.optionItems.FirstOrDefault(x => x.id == (atr as Attribute).CoreId);
                                IAttributeValue attributeValue = null;
                                if (itm != null)
                                {
                                    attributeValue = new AttributeValue(atr as Attribute, itm.value);
                                    // Reset the value to -1. Some attribute may appear multiple times, 
                                    // To avoid it assign attribute once only again reset the attribute;
                                    itm.id = -1;
                                }
                                else
                                {
                                    // An attribute with no core entry still gets a null value, so
                                    // each item value keeps one slot per schema attribute.
                                    attributeValue = new AttributeValue(atr as Attribute, null);
                                }

                                attributeValues.Add(attributeValue);
                            }
                        }

                        ItemValue iv = null;
                        // The item was already seen in this option. One new column is added: a
                        // null for the item itself, and for each existing attribute the value of
                        // the same schema code from the list just built. Example: an item listed
                        // twice ends up with two values on the item and on each attribute.
                        if (itemValues.TryGetValue(item.Id, out iv))
                        {
                            iv.AddValue(null);
                            foreach (AttributeValue av in iv.AttributeValues)
                            {
                                object val;

                                val = attributeValues.FirstOrDefault(x=> x.SchemaElement.Code == av.SchemaElement.Code).GetValue();
                 
                                av.AddValue(val);
                            }

                            // Skips creating a second ItemValue for the same item.
                            continue;
                        }

                        // The item's own value is null; its data lives in the attribute values.
                        ItemValue itemValue1 = new ItemValue(item, attributeValues);
                        itemValue1.AddValue(null);
                        itemValues.Add(itemValue1.SchemaElement.Id, itemValue1);
                    }
                    else if(!itemValues.TryGetValue(optItem.id, out subHeaderItem))
                    {
                        // An unknown id becomes a synthetic string item. Its schema type is set
                        // from the DNA and comments ids and falls back to OPTION for any other id.
                        Item option = new Item(optItem);
                        option.SchemaType = optItem.id == (int)SchemaType.OPTION_DNA_ID ? SchemaType.OPTION_DNA_ID :
                                            optItem.id == (int)SchemaType.OPTION_COMMENTS_ID ? SchemaType.OPTION_COMMENTS_ID : SchemaType.OPTION;
                        option.DataType = DataType.String;
                        subHeaderItem = new ItemValue(option, null);
                        subHeaderItem.AddValue(optItem.value);
                        itemValues.Add(subHeaderItem.SchemaElement.Id, subHeaderItem);
                    }
                    else
                    {
                        // TryGetValue has pointed subHeaderItem at the existing sub-header, so the
                        // repeated entry appends a value to it and later indented entries attach
                        // to it.
                        subHeaderItem.AddValue(optItem.value);
                    }
                }
                else if (subHeaderItem != null)
                {
                    // Add Attribute here
                    IAttributeValue atr = subHeaderItem.AttributeValues
                        .FirstOrDefault(x => x.Attribute.Id == optItem.id);
                    // The first occurrence of an indented id under this sub-header creates an
                    // attribute on the synthetic item together with its value list; later
                    // occurrences append another value.
                    if (atr == null)
                    {
                        Attribute attr = new Attribute(optItem);
                        attr.Parent = subHeaderItem.Item;
                        attr.SchemaType = optItem.id == (int)SchemaType.OPTION_DNA_CONTENT ? SchemaType.OPTION_DNA_CONTENT :
                                                optItem.id == (int)SchemaType.OPTION_DNA_DESCRIPTION ? SchemaType.OPTION_DNA_DESCRIPTION :
                                                optItem.id == (int)SchemaType.OPTION_COMMENTS_VALUE ? SchemaType.OPTION_COMMENTS_VALUE : SchemaType.OPTION;
                        attr.DataType = DataType.String;
                        ((Item)subHeaderItem.Item).AddAttribute(attr);
                        ((List<IAttributeValue>)subHeaderItem.AttributeValues).Add(new AttributeValue(
                                                            attr, optItem.value));
                    }
                    else
                    {
                        ((AttributeValue)atr).AddValue(optItem.value);
                    }
                }
            }

            // The same Price instance goes into both queues: Prices holds only the types the
            // filter includes, while AllPrices holds every price in core order.
            Queue<Price> prices = new Queue<Price>();
            Queue<Price> allPrices = new Queue<Price>();
            for (int i = 0; i < coreOpt.prices.Count(); i++)
            {
                // The position i fixes the price type through IndexToPriceDataType.
                Price price = new Price(coreOpt.prices[i], i);
                if (_optionPrices.IsPriceIncluded(Price.IndexToPriceDataType(i)))
                    prices.Enqueue(price);
                
                allPrices.Enqueue(price);
            }
                
            // Id is the core option index, which relationship nodes compare against to find their
            // target option.
            return new Option(itemValues.Values, null)
            {
                Code = coreOpt.code,
                Description = coreOpt.description,
                Type = (OptionType)coreOpt.type,
                Id = coreOpt.optionIndex,
                BuildState = (OptionBuildState)coreOpt.buildState,
                Prices = prices,
                AllPrices = allPrices
            };
        }

        /// <summary>
        /// Rebuilds the option's relationship tree from the flat, indent-levelled core list and
        /// replaces its Relationships.
        /// </summary>
        private void BuildOptionRelationships(OptionCoreWrapper coreOpt, List<Option> opts)
        {
            // find the option
            Option option = opts.FirstOrDefault(x => x.Id == coreOpt.optionIndex);
            if (option == null)
            {
                // An option missing from the list leaves its relationships unbuilt, and only a log
                // line records it.
                Log.ErrorFormat("Unable to build relationships for Option {0} Index {1}", coreOpt.code, coreOpt.optionIndex);
                return;
            }

            List<IOptionRelationship> relations = new List<IOptionRelationship>();
            OptionRelationship optionRelationship = null;
            // Each relationship's own child nodes are built first. Level 1 or below goes at the
            // top. A deeper level walks down from the last top-level relationship through each
            // last relationship child until it finds level minus one. Example: levels 1,2,3,2 put
            // the 2 under the 1, the 3 under that 2, and the final 2 under the 1. An entry with no
            // such parent is dropped.
            coreOpt.relationships.ForEach(coreRel =>
            {
                optionRelationship = new OptionRelationship()
                {
                    RelationshipType = (RelationshipType)coreRel.relType,
                    RelationshipText = coreRel.relationText,
                    Level = coreRel.indentLevel,
                    Id = coreRel.id
                };
                coreRel.children.ForEach(coreNode => BuildOptionRelationship(coreNode, optionRelationship));

                // if the level is < = 1, simply add to master list
                if (optionRelationship.Level <= 1)
                    relations.Add(optionRelationship);
                else
                {
                    // we need to see if we can find a parent in the list
                    if (relations.Count > 0)
                    {
                        OptionRelationship curr = relations.Last() as OptionRelationship;
                        while (curr != null)
                        {
                            // see if we found the parent
                            if (curr.Level == optionRelationship.Level - 1)
                            {
                                break;
                            }
                            else // keep going down the list
                            {
                                // Children also holds nodes from BuildOptionRelationship, so only
                                // relationship children are followed.
                                var child = curr.Children.LastOrDefault(x => x is IOptionRelationship);
                                if (child is IOptionRelationship)
                                {
                                    curr = child as OptionRelationship;
                                }
                                else
                                {
                                    curr = null;
                                }
                            }
                        }

                        // if a parent was found, attach it
                        if (curr != null)
                            curr.Children.Add(optionRelationship);
                    }
                
                }
            });
    
            option.Relationships = relations;
        }

        /// <summary>
        /// Converts one core node by its type and attaches it to parent, then recurses into the
        /// core node's children under the new node. A node that cannot be resolved is not added,
        /// and its whole subtree is skipped.
        /// </summary>
        public void BuildOptionRelationship(CoreRelationshipNode coreNode, Node parent)
        {
            Node node = null;
            if (coreNode.nodeType == NodeType.NEW_PRICE)
            {
                Queue<Price> prices = new Queue<Price>();
                // New prices use the same include filter as option prices, and each keeps its
                // index-derived type.
                for (int i = 0; i < coreNode.newPrices.Count(); i++)
                {
                    if (_optionPrices.IsPriceIncluded(Price.IndexToPriceDataType(i)))
                        prices.Enqueue(new Price(coreNode.newPrices[i], i));
                }

                node = new RelationshipNewPriceNode()
                {
                    Parent = parent,
                    NewPrices = prices
                };
            }
            else if (coreNode.itemIdOrIndex > 0
                && (coreNode.nodeType == NodeType.AVAILABLE || coreNode.nodeType == NodeType.NOT || coreNode.nodeType == NodeType.NEEDS))
            {
                // Looks only in _options, so the target option must already have been built.
                Option option = _options.FirstOrDefault(x => x.Id == coreNode.itemIdOrIndex);
                if (option != null)
                {
                    node = new RelationshipOptionNode()
                    {
                        Parent = parent,
                        Option = option,
                        Not = coreNode.nodeType == NodeType.NOT,
                    };
                }
            }
            else if (coreNode.itemIdOrIndex > 0 && coreNode.nodeType == NodeType.ATTRIBUTE)
            {
                Item item = null;
                if (_items.TryGetValue(coreNode.itemIdOrIndex, out item))
                {
                    List<IAttributeValue> attributeValues = new List<IAttributeValue>();
                    foreach (CoreRelationshipNode attrNode in coreNode.children)
                    {
                        IAttribute attr = item.Attributes.FirstOrDefault(x => (x as Attribute).CoreId == attrNode.itemIdOrIndex);
                        if (attr == null)
                        {
                            // Casts the item's grandparent to SubjectGroup, so the item must sit
                            // in a subject inside a subject group.
                            SubjectGroup subjectGroup = (SubjectGroup)((ISchemaElement)item.Parent).Parent;
                            foreach (ISubject subject in subjectGroup.Subjects)
                            {
                                ISchemaElement newItem = subject.AllItemsAttributes.FirstOrDefault(x => (x as SchemaElement).CoreId == attrNode.itemIdOrIndex);
                                if (newItem != null)
                                {
                                    attr = (Attribute)newItem;
                                    break;

                                }
                            }
                        }

                        if (attr != null)
                        {
                            // A repeated attribute appends a value to its existing AttributeValue
                            // instead of adding a second one.
                            IAttributeValue itemValue = attributeValues.Find(x => x.SchemaElement.Id == attr.Id);
                            // we already have a item value that exists
                            if (itemValue != null && itemValue is AttributeValue)
                                ((AttributeValue)itemValue).AddValue(attrNode.attributeValue);
                            else
                                attributeValues.Add(new AttributeValue(attr as Attribute, attrNode.attributeValue));
                        }
                    }

                    node = new RelationshipItemValueNode()
                    {
                        ItemValue = new ItemValue(item, attributeValues),
                        Parent = parent
                    };
                }
            }
            else if (coreNode.nodeType == NodeType.AND || coreNode.nodeType == NodeType.OR)
            {
                // Only the operator type is stored; the operands come from the recursive call
                // below.
                node = new RelationshipOperatorNode()
                {
                    NodeType = coreNode.nodeType,
                    Parent = parent
                };
            }
            
            if (node != null)
            {
                parent.Children.Add(node);
                foreach (CoreRelationshipNode childNode in coreNode.children)
                    BuildOptionRelationship(childNode, node);
            }
        }
    }

    /// <summary>
    /// One price of an option, holding its value, a type derived from its position, and a
    /// description fetched from the core wrapper.
    /// </summary>
    public class Price : IPrice
    {
        public static readonly int MAXIMUM_NUMBER_OF = 10;
        public string Description { get; private set;}
        
        public float Value { get; set; }
        public PriceDataType Type { get; private set; }

        /// <summary>
        /// The position in the core price array is mapped to a type, and the description is looked
        /// up by that type's numeric value.
        /// </summary>
        internal Price(float value, int typeIndex)
        {
            this.Value = value;
            this.Type = IndexToPriceDataType(typeIndex);
            this.Description = ItemCoreWrapper.GetPriceDescription((int)Type);
        }

        internal Price(float value, PriceDataType type)
        {
            this.Value = value;
            this.Type = type;
            this.Description = ItemCoreWrapper.GetPriceDescription((int)Type);
        }

        /// <summary>
        /// Maps a position to MAIN_PRICE plus that offset when the sum is a declared PriceDataType
        /// member. Example: 0 gives MAIN_PRICE, and any offset with no declared member gives
        /// EMPTY_PRICE_TYPE.
        /// </summary>
        internal static PriceDataType IndexToPriceDataType(int index)
        {
            PriceDataType priceDataType = PriceDataType.EMPTY_PRICE_TYPE;

            // GetType on the local value yields the PriceDataType enum type that IsDefined checks
            // against.
            if (Enum.IsDefined(priceDataType.GetType(), PriceDataType.MAIN_PRICE + index))
            {
                return PriceDataType.MAIN_PRICE + index;
            }

            return priceDataType;
        }
    }
}
