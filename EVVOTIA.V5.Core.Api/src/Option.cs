/*
 * Models a priced option and the tree of relationship nodes attached to it. An option holds its
 * item values, prices and relationships, and HasColour checks item and attribute ids against two
 * fixed ids. Convert flattens an option into a core wrapper. It picks the changed item values, or
 * falls back to the first one, and writes one item entry per value index, each followed by that
 * item's indented attribute entries. It then copies the header fields and prices. The relationship
 * classes share Node, whose Children list and Parent link build the tree, and each subclass adds
 * its own payload: a relationship type and text, new prices, an option, an item value or an
 * operator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Evvotia_V5_Core_Api = EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.Api
{
    /// <summary>
    /// Class containing info about a single option
    /// </summary>
    public class Option : Evvotia_V5_Core_Api.IOption
    {
        #region Public Methods

        /// <summary>
        /// Determines whether this instance has an attached colour.
        /// </summary>
        /// <returns></returns>
        public bool HasColour()
        {
            // Returns true as soon as any item value matches, either through its own item id or
            // through any one of its attribute values' attribute ids; an option with no item
            // values returns false.
            return ItemValues.Any(i => i.Item.Id == 31101
                                    || i.Item.Id == 31102
                                    || i.AttributeValues.Any(a => a.Attribute.Id == 31101
                                                               || a.Attribute.Id == 31102));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Option Code, e.g. AAAA
        /// </summary>
        /// <value>
        /// The code.
        /// </value>
        public string Code
        {
            get;
            set;
        }

        /// <summary>
        /// Option Description, e.g. Standard Paint
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the unique numeric Id of this option.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int Id { get; internal set; }

        /// <summary>
        /// Gets or sets the type of the option.
        /// </summary>
        /// <value>
        /// The type of the option.
        /// </value>
        public Evvotia_V5_Core_Api.OptionType Type { get; set; }

        /// <summary>
        /// Gets or sets the build state of this option.
        /// </summary>
        /// <value>
        /// The build state.
        /// </value>
        public Evvotia_V5_Core_Api.OptionBuildState BuildState { get; internal set; }

        /// <summary>
        /// Gets the list of Item Values which define this option.
        /// </summary>
        /// <value>
        /// The item values.
        /// </value>
        public IEnumerable<Evvotia_V5_Core_Api.IItemValue> ItemValues { get; internal set; }

        /// <summary>
        /// Gets the list of prices that are due for this option. Usually there will be one price for a factory option or two/four
        /// prices (Dealer According to Order and Dealer According to Stand) for a gift or extra.
        /// </summary>
        /// <value>
        /// The prices.
        /// </value>
        public IEnumerable<Evvotia_V5_Core_Api.IPrice> Prices { get; internal set; }

        /// <summary>
        /// Gets the list of prices that are due for this option. 
        /// </summary>
        /// <value>
        /// The prices.
        /// </value>
        public IEnumerable<Evvotia_V5_Core_Api.IPrice> AllPrices { get; internal set; }

        /// <summary>
        /// Gets the relationships.
        /// </summary>
        /// <value>
        /// The relationships.
        /// </value>
        public IEnumerable<Evvotia_V5_Core_Api.IOptionRelationship> Relationships
        {
            // The getter and setter go through the same backing field that the constructor fills,
            // so a relationships list passed at construction is what callers see.
            get { return _relationships; }
            internal set { _relationships = value; }
        }

        private IEnumerable<Evvotia_V5_Core_Api.IOptionRelationship> _relationships;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Option"/> class.
        /// </summary>
        /// <param name="itemValues">The item values.</param>
        /// <param name="relationships">The relationships.</param>
        internal Option(IEnumerable<Evvotia_V5_Core_Api.IItemValue> itemValues, List<Evvotia_V5_Core_Api.IOptionRelationship> relationships = null)
        {
            // When no relationships list is given, Relationships stays null rather than empty.
            _relationships = relationships;
            ItemValues = itemValues;
            // Every new option starts as Optional; BuildState, Prices and AllPrices keep their
            // default values until set internally.
            Type = Evvotia_V5_Core_Api.OptionType.Optional;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Builds the wrapper from the concrete types: it casts item values, attribute values,
        /// schema elements and the option itself to their classes in this namespace, so an IOption
        /// from another implementation would fail these casts.
        /// </summary>
        internal static Evvotia_V5_Core_Api_CoreWrapper.OptionCoreWrapper Convert(Evvotia_V5_Core_Api.IOption option)
        {
            Evvotia_V5_Core_Api_CoreWrapper.OptionCoreWrapper optionStruct = new Evvotia_V5_Core_Api_CoreWrapper.OptionCoreWrapper();

            // Keeps only the item values that are dirty themselves or that hold at least one dirty
            // attribute value, so unchanged values are left out of the wrapper.
            List<Evvotia_V5_Core_Api.IItemValue> itemValues = (option.ItemValues.Where(iv => ((ItemValue)iv).Dirty || (iv.AttributeValues.Where(av => ((AttributeValue)av).Dirty).Count() > 0))).ToList();

            // When nothing is dirty, the first item value is sent on its own, so the wrapper still
            // carries at least one item whenever that value is an ItemValue.
            if (itemValues.Count() == 0)
            {
                ItemValue attr = option.ItemValues.First() as ItemValue;
                if (attr != null)
                {
                    itemValues.Add((ItemValue)attr);
                }
            }

            foreach (ItemValue iv in itemValues)
            {
                // An item value can hold several values. Each index produces its own item entry
                // plus attribute entries, so for example two values with three kept attributes
                // give eight entries.
                int valueCount = iv.GetValueCount();

                for (int index = 0; index < valueCount; index++)
                {

                    Evvotia_V5_Core_Api_CoreWrapper.CoreWrapperItem item = new Evvotia_V5_Core_Api_CoreWrapper.CoreWrapperItem();
                    item.id = iv.Item.Id;
                    item.coreId = ((SchemaElement)((Evvotia_V5_Core_Api.IValue)iv).SchemaElement).CoreId;
                    // Item entries are not indented, while the attribute entries added after them
                    // are, which is how the flat list keeps attributes grouped under their item.
                    item.isIndent = false;
                    item.abbrDesc = ((Evvotia_V5_Core_Api.IItem)iv.Item).AbbreviatedDescription;
                    item.fullDesc = ((Evvotia_V5_Core_Api.IItem)iv.Item).Description;
                    item.text = ((Evvotia_V5_Core_Api.IItem)iv.Item).Code;
                    item.dataType = (byte)iv.Item.DataType;
                    item.type = Evvotia_V5_Core_Api_CoreWrapper.CoreWrapperItem.Type.Item;
                    optionStruct.optionItems.Add(item);

                    foreach(AttributeValue attribute in iv.AttributeValues) 
                    {
                        // Attributes of schema type Image, Column or Width are not written to the
                        // wrapper; every other attribute produces an entry even when it has no
                        // value.
                        if(attribute.SchemaElement.SchemaType != Evvotia_V5_Core_Api.SchemaType.Image && attribute.SchemaElement.SchemaType != Evvotia_V5_Core_Api.SchemaType.Column && attribute.SchemaElement.SchemaType != Evvotia_V5_Core_Api.SchemaType.Width)
                        {
                         
                            Evvotia_V5_Core_Api_CoreWrapper.CoreWrapperItem attr = new Evvotia_V5_Core_Api_CoreWrapper.CoreWrapperItem();
                            attr.id = attribute.Attribute.Id;
                            attr.dataType = (byte)attribute.Attribute.DataType;
                            attr.coreId = ((SchemaElement)((Evvotia_V5_Core_Api.IValue)attribute).SchemaElement).CoreId;
                            attr.isIndent = true;
                            attr.abbrDesc = ((Evvotia_V5_Core_Api.IAttribute)attribute.Attribute).AbbreviatedDescription;
                            attr.fullDesc = ((Evvotia_V5_Core_Api.IAttribute)attribute.Attribute).Description;
                            attr.text = ((Evvotia_V5_Core_Api.IAttribute)attribute.Attribute).Code;
                            attr.type = Evvotia_V5_Core_Api_CoreWrapper.CoreWrapperItem.Type.Attribute;

                            // A null value at this index leaves the entry's value unset, but the
                            // entry is still added.
                            if(attribute.GetValueOrNull(index) != null)
                            {
                                // Looks up an allowed value whose description matches the value's
                                // text. When one is found, its Value is sent instead of the raw
                                // value, so a stored "Red" that matches an allowed value of 5 is
                                // written as "5".
                                Evvotia_V5_Core_Api.IAllowValue x = attribute.Attribute.AllowValues.FindFromDescription(attribute.GetValueOrNull(index).ToString());
                                // Dates are written as yyyyMMdd text, taken from the matched
                                // allowed value if there is one and from the raw value otherwise;
                                // the blank and unknown sentinel dates leave the value unset.
                                if (attribute.Attribute.DataType == Evvotia_V5_Core_Api.DataType.Date)
                                {
                                    if (x != null)
                                    {
                                        if (((DateTime)x.Value) != Evvotia_V5_Core_Api_CoreWrapper.ItemCoreWrapper.DATE_BLANK && ((DateTime)x.Value) != Evvotia_V5_Core_Api_CoreWrapper.ItemCoreWrapper.DATE_UNKNOWN)
                                        {
                                            attr.value = ((DateTime)x.Value).ToString("yyyyMMdd");
                                        }
                                    }
                                    else
                                    {
                                        if (((DateTime)attribute.GetValueOrNull(index)) != Evvotia_V5_Core_Api_CoreWrapper.ItemCoreWrapper.DATE_BLANK && ((DateTime)attribute.GetValueOrNull(index)) != Evvotia_V5_Core_Api_CoreWrapper.ItemCoreWrapper.DATE_UNKNOWN)
                                        {
                                            attr.value = ((DateTime)attribute.GetValueOrNull(index)).ToString("yyyyMMdd");
                                        }
                                    }
                                }
                                else
                                {
                                    if (x != null)
                                        attr.value = x.Value.ToString();
                                    else
                                        attr.value = attribute.GetValueOrNull(index).ToString();
                                }
                            }

                            optionStruct.optionItems.Add(attr);
                        }   // if schema type
                    }   // for each attribute
                }   // for valueCount
            }

            // Header info
            ((Evvotia_V5_Core_Api_CoreWrapper.OptionHeaderCoreWrapper)optionStruct).id = ((Option)option).Id;
            // The header id and optionIndex are both taken from the option's Id.
            optionStruct.description = option.Description;
            ((Evvotia_V5_Core_Api_CoreWrapper.OptionHeaderCoreWrapper)optionStruct).code = option.Code;
            // Build state and type are passed as their underlying numbers.
            optionStruct.buildState = (int)option.BuildState;
            ((Evvotia_V5_Core_Api_CoreWrapper.OptionHeaderCoreWrapper)optionStruct).optionIndex = ((Option)option).Id;
            ((Evvotia_V5_Core_Api_CoreWrapper.OptionHeaderCoreWrapper)optionStruct).type = (sbyte)option.Type;

            // Prices go into the wrapper's array in the order AllPrices enumerates them, starting
            // at slot 0; Prices itself is not used here, and a null AllPrices leaves the array as
            // it is.
            if (option.AllPrices != null)
            {
                int i = 0;
                foreach (Evvotia_V5_Core_Api.IPrice price in option.AllPrices)
                {
                    optionStruct.prices[i++] = price.Value;
                }
            }

            return optionStruct;
        }

        #endregion
    }

    /// <summary>
    /// A tree node for option relationships; every relationship class below derives from it and
    /// inherits its children and parent.
    /// </summary>
    public class Node : Evvotia_V5_Core_Api.IRelationshipNode
    {
        #region Public Properties

        public IList<Evvotia_V5_Core_Api.IRelationshipNode> Children
        {
            get
            {
                // Returns the backing list itself, not a copy, so anything added through Children
                // is visible to every holder of this node.
                return _children;
            }
        }

        public Evvotia_V5_Core_Api.IRelationshipNode Parent { get; internal set; }

        #endregion

        #region Protected Fields

        /// <summary>
        /// Created with each node, so Children is never null; subclasses can fill it directly.
        /// </summary>
        protected List<Evvotia_V5_Core_Api.IRelationshipNode> _children = new List<Evvotia_V5_Core_Api.IRelationshipNode>();

        #endregion
    }

    public class OptionRelationship : Node, Evvotia_V5_Core_Api.IOptionRelationship
    {
        #region Public Properties

        /// <summary>
        /// Both values are set only from within this assembly or by derived classes, so public
        /// callers can read them but not change them.
        /// </summary>
        public Evvotia_V5_Core_Api.RelationshipType RelationshipType { get; protected internal set; }

        public string RelationshipText { get; protected internal set; }

        #endregion

        #region Constructors

        internal OptionRelationship()
        { }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Level and Id are visible only inside this assembly.
        /// </summary>
        internal int Level { get; set; }
        internal int Id { get; set; }

        #endregion
    }

    public class RelationshipNewPriceNode : Node, Evvotia_V5_Core_Api.IRelationshipNewPriceNode
    {
        #region Public Properties
        /// <summary>
        /// Holds the prices this node supplies, set internally.
        /// </summary>
        public IEnumerable<Evvotia_V5_Core_Api.IPrice> NewPrices { get; internal set; }

        #endregion
    }

    public class RelationshipOptionNode : Node, Evvotia_V5_Core_Api.IRelationshipOptionNode
    {
        #region Public Properties

        public Evvotia_V5_Core_Api.IOption Option { get; internal set; }
        /// <summary>
        /// A flag attached to the referenced option, set together with it inside this assembly.
        /// </summary>
        public bool Not { get; internal set; }

        #endregion
    }

    public class RelationshipItemValueNode : Node, Evvotia_V5_Core_Api.IRelationshipItemValueNode
    {
        #region Public Properties

        public Evvotia_V5_Core_Api.IItemValue ItemValue { get; internal set; }
        public bool Not { get; internal set; }

        #endregion
    }

    public class RelationshipOperatorNode : Node, Evvotia_V5_Core_Api.IRelationshipOperatorNode
    {
        #region Public Properties

        /// <summary>
        /// Says what kind of operator this node is; the operands are its Children.
        /// </summary>
        public Evvotia_V5_Core_Api.NodeType NodeType { get; internal set; }

        #endregion
    }
}
