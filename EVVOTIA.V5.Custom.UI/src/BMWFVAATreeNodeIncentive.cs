/*
 * Models one node of a tri-state checkbox tree for data binding, where IsChecked is true, false or
 * null and each node keeps BindingLists of its children and of the nodes above it. Setting
 * IsChecked raises PropertyChanged. Then, only on a node that has a handler and whose Id equals
 * CheckBoxId.checkBoxId, the state spreads to every descendant and the nodes above are recomputed
 * up to the root. Cascaded writes go through the IsChecked setter, so each one raises its own
 * notification.
 */
using System;
using System.ComponentModel;

namespace EVVOTIA.V5.Custom.UI
{
    public class BMWFVAATreeNodeIncentive : INotifyPropertyChanged
    {
        private string _Name;
        private bool _IsbFound;
        private bool? _IsChecked;
        private int _Id;
        /// <summary>
        /// A node is a root when parent is empty and a leaf when children is empty. Both lists must
        /// be non-null before IsChecked is set on a node whose cascade runs, because their Count is
        /// read without a check.
        /// </summary>
        private BindingList<BMWFVAATreeNodeIncentive> _children;
        private BindingList<BMWFVAATreeNodeIncentive> _parent;

        #region
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info)
        {
            // The cascade sits inside the handler check, so a node with no PropertyChanged handler
            // updates nothing around it.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
                int countCheck = 0;

                // Only IsChecked changes cascade; setting Name, Id or the lists only notifies.
                if (info == "IsChecked")
                {
                    // When node 51208 turns false (not null), every sibling with Id 48002 that is
                    // true is set to false. In the branch below, turning 48002 on sets every
                    // sibling with Id 51208 that is false to true.
                    if (this.Id == CheckBoxId.checkBoxId && this.Id == 51208)
                    {
                        var valueId = this.IsChecked;
                        if (valueId == false && valueId != null)
                        {
                            CheckedTreeSibling(this.parent, 48002, true);
                        }

                    }
                    else if (this.Id == CheckBoxId.checkBoxId && this.Id == 48002)
                    {
                        var valueID = this.IsChecked;
                        if (valueID == true && valueID != null)
                        {
                            CheckedTreeSibling(this.parent, 51208, false);
                        }
                    }
                    // A root with children pushes its state, null included, to every descendant.
                    if (this.Id == CheckBoxId.checkBoxId && this.parent.Count == 0 && this.children.Count != 0)
                    {
                        CheckedTreeParent(this.children, this.IsChecked);
                    }
                    // A middle node pushes its state down first and then recomputes its parents,
                    // so the parents' counts see the updated subtree.
                    if (this.Id == CheckBoxId.checkBoxId && this.parent.Count > 0 && this.children.Count > 0)
                    {
                        CheckedTreeChildMiddle(this.parent, this.children, IsChecked);
                    }
                    // A leaf only recomputes the nodes above it.
                    if (this.Id==CheckBoxId.checkBoxId&& this.parent.Count > 0 && this.children.Count == 0)
                    {
                        CheckedTreeChild(this.parent, countCheck);
                    }
                }
            }
          }
        #endregion



        #region get and set data
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                NotifyPropertyChanged("Name");
            }
        }
        public bool IsbFound
        {
            get { return _IsbFound; }
            set
            {
                _IsbFound = value;
                NotifyPropertyChanged("IsbFound");
            }
        }
        public bool? IsChecked
        {
            get{ return _IsChecked;}
            set
            {
                _IsChecked= value;
                NotifyPropertyChanged("IsChecked");
            }
        }
        public int Id
        {
            get {return _Id;}
            set
            {
                _Id = value;
                NotifyPropertyChanged("Id");
            }
        }
        public BindingList<BMWFVAATreeNodeIncentive> children
        {
            get { return _children; }
            set
            {
                _children = value;
                NotifyPropertyChanged("children");
            }
        }
        public BindingList<BMWFVAATreeNodeIncentive> parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                NotifyPropertyChanged("parent");
            }
        }
        #endregion
        #region
        private void CheckedTreeChildMiddle(BindingList<BMWFVAATreeNodeIncentive> itemsParent, BindingList<BMWFVAATreeNodeIncentive> itemsChild ,bool? isChecked)
        {
            int countCheck = 0;
            CheckedTreeParent(itemsChild, isChecked);
            CheckedTreeChild(itemsParent, countCheck);
        }
        /// <summary>
        /// Writes one state depth-first to every node below. Each write raises that node's
        /// notification.
        /// </summary>
        private void CheckedTreeParent(BindingList<BMWFVAATreeNodeIncentive> items, bool? isChecked)
        {
            foreach (var item in items)
            {
                item.IsChecked = isChecked;
                if (item._children.Count != 0)
                {
                    CheckedTreeParent(item.children, isChecked);
                }
            }       
        }
        /// <summary>
        /// For each node in items, this counts the children that are true or null. No matches gives
        /// false. All matching with at least one null gives null. All true gives true. A partial
        /// count gives false on a root and true elsewhere. For example, a single non-root parent
        /// with two true children and one false child gets a count of 2 and becomes true; if
        /// instead one of three matching children is null, it becomes null. It then recurses into
        /// that node's own parent list with the count reset to 0.
        /// </summary>
        private void CheckedTreeChild(BindingList<BMWFVAATreeNodeIncentive> items,int countCheck)
        {
            bool bCheckParent = false;
            foreach (var parentItmes in items)
            {
                foreach (var itemsChild in parentItmes.children)
                {
                    if (itemsChild.IsChecked == true||itemsChild.IsChecked==null)
                    {
                        countCheck++;
                        if (itemsChild.IsChecked == null)
                        {
                            bCheckParent = true;
                        }
                    }
                }
                if (countCheck != parentItmes.children.Count & countCheck != 0)
                {
                    if (parentItmes.parent.Count == 0)
                    {
                        parentItmes.IsChecked = false;

                    }
                    else
                    {
                        parentItmes.IsChecked = true;

                    }
                }
                if (countCheck == 0)
                {
                    parentItmes.IsChecked = false;
                }
                else if (countCheck == parentItmes.children.Count & bCheckParent != false)
                {
                    parentItmes.IsChecked = null;
                }
                else if (countCheck == parentItmes.children.Count && bCheckParent == false)
                {
                    parentItmes.IsChecked = true;
                }
                if (parentItmes.parent.Count != 0)
                {
                    CheckedTreeChild(parentItmes.parent, 0);
                }
            }
        }
        /// <summary>
        /// Only direct children of the nodes in the list are examined. A match is flipped only when
        /// its state equals ischecked, so a null match is left alone.
        /// </summary>
        private void CheckedTreeSibling(BindingList<BMWFVAATreeNodeIncentive> parent,int Id,bool ischecked)
        {
            foreach (var itemParent in parent)
            {
                foreach (var itemsChild in itemParent.children)
                {
                    if (itemsChild.Id == Id )
                    {
                        if (itemsChild.IsChecked == ischecked ) 
                        {
                            itemsChild.IsChecked = !ischecked;
                        }
                    }
                }
            }
        
        }
        #endregion
    }

}
