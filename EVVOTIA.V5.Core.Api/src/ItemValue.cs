using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.Settings;
using System.Collections.Generic;
using System.Linq;

namespace EVVOTIA.V5.Core.Api
{
    using System;
    using Evvotia_V5_Core_Api_CoreWrapper;

    /// <summary>
    /// An item's value with its attribute values. Every attribute value keeps one entry per
    /// instance of the item, so instance indexes line up across all of them.
    /// </summary>
    public class ItemValue : Value, Interface.IItemValue
    {
        private readonly Item _item;

        private ItemValue() { }

        internal ItemValue(Item item, List<IAttributeValue> attributeValues = null)
        {
            _item = item;
            if (attributeValues != null)
            {
                // The given list is used as is, not copied.
                _attributes = attributeValues;
            }
        }

        public IItem Item
        {
            get { return _item; }
        }

        public override ISchemaElement SchemaElement
        {
            get { return _item; }
        }

        public override int GetValueCount()
        {
            return Values.Count;
        }

        private List<IAttributeValue> _attributes = new List<IAttributeValue>();
        public IEnumerable<IAttributeValue> AttributeValues
        {
            get
            {
                return _attributes;
            }
            internal set
            {
                _attributes = value.ToList();
            }
        }

        /// <summary>
        /// Reloads from the item and clears both dirty flags, dropping unsaved edits.
        /// </summary>
        internal override void RefreshValue()
        {
            SetValue(_item);
            Dirty = false;
            FlagDirty = false;
        }

        /// <summary>
        /// Builds parallel lists for the core save. Before duplicates are added, values and flags
        /// run instance by instance: the item value, then each non-price attribute. Two instances
        /// with three attributes give 8 values and 8 flags.
        /// </summary>
        internal void SaveValue()
        {
            List<object> allValues = new List<object>();
            List<byte> allFlags = new List<byte>();//bytes flags
            List<int> ids = new List<int>();//items and attributes ids
            Dictionary<int, List<int>> duplicateIds = new Dictionary<int, List<int>>();//dup map
            int instances = _values.Count;

            ids.Add(_item.CoreId);//core id

            List<int> dups = ItemCoreWrapper.GetDuplicates(_item.CoreId);
            duplicateIds.Add(_item.CoreId, dups);//dup map

            // The same filtered sequence is used for the ids and for the values, so their counts
            // stay in step.
            IEnumerable<IAttributeValue> filteredAttributes = AttributeValues.Where(x => !((SchemaElement)x.SchemaElement).IsPrice);//we need to filter this list in order to find out what to save: dups cannot be changed, so pricing is the only type of element that can be changed besides items and we only save here items and their attributes
            foreach (AttributeValue attributeValue in filteredAttributes)
            {
                int id = ((Attribute)attributeValue.Attribute).CoreId;//attr core id
                ids.Add(id);
            }//save list of ids in ids containter

            for (int i = 0; i < instances; i++)
            {
                var value = GetValueOrNull(i);
                // Code lists show descriptions, so the description is turned back into the core
                // value; text with no match is saved unchanged.
                if (value != null && this.SchemaElement.AllowValues.Type == AllowValuesType.Code)//need to translate display value to core value
                {
                    var allowvalue = this.SchemaElement.AllowValues.FindFromDescription(value.ToString());
                    if (allowvalue != null)
                    {
                        allValues.Add(allowvalue.Value);
                    }
                    else
                    {
                        allValues.Add(value);
                    }
                }
                else
                {
                    allValues.Add(value);// item value is saved in first system
                }
                // _flags must hold an entry for every instance.
                allFlags.Add(_flags[i]);//item edit state is saved in second system

                foreach (IAttributeValue av in filteredAttributes)//for each ID we'll save number of values equal to the number of instances
                {
                    value = ((AttributeValue)av).GetValueOrNull(i);//for each attribute at this instance we'll save value and edit state
                    if (value != null && av.SchemaElement.AllowValues.Type == AllowValuesType.Code)//need to translate display value to core value
                    {
                        var allowvalue = av.SchemaElement.AllowValues.FindFromDescription(value.ToString());
                        if (allowvalue != null)
                        {
                            allValues.Add(allowvalue.Value);
                        }
                        else
                        {
                            allValues.Add(value);
                        }
                    }
                    else
                    {
                        allValues.Add(value);// item value is saved in first system
                    }
                    var valueEditState = ((AttributeValue)av).GetValueEditState(i);
                    // Rule: an Optional value that was not edited is saved as Standard.
                    if (!((AttributeValue)av).FlagDirty && valueEditState.HasFlag(ValueEditState.Optional))//If value was loaded as Optional and it wasn't modified then we need to save this value as Standard
                    {
                        valueEditState &= ~ValueEditState.Optional;
                        valueEditState |= ValueEditState.Standard;
                    }
                    allFlags.Add((byte)valueEditState);
                }
            }

            CommitDeletedValues();

            if (ids.Count > 0)
            {
                // ids, values and flags are extended in place before being sent to the core.
                AddDuplicates(ids, allValues, allFlags, instances);
                ItemCoreWrapper.SaveItemValues(ids, allValues, allFlags);
            }
        }

        /// <summary>
        /// Each duplicate gets a copy of its source's value and flag for every instance. Rows are
        /// instance-major, so the stride is the current id count. With ids [A,B], two instances and
        /// values [a0,b0,a1,b1], a duplicate D of A gives [a0,b0,a0,a1,b1,a1] with ids [A,B,D].
        /// </summary>
        internal static void AddDuplicates(List<int> ids, List<object> vals, List<byte> flags, int instances)
        {
            List<int> dupIdsList;

            // The loop reads the original ids while a copy is extended; adding to the list being
            // enumerated would throw.
            List<int> idsList = new List<int>(ids);

            foreach (int id in ids)
            {
                //Update idivals list with any dup values, and update ivals and flags containers to parallel idvals and the value
                //in ival and flags of an item id (or duplicate) belonging to the id instance in idvals
                dupIdsList = ItemCoreWrapper.GetDuplicates(id);
                foreach (int dupId in dupIdsList)
                {
                    //pos1 to insert in ival and flags from core
                    int insertPos = idsList.Count;
                    // IndexOf finds the first position of the id, which is its column in every
                    // instance row.
                    int position = idsList.IndexOf(id);//position in ival and flags from core

                    idsList.Add(dupId);
                    for (int i = 0; i < instances; i++)
                    {
                        object val = vals[position];
                        vals.Insert(insertPos, val);
                        flags.Insert(insertPos, flags[position]);

                        //Move our position pointers to the next instance 
                        position += idsList.Count;
                        insertPos += idsList.Count;
                    }
                }

                //Update idivals list with any UDV values, and update ivals and flags containers to parallel idvals and the value
                //in ivals and flags of an item id (or duplicate) belonging to the id instance in idvals
                //pass in core id, return list of related core items
                List<int> RelItemIDs = VehicleCoreWrapper.udvGetRelatedItems(id);
                // Related items already in the list are skipped, so no id is added twice.
                RelItemIDs = RelItemIDs.Where(x => !idsList.Contains(x)).ToList();//we don't update anything that already exists in id list
                foreach (var relatedId in RelItemIDs)
                {
                    //while processing if value doesn't have any values at all, we move on to the next...
                    List<CoreWrapperValue> rvLst = ItemCoreWrapper.GetItemValues(relatedId);
                    // A related item with no core values is not added to the id list.
                    if (rvLst.Count > 0)
                    {
                        //pos1 to insert in ivals and flags from core
                        int insertPos = idsList.Count;
                        idsList.Add(relatedId);
                        for (int i = 0; i < instances; i++)
                        {
                            var val = rvLst.ElementAtOrDefault(i);
                            if (val != null)
                            {
                                vals.Insert(insertPos, val.Value);
                                flags.Insert(insertPos, val.EditFlag);
                                insertPos += idsList.Count;
                            }
                            else
                            {
                                // An instance the related item has no value for yet, such as one
                                // just added, gets a null value so every instance row keeps its entry.
                                vals.Insert(insertPos, null);
                                flags.Insert(insertPos, 0);
                                insertPos += idsList.Count;
                            }
                        }
                    }



                }
            }

            //update the list of ids
            ids.Clear();
            ids.AddRange(idsList);
        }


        /// <summary>
        /// Each deleted instance is removed from the core one at a time. Attribute deletions are
        /// only cleared locally, with no core call.
        /// </summary>
        public void CommitDeletedValues()//this method is called from SaveValue()
        {
            //We need to delete items AFTER new values have been created since the core uses different rules for deleted&created valuess; in the same time we need to delete them here, since we have no knoledge about which of the 2 above cases will happen
            foreach (int instance in _deletedValues)
            {
                ItemCoreWrapper.DeleteStandardEquipment(_item.CoreId, instance, 1);
            }
            ClearDeletedValues();

            //Clear all attributes deleted values
            foreach (AttributeValue av in AttributeValues)
            {
                av.ClearDeletedValues();
            }
        }

        /// <summary>
        /// Pads attributes with nulls up to the item's instance count; longer attributes are left
        /// as they are.
        /// </summary>
        internal void InitInstances()
        {
            int count = GetValueCount();
            foreach (AttributeValue av in AttributeValues)
            {
                if (av.GetValueCount() < count)
                {
                    for (int i = av.GetValueCount(); i < count; ++i)
                    {
                        av.AddValue(null);
                    }
                }
            }
        }

        public bool CanApplyInstance()
        {
            // True when any attribute allows another instance.
            foreach (IAttributeValue att in AttributeValues)
            {
                if (att.CanApplyInstance())
                {
                    return true;
                }
            }
            return false;
        }

        public int AddInstance()
        {
            // The new instance copies the first value, or the default when there is none;
            // attributes get null so every list grows by one.
            Dirty = true;
            var defaultValue = Values.FirstOrDefault();
            AddValue(defaultValue);
            foreach (AttributeValue att in AttributeValues)
            {
                att.AddValue(null);
            }
            int insertedAt = GetValueCount() - 1;
            return insertedAt;
        }

        public void DeleteInstance(int index)
        {
            // The same index is removed from the item and every attribute to keep instances
            // aligned.
            Dirty = true;

            DeleteValue(index);
            foreach (AttributeValue att in AttributeValues)
            {
                att.DeleteValue(index);
            }
        }
    }
}
