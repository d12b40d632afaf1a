namespace EVVOTIA.V5.Core.Api
{
    #region Namespace
    using Interface;
    using Evvotia_V5_Core_Api_CoreWrapper;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using log4net;
    #endregion
    public class Subject : SchemaElement, ISubject
    {
        #region Properties
        /// <summary>
        /// Iretrieves Subject group this subject belongs to.
        /// </summary>
        public override ISchemaElement Parent
        {
            get => _parent;
            protected internal set => _parent = (SubjectGroup)value;
        }
        /// <summary>
        /// Retrieves a list of items for this subject
        /// </summary>
        public IEnumerable<IItem> Items
        {
            get => _items;
            // The value is copied into a new list, so later changes to the caller's sequence do
            // not reach this subject.
            protected internal set => _items = (List<IItem>)value.ToList();
        }
        /// <summary>
        /// Retrieves a list of Attributes for this subject.
        /// </summary>
        public IEnumerable<IAttribute> Attributes
        {
            get => _attributes;
            protected internal set => _attributes = (List<IAttribute>)value.ToList();
        }
        /// <summary>
        /// Retrieves a list of Items and Attributes for this Subject.
        /// </summary>
        public IEnumerable<ISchemaElement> AllItemsAttributes
        {
            get => _allItemsAttributes;
            protected internal set => _allItemsAttributes = (List<ISchemaElement>)value.ToList();
        }
        /// <summary>
        /// Always returns false.
        /// </summary>
        public override bool CanApplyConditions => false;
        /// <summary>
        /// Returns true unless the SchemaType is SingleSelect.
        /// </summary>
        public override bool CanApplySelections => SchemaType != SchemaType.SingleSelect;
        /// <summary>
        /// Returns true unless the SchemaType is Matrix or LookUp.
        /// </summary>
        public override bool CanApplyHistory => !(SchemaType == SchemaType.Matrix || SchemaType == SchemaType.LookUp);
        #endregion
        #region Member Variables
        /// <summary>
        /// Parent is set through the Parent property, which casts, so only a SubjectGroup can be
        /// assigned.
        /// </summary>
        private SubjectGroup _parent;
        private List<IItem> _items = new List<IItem>();
        private List<IAttribute> _attributes = new List<IAttribute>();
        private List<ISchemaElement> _allItemsAttributes = new List<ISchemaElement>();
        #endregion
        #region Accessor Functions
        /// <summary>
        /// Gets items from core
        /// </summary>
        /// <param name="databaseName">Name of database</param>
        /// <exception cref="Exception">Item loading exception</exception>
        protected internal void LoadItems(string databaseName)
        {

            IDictionary<int, CoreWrapperItem> items = null;


            try
            {
                // This runs before anything is added, so if the core call fails the subject's
                // lists stay as they were.
                items = ItemCoreWrapper.GetItems(databaseName, CoreId);
            }
            catch (CoreException ex)
            {
                Log.Error("Could not items for subject.", ex);
                // The core error is logged with its stack, then raised again as a plain Exception
                // that keeps only the message.
                throw new Exception(ex.Message);
            }





            foreach (KeyValuePair<int, CoreWrapperItem> itemdata in items)
            {
                // Every entry is either an attribute or an item. Only items and non-indented
                // attributes go into the subject's own lists and into AllItemsAttributes.
                if (itemdata.Value.type == CoreWrapperItem.Type.ATTRIBUTE)
                {
                    // An attribute is built from the same core record as an item. Only the type
                    // flag chooses between them.
                    Attribute attr = new Attribute(itemdata.Value);

                    if (itemdata.Value.isIndent)
                    {
                        if (_items.LastOrDefault() != null)
                        {
                            // An indented attribute belongs to the most recently loaded item, so
                            // the order of entries from the core decides which item receives it.
                            // An indented attribute that comes before any item is dropped and
                            // appears in no list.
                            attr.Parent = _items.Last();
                            ((Item)attr.Parent).AddAttribute(attr);
                        }
                    }
                    else
                    {
                        attr.Parent = this;
                        _attributes.Add(attr);
                        _allItemsAttributes.Add(attr);
                    }
                }
                else
                {
                    Item item = new Item(itemdata.Value);
                    item.Parent = this;
                    _items.Add(item);
                    _allItemsAttributes.Add(item);
                }
            }
        }
        #endregion
        public static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
