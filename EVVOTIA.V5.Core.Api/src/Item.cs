/*
 * Represents a schema item built from core wrapper data, with a subject as parent, a list of
 * attributes and lazily loaded history periods. Identity is the core id, used for both equality
 * and hashing. Condition and selection support is switched off when the parent subject has the UD
 * schema type.
 */
using EVVOTIA.V5.Core.Api.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVVOTIA.V5.Core.Api
{
    using Evvotia_V5_Core_Api_CoreWrapper;

    public class Item : SchemaElement, Interface.IItem
    {
        private List<Interface.IAttribute> _attributes = new List<Interface.IAttribute>();

        public Item() { }
        /// <summary>
        /// The copy shares the source's history sequence and parent but starts with an empty
        /// attribute list.
        /// </summary>
        public Item(Item other) : base(other)
        {
            _history = other._history;
            Parent = other.Parent;
        }

        internal Item(CoreWrapperItem coreItem)
        {
            _attributes = new List<Interface.IAttribute>();
            CoreId = coreItem.coreId;
            Id = coreItem.id;
            // The core's numeric codes are cast directly to the enum types, so the numbering on
            // both sides must match.
            DataType = (DataType)coreItem.dataType;
            SchemaType = (SchemaType)coreItem.schemaDataType;
            ConditionType = (ConditionType)coreItem.schemaDataConditionType;
            Code = coreItem.text;
            Description = coreItem.fullDesc;
            AbbreviatedDescription = coreItem.abbrDesc;
            Precision = coreItem.precision;
        }

        public new Interface.ISubject Parent
        {
            get
            {
                // Reads as null when the base parent is not an ISubject.
                return base.Parent as Interface.ISubject;
            }
            protected internal set
            {
                base.Parent = value;
            }
        }

        public IEnumerable<Interface.IAttribute> Attributes
        {
            get
            {
                return _attributes;
            }
            protected internal set
            {
                // The assigned sequence must be a List of IAttribute at runtime, or the cast
                // throws.
                _attributes = (List<Interface.IAttribute>)value;
            }
        }

        public override bool CanApplyConditions
        {
            get
            {
                if (Parent.SchemaType == SchemaType.UD)
                {
                    return false;
                }
                return base.CanApplyConditions;
            }
        }

        public override bool CanApplySelections
        {
            get
            {
                if (Parent.SchemaType == SchemaType.UD)
                {
                    return false;
                }
                return base.CanApplySelections;
            }
        }

        public override bool CanApplyHistory
        {
            get
            {
                // Reading History here triggers the core fetch on first use.
                return History.Count() > 0;
            }
        }

        IEnumerable<Interface.IHistoryValue> _history;
        public IEnumerable<Interface.IHistoryValue> History
        {
            get
            {
                if (_history == null)
                {
                    var historyValues = ItemCoreWrapper.GetAllowedHistoryPeriods(CoreId);
                    // Select is deferred, so what is cached is the query over the core's period
                    // list; new HistoryValue objects are built each time the sequence is
                    // enumerated.
                    _history = historyValues.Select(x => (Interface.IHistoryValue)
                                                         new HistoryValue(x.dateTime,
                                                                          (Interface.HistoryValueType)x.type,
                                                                          x.periodName));
                }
                return _history;
            }
        }

        protected internal void AddAttribute(Attribute attribute)
        {
            _attributes.Add(attribute);
        }

        public override bool Equals(object obj)
        {
            return (obj is Item &&
                    CoreId == (obj as Item).CoreId);
        }

        public override int GetHashCode()
        {
            return CoreId.GetHashCode();
        }
    }
}
