/*
 * Wraps a schema element as a node in a tree of subjects, items and attributes, and tracks its
 * selection, condition and history markers. GetWithChildren builds the tree downward: a subject
 * gets every item and attribute from AllItemsAttributes, each built recursively, while an item
 * gets its attributes as childless nodes, with price entries moved forward. Setting IsSelected
 * pushes the value down through descendants, fires the onSelected or onUnselected delegates, and
 * then recomputes every ancestor's tri-state selection up to the root. HasCondition and HasHistory
 * also propagate upward, so an ancestor is marked when any of its children is. Equality compares
 * the wrapped element's Id, Code and parent Id rather than the node instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.ObjectModel;

using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Styles;

using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.Utility.Extensions;

namespace EVVOTIA.V5.Core.UI
{
	public class SchemaItem : Notifier, ISearchableItem, ISelectable, ISearchableItem2
	{
		#region Properties

		#region Fields

		/// <summary>
		/// Tri-state: null is the mixed value that UpdateParentSelectionState assigns to a subject
		/// whose available, selection-capable children disagree.
		/// </summary>
		private Nullable<bool> _isSelected = false;
		private bool _isSelectable = true;
		private bool _isAvailable = true;
		private ISchemaElement _data;
		private bool _hasSelection;
		private bool _hasCondition;
		private bool _hasHistory;
		private bool _isAMatch;
		private bool _isExpanded;
		private bool _isSelectedForConditions;
		private ObservableCollection<SchemaItem> _children = new ObservableCollection<SchemaItem>();
		#endregion

		/// <summary>
		/// Invoked by TriggerDelegateOnSelect with this node; the bool argument is true only for
		/// the call made directly by the IsSelected setter, and false for calls from the
		/// AddSelection cascade and from SetIsSelected.
		/// </summary>
		public delegate void OnSelection(SchemaItem schemaItem, bool select);
		public OnSelection onSelected;
		public OnSelection onUnselected;

		#region Constructors

		/// <summary>
		/// Private, so nodes are created only through Get, or through GetWithChildren, which also
		/// fills Children.
		/// </summary>
		private SchemaItem(ISchemaElement element, SchemaItem parent = null)
		{
			Data = element;
			Parent = parent;
		}
		#endregion

		#region Factory methods

		public static SchemaItem Get(ISchemaElement element, SchemaItem parent = null)
		{
			return new SchemaItem(element, parent);
		}

		/// <summary>
		/// LoadChildren runs after the constructor has set Data, because it decides what to load
		/// from IsSubject and IsItem, which read Data.
		/// </summary>
		public static SchemaItem GetWithChildren(ISchemaElement element, SchemaItem parent = null)
		{
			SchemaItem s = new SchemaItem(element, parent);
			s.LoadChildren();
			return s;
		}
		#endregion

		#region Public properties

		internal ISchemaElement Data
		{
			get
			{
				return _data;
			}
			// Also raises SchemaItemCode, because that property reads _data.Code directly.
			set
			{
				if (_data != value)
				{
					_data = value;
					OnPropertyChanged("Data");
					OnPropertyChanged("SchemaItemCode");
				}
			}
		}

		public string SchemaItemCode
		{
			get
			{
				return _data.Code;
			}
		}

		/// <summary>
		/// True when this element accepts selections itself or any descendant does, checked
		/// recursively through Children; for a node without children only Data counts.
		/// </summary>
		public bool CanApplySelection
		{
			get
			{
				return Data.CanApplySelections || Children.Any(c => c.CanApplySelection);
			}
		}

		/// <summary>
		/// Subjects never accept conditions or history, whatever their element reports.
		/// </summary>
		public bool CanApplyCondition
		{
			get
			{
				return !IsSubject && Data.CanApplyConditions;
			}
		}

		public bool CanApplyHistory
		{
			get
			{
				return !IsSubject && Data.CanApplyHistory;
			}
		}

		/// <summary>
		/// Unlike HasCondition and HasHistory, a change here is not propagated to ancestors.
		/// </summary>
		public bool HasSelection
		{
			get
			{
				return _hasSelection;
			}
			set
			{
				if (value != _hasSelection)
				{
					_hasSelection = value;
					OnPropertyChanged("HasSelection");
				}
			}
		}

		public bool HasCondition
		{
			get
			{
				return _hasCondition;
			}
			set
			{
				// An unchanged value returns early and ancestors are not walked; otherwise each
				// ancestor's flag is recomputed from its children.
				if (value == _hasCondition) return;

				_hasCondition = value;
				OnPropertyChanged("HasCondition");
				UpdateParentHasConditionState(Parent);
			}
		}

		public bool HasHistory
		{
			get
			{
				return _hasHistory;
			}
			set
			{
				if (value == _hasHistory) return;

				_hasHistory = value;
				OnPropertyChanged("HasHistory");

				UpdateParentHasHistoryState(Parent);
			}
		}

		public ObservableCollection<SchemaItem> Children
		{
			get { return _children; }
		}

		public bool HasChildren
		{
			get { return _children != null && _children.Count > 0; }
		}

		public bool IsAMatch
		{
			get
			{
				return _isAMatch;
			}
			// Unlike the other flags, this raises a change notification even when the value is
			// unchanged.
			set
			{
				_isAMatch = value;
				OnPropertyChanged("IsAMatch");
			}
		}

		public SchemaItem Parent { get; set; }

		public bool IsItem
		{
			get
			{
                return Data is IItem;
			}
		}

		public bool IsAttribute
		{
			get
			{
                return Data is IAttribute;
			}
		}

		public bool IsSubject
		{
			get
			{
                return Data is ISubject;
			}
		}

		/// <summary>
		/// Unavailable children are skipped when UpdateParentSelectionState computes a parent's
		/// state.
		/// </summary>
		public bool IsAvailable
		{
			get
			{
				return _isAvailable;
			}
			set
			{
				if (_isAvailable == value)
				{
					return;
				}

				_isAvailable = value;
				OnPropertyChanged("IsAvailable");
			}
		}

		public bool IsRetailPrice
		{
			get
			{
                return Data.SchemaType == Core.Api.Interface.SchemaType.ValueRetailPrice;
			}
		}

		public bool IsBasePrice
		{
			get
			{
                return Data.SchemaType == Core.Api.Interface.SchemaType.ValueBasePrice;
			}
		}

		public bool IsWholesalePrice
		{
			get
			{
                return Data.SchemaType == Core.Api.Interface.SchemaType.ValueWholesalePrice;
			}
		}

		/// <summary>
		/// The as-cast runs only after IsAttribute has confirmed that Data is an IAttribute,
		/// because &amp;&amp; short-circuits, so it cannot yield null here.
		/// </summary>
		public bool IsAttributeAnd_MyParentAnItem
		{
			get
			{
                return IsAttribute && ((Data as IAttribute).Parent is IItem);
			}
		}

		#region Selection states
		public Nullable<bool> IsSelected
		{
			get { return _isSelected; }
			// Order: mark the busy state, ignore an unchanged value, force non-selectable nodes to
			// false, cascade through AddSelection, recompute the ancestors, then fire this node's
			// delegate with select set to true.
			set  
			{
				EVVOTIA.V5.Shared.UI.Styles.UtiHelper.UiServices.SetBusyState();

                if (_isSelected == value)
                {
                    return;
                }

				// A non-selectable node silently stays false, with no notification, no cascade and
				// no delegate.
				if (!IsSelectable)
				{
					_isSelected = false;
					return;
				}

                // raise is false for subjects, so selecting a subject fires no cascade delegates
                // for itself or any descendant; only the final call below fires, for the subject
                // alone.
                AddSelection(value, !IsSubject);

                UpdateParentSelectionState(Parent);

                // A null value fires nothing; otherwise the delegate gets the state AddSelection
                // has just stored, which equals value.
                if (value != null)
                {
                    TriggerDelegateOnSelect(_isSelected != false, true);
                }
			}
		}

        /// <summary>
        /// For subjects and items this walks three levels down: great-grandchildren go through the
        /// full IsSelected setter, with its ancestor updates and delegates, while grandchildren and
        /// children recurse through AddSelection. For other nodes only deselection cascades, so
        /// selecting an attribute leaves its children untouched. A null value cascades nothing and
        /// only stores null.
        /// </summary>
        private void AddSelection(bool? value, bool raise)
        {
            if (value != null)
            {
                if (raise)
                {
                    TriggerDelegateOnSelect((bool) value, false);
                }
                
                if (IsSubject || IsItem)
                {
                    Children.ToList<SchemaItem>().ForEach(child =>
                    {
                        child.Children.ToList<SchemaItem>().ForEach(grandChild =>
                        {
                            grandChild
                                .Children.ToList<SchemaItem>()
                                .ForEach(grandGrandChild =>
                                {
                                    grandGrandChild.IsSelected = value;
                                });
                            grandChild.AddSelection(value, raise);
                        });

                        child.AddSelection(value, raise);
                    });
                }
                else
                {
                    if (value == false)
                    {
                        Children.ToList<SchemaItem>().ForEach(child =>
                        {
                            child.AddSelection(value, raise);
                        });
                    }
                }
            }

            // Stored after the cascade, so descendants are updated before this node raises
            // IsSelected.
            _isSelected = value;
            OnPropertyChanged("IsSelected");
        }
        #endregion

        /// <summary>
        /// Only the IsSelected setter checks this flag; SetIsSelected and
        /// SetIsSelectedAndUpdateParents write the value regardless.
        /// </summary>
        public bool IsSelectable
		{
			get
			{
				return _isSelectable;
			}
			set
			{
				_isSelectable = value;
				OnPropertyChanged("IsSelectable");
			}
		}

		public bool IsSelectedForConditions
		{
			get
			{
				return _isSelectedForConditions;
			}
			set
			{
				_isSelectedForConditions = value;
				OnPropertyChanged("IsSelectedForConditions");
			}
		}

		public bool CanExpand
		{
			get
			{
				return Children.Count > 0;
			}
		}

		public bool IsExpanded
		{
			get
			{
				// Reads false whenever there are no children, whatever value was stored.
				if (!CanExpand) return false;
				return _isExpanded;
			}
			set
			{
				// Collapsing leaves IsSelectedForConditions as it was.
				_isExpanded = value;
				// We set it to be on if it gets expanded
				if (value == true)
				{
					IsSelectedForConditions = true;
				}
				OnPropertyChanged("IsExpanded");
			}
		}
		#endregion

		#endregion

		#region Methods

		/// <summary>
		/// Will change the value of the property without updating the parents.
		/// </summary>
		public void SetIsSelected(bool valueToSet, bool triggerDelegates = true)
		{
			// Children are not touched either; when triggerDelegates is true, the matching
			// delegate fires with select set to false.
			_isSelected = valueToSet;
			OnPropertyChanged("IsSelected");

			if (triggerDelegates) TriggerDelegateOnSelect(valueToSet, false);
		}

		/// <summary>
		/// Sets only this node, with no cascade to children and no delegates, then recomputes the
		/// ancestors.
		/// </summary>
		public void SetIsSelectedAndUpdateParents(bool valueToSet)
		{
			_isSelected = valueToSet;
			OnPropertyChanged("IsSelected");

			UpdateParentSelectionState(Parent);
		}

		private void TriggerDelegateOnSelect(bool valueToSet, bool select)
		{
			if (valueToSet)
			{
				if (onSelected != null)
				{
					onSelected(this, select);
				}
			}
			else
			{
				if (onUnselected != null)
				{
					onUnselected(this, select);
				}
			}
		}

		/// <summary>
		/// Walks from the given parent to the root, raising IsSelected on each ancestor before
		/// moving on to the next one up.
		/// </summary>
		private void UpdateParentSelectionState(SchemaItem parent)
		{
			// If we've no more parents then we return
			if (parent == null)
			{
				return;
			}

			// First update me
			if (!parent.IsSubject)
			{
				// A non-subject ancestor only ever moves to true: once any available,
				// selection-capable child is selected, a false or null parent becomes true, and
				// nothing here clears it.
				if (parent._isSelected == false || parent._isSelected == null)
				{
					if (parent.Children.Where(child => child.IsAvailable && child.CanApplySelection).Any(c => c.IsSelected.HasValue && c.IsSelected.Value))
					{
						parent._isSelected = true;
					}
				}
			}
			else
			{
				if (parent.Children != null && parent.Children.Count > 0)
				{
					// Counts only available, selection-capable children. For example, children
					// true, false and an unavailable false give null, while true plus an
					// unavailable false gives true. If no child passes the filter, All holds
					// vacuously and the subject becomes true.
					if (parent.Children.Where(child => child.IsAvailable && child.CanApplySelection).All(c => c.IsSelected.HasValue && c.IsSelected.Value))
					{
						parent._isSelected = true;
					}
					else if (parent.Children.Where(child => child.IsAvailable && child.CanApplySelection).All(c => c.IsSelected.HasValue && !c.IsSelected.Value))
					{
						parent._isSelected = false;
					}
					else
					{
						parent._isSelected = null;
					}
				}
			}

			parent.OnPropertyChanged("IsSelected");

			// Now update my parents
			UpdateParentSelectionState(parent.Parent);
		}

		/// <summary>
		/// Writes the field rather than the setter, so no second walk starts; unlike selection, a
		/// cleared flag also clears upward when no child still has a condition.
		/// </summary>
		private void UpdateParentHasConditionState(SchemaItem parent)
		{
			if (parent == null) return;

			if (parent.Children != null && parent.Children.Count > 0)
			{
				parent._hasCondition = parent.Children.Any(child => child.HasCondition);
                parent.OnPropertyChanged("HasCondition");
			}

			UpdateParentHasConditionState(parent.Parent);
		}

		/// <summary>
		/// Same upward walk as for conditions, applied to history.
		/// </summary>
		private void UpdateParentHasHistoryState(SchemaItem parent)
		{
			if (parent == null) return;

			if (parent.Children != null && parent.Children.Count > 0)
			{
				parent._hasHistory = parent.Children.Any(child => child.HasHistory);
                parent.OnPropertyChanged("HasHistory");
            }

			UpdateParentHasHistoryState(parent.Parent);
		}

        /// <summary>
        /// Any element that is neither a subject nor an item keeps the empty collection. Children
        /// is replaced rather than filled, so a reference taken before this call still points to
        /// the old empty collection.
        /// </summary>
        private void LoadChildren()
        {
            if (IsSubject)
            {
                List<SchemaItem> children = (Data as ISubject).AllItemsAttributes.Select(s => SchemaItem.GetWithChildren(s, this)).ToList();


                // Only the first child whose schema type is ItemPrice is moved, to index 0.
                var priceItem = children.FirstOrDefault(i => i.Data.SchemaType == Core.Api.Interface.SchemaType.ItemPrice);
                if (priceItem != null)
                {
                    children.MoveBy(priceItem, 0);
                }

                _children = new ObservableCollection<SchemaItem>(children);
            }
            else if (IsItem)
            {
                List<SchemaItem> children = (Data as IItem).Attributes.Select(s => SchemaItem.Get(s, this)).ToList();

                // Each price attribute is passed to MoveBy with index 0, wholesale first and
                // retail last; if MoveBy places the item at that index, a list holding all three
                // starts retail, base, wholesale.
                SchemaItem schemaItem = children.FirstOrDefault(i => i.IsWholesalePrice);
                if (schemaItem != null)
                {
                    children.MoveBy(schemaItem, 0);
                }

                schemaItem = children.FirstOrDefault(i => i.IsBasePrice);
                if (schemaItem != null)
                {
                    children.MoveBy(schemaItem, 0);
                }

                schemaItem = children.FirstOrDefault(i => i.IsRetailPrice);
                if (schemaItem != null)
                {
                    children.MoveBy(schemaItem, 0);
                }

                _children = new ObservableCollection<SchemaItem>(children);
            }
        }

		/// <summary>
		/// Accepts another SchemaItem or a bare ISchemaElement, so a node compares equal to the
		/// element it wraps; anything else, including null, is unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is SchemaItem)
			{
				return this.InnerEquals((obj as SchemaItem).Data);
			}
			else
				if (obj is ISchemaElement)
				{

					return this.InnerEquals(obj as ISchemaElement);

				}
				else
				{
					return false;
				}
		}

        /// <summary>
        /// Equal when Id and Code match and either neither element has a parent or both parents
        /// share an Id; if only one parent is missing, they are unequal. For example, two
        /// attributes with the same Id and Code under items with different Ids are unequal.
        /// </summary>
        private bool InnerEquals(ISchemaElement compareTo)
        {
            if (Data.Id.Equals(compareTo.Id) && Data.Code.Equals(compareTo.Code))
            {
                if (Data.Parent != null || compareTo.Parent != null)
                {
                    if (Data.Parent != null && compareTo.Parent != null)
                    {
                        return Data.Parent.Id.Equals(compareTo.Parent.Id);
                    }
                    else
                        return false;
                }
                else
                    return true;
            }
            return false;
        }

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Returns null rather than an empty sequence for subjects and for any other element that
		/// is neither an item nor an attribute.
		/// </summary>
		internal IEnumerable<EVVOTIA.V5.Core.Api.Interface.IHistoryValue> GetHistoryValues()
		{
            if (IsItem)
            {
                return (Data as IItem).History;

            }
            else 
            if (this.IsAttribute)
            {
                return (Data as IAttribute).History;
            }
            return null;
		}

		public override string ToString()
		{
			if (Data == null)
			{
				return "SchemaItem No Data...";
			}
			return string.Format("Schema Item: {0} - {1}", this.Data.Code, this.Data.Description);
		}

		#region ISearchableItem

		protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Case-insensitive substring test on the code under the current culture; an empty search
		/// matches every item, since IndexOf then returns 0, and a null search throws.
		/// </summary>
		public bool Match(string search)
		{
			return this.SchemaItemCode.IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0;
		}

		#endregion


        #endregion
    }
}
