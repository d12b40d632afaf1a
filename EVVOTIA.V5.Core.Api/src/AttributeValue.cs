using System;
using System.Collections.Generic;
using System.Linq;

using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.Model;
using log4net;
using log4net.Core;
using core = Evvotia_V5_Core_Api_CoreWrapper;

namespace EVVOTIA.V5.Core.Api
{
    /// <summary>
    /// Represents a unique attribute associated with a Vehicle 
    /// </summary>
    public class AttributeValue : Value, IAttributeValue
    {
        private Attribute _attribute;

        /// <summary>
        /// Gets Attribute
        /// </summary>
        public IAttribute Attribute
        {
            get { return _attribute; }
        }

        /// <summary>
        /// Gets Schema (Business Layer) Attribute 
        /// </summary>
        public override ISchemaElement SchemaElement
        {
            get { return _attribute; }
        }

        /// <summary>
        /// Prevent Creation of an instance
        /// </summary>
        private AttributeValue()
        {
        }

        /// <summary>
        /// Internal constructor used to set Attribute
        /// </summary>
        /// <param name="attribute">Attribute Reference</param>
        internal AttributeValue(Attribute attribute)
        {
            _attribute = attribute;
        }

        /// <summary>
        /// Constructor used to make an AttributeValue by giving an Attribute Reference and a value
        /// </summary>
        /// <param name="attribute">Attribute Reference</param>
        /// <param name="value">value</param>
        public AttributeValue(Attribute attribute, object value)
        {
            _attribute = attribute;

            // _values and _flags are kept parallel, one flag per value at the same index, so they
            // must always be added to together.
            _values = new List<object>();
            _flags = new List<byte>();

            // The value is passed by ref, so the converted form, not the caller's object, is what
            // gets stored.
            ConvertValue(ref value, _attribute.DataType);
            _values.Add(value);
            _flags.Add(0);
        }

        /// <summary>
        /// refresh attribute value from CW
        /// </summary>
        internal override void RefreshValue()
        {
            SetValue(_attribute);
            // Both flags are cleared after the reload so that freshly loaded values are not
            // treated as pending changes.
            this.Dirty = false;
            this.FlagDirty = false;
        }

        /// <summary>
        /// This method responsible for commit all Deleted Values to CW
        /// </summary>
        public void CommitDeletedValues()
        {
            foreach (int deleteValue in _deletedValues)
            {
                core.ItemCoreWrapper.DeleteStandardEquipment(this._attribute.CoreId, deleteValue, 1);
            }
            // The list is cleared only after every delete call returns. If one throws, the list is
            // kept and a later commit resends the earlier ones.
            this.ClearDeletedValues();
        }

        public bool CanApplyInstance()
        {
            return core.ItemCoreWrapper.IsInstanceKey(_attribute.CoreId);
        }
    }
}
