/*
 * Presents one item value of an option: its code, a description blanked when it merely repeats the
 * code, optional NOT and node-type labels, and view models for the attributes worth displaying.
 * The attribute list is built once in the constructor, while ShowAttributes is a notifying flag
 * toggled from outside.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVVOTIA.V5.Core.UI.OptionViewer
{
    public class CompriseViewModel : Base_DetailNodeViewModel
    {
        #region Private Fields
        private IItemValue _itemValue;
        bool _showAttributes;
        #endregion

        public string Not { get; set; }
        public string Type { get; set; }
        public string Code { get { return string.Format("{0}", _itemValue.Item.Code); } }

        public string Description
        {
            get
            {
                if (_itemValue.Item.Code == _itemValue.Item.Description)
                {
                    return string.Empty;
                }
                return _itemValue.Item.Description;
            }
        }

        public bool ShowAttributes
        {
            get
            {
                return _showAttributes;
            }
            set
            {
                _showAttributes = value;
                OnPropertyChanged("ShowAttributes");
            }
        }

        public IItemValue ItemValue { get { return _itemValue; } }

        public List<AttributeViewModel> AttributeItems { get; set; }

        #region Ctor
        public CompriseViewModel(IItemValue itemValue, bool isNot = false, NodeType? NodeType = null) 
        {
            // A null item value returns at once, leaving Not, Type, the item value and
            // AttributeItems null.
            if (itemValue == null)
            { return; }
            Not = isNot ? "NOT" : string.Empty; 
            _itemValue = itemValue;
            // Keeps an attribute only when its schema type is none of OVERRIDABLE, DISPLAYONLY or
            // NODISPLAY and at least one value is non-null and not blank after trimming; values
            // {null, "  "} drop it, {"", "A"} keep it.
            AttributeItems = new List<AttributeViewModel>(itemValue.AttributeValues.Where(item => (int)item.SchemaElement.SchemaType != (int)SchemaType.OVERRIDABLE && ((int)item.SchemaElement.SchemaType != (int)SchemaType.DISPLAYONLY) && ((int)item.SchemaElement.SchemaType != (int)SchemaType.NODISPLAY) && (item.GetValues().ToList().Any(v => (v != null && v.ToString().Trim().Length > 0))))
                                                                .Select(item => new AttributeViewModel(item)));
            // Type stays null unless a node type is passed.
            if (NodeType.HasValue)
            {
                Type = NodeType.HasValue ? NodeType.Value.ToString() : string.Empty;   
            }
        }
        #endregion
    }
}
