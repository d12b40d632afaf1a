/*
 * A tree node that raises property change notifications and keeps check states consistent across a
 * tree. Each node holds its children list and a parent list; a root has an empty parent list. When
 * IsChecked changes on the node whose Id equals SelrozoNACheckBoxId.checkBoxId, the new state is
 * pushed down to every descendant and ancestors are recomputed from their children's states. Nodes
 * changed during this spreading also raise notifications, but spread nothing further unless their
 * Id also equals checkBoxId.
 */
using System.ComponentModel;

using EVVOTIA.V5.Shared.UI.BaseVM;

namespace EVVOTIA.V5.Custom.UI
{
    public class SelrozoNATreeNodeIncentive : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string info)
        {
            // Spreading runs only when a handler is attached, and only for the node whose Id
            // equals SelrozoNACheckBoxId.checkBoxId.
            if (PropertyChanged != null)
            {
                // Listeners are notified before any spreading, so they see this node's new value
                // while the rest of the tree still holds old states.
                PropertyChanged(this, new PropertyChangedEventArgs(info));
                // Running tally of true or indeterminate children, handed to CheckedTreeChild at
                // zero.
                int countCheck = 0;
                if (info == "IsChecked")
                {
                    // The nodes with Ids 51208 and 48002 are linked through the children of this
                    // node's parents. Unchecking 51208 unchecks a checked 48002, and checking
                    // 48002 checks an unchecked 51208.
                    if (this.Id == SelrozoNACheckBoxId.checkBoxId && this.Id == 51208)
                    {
                        if (this.IsChecked == false && this.IsChecked != null)
                            this.CheckedTreeSibling(parent, 48002, true);
                    }
                    else if (this.Id == SelrozoNACheckBoxId.checkBoxId && this.Id == 48002)
                    {
                        if (this.IsChecked == true)
                            this.CheckedTreeSibling(parent, 51208, false);
                    }

                    // A root with children copies its state, including null, to every descendant.
                    if (this.Id == SelrozoNACheckBoxId.checkBoxId && this.parent.Count == 0 && this.children.Count != 0)
                    {
                        this.CheckedTreeParent(children, this.IsChecked);
                    }

                    // A middle node first pushes its state down, then has its ancestors
                    // recomputed.
                    if (this.Id == SelrozoNACheckBoxId.checkBoxId && this.parent.Count > 0 && this.children.Count > 0)
                    {
                        this.CheckedTreeChildMiddle(this.parent, this.children,this.IsChecked);
                    }

                    // A leaf changes no descendants and only has its ancestors recomputed.
                    if (this.Id == SelrozoNACheckBoxId.checkBoxId && this.parent.Count > 0 && this.children.Count == 0)
                    {
                        this.CheckedTreeChild(this.parent, countCheck);
                    }
                }
            }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                NotifyPropertyChanged("Name");
            }
        }

        private bool _IsbFound;
        public bool IsbFound
        {
            get { return _IsbFound; }
            set
            {
                _IsbFound = value;
                NotifyPropertyChanged("IsbFound");
            }
        }

        private bool? _IsChecked;
        public bool? IsChecked
        {
            get { return _IsChecked; }
            set
            {
                _IsChecked = value;
                NotifyPropertyChanged("IsChecked");
            }
        }

        private int _Id;
        public int Id
        {
            get { return _Id; }
            set
            {
                _Id = value;
                NotifyPropertyChanged("Id");
            }
        }

        private BindingList<SelrozoNATreeNodeIncentive> _children;
        public BindingList<SelrozoNATreeNodeIncentive> children
        {
            get { return _children; }
            set
            {
                _children = value;
                NotifyPropertyChanged("children");
            }
        }

        private BindingList<SelrozoNATreeNodeIncentive> _parent;
        public BindingList<SelrozoNATreeNodeIncentive> parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                NotifyPropertyChanged("parent");
            }
        }


        /// <summary>
        /// Descendants are set first, then the parents are recounted. Each parent's tally already
        /// includes this node's new state.
        /// </summary>
        private void CheckedTreeChildMiddle(BindingList<SelrozoNATreeNodeIncentive> itemsParent, BindingList<SelrozoNATreeNodeIncentive> itemsChild, bool? isChecked)
        {
            int countCheck = 0;
            CheckedTreeParent(itemsChild, isChecked);
            CheckedTreeChild(itemsParent, countCheck);
        }
        /// <summary>
        /// Process child tree and change there IsChecked value.
        /// </summary>
        /// <param name="items">this are the items.</param>
        /// <param name="isChecked">checked status.</param>
        private void CheckedTreeParent(BindingList<SelrozoNATreeNodeIncentive> items, bool? isChecked)
        {
            // Each node is assigned before its own children are visited. Every assignment goes
            // through the IsChecked setter and raises that node's notification.
            foreach (var item in items)
            {
                item.IsChecked = isChecked;
                if (item._children.Count != 0)
                {
                    this.CheckedTreeParent(item.children, isChecked);
                }
            }
        }

        /// <summary>
        /// Process parent of the tree and change there IsChecked values.
        /// </summary>
        /// <param name="items">this are the items.</param>
        /// <param name="countCheck">number of checked or indeterminate children.</param>
        private void CheckedTreeChild(BindingList<SelrozoNATreeNodeIncentive> items, int countCheck)
        {
            // Derives each parent's state from its children. With the tally starting at 0 and
            // three children true, false and null, the tally is 2 of 3. That is a partial result,
            // so a root becomes false and a non-root becomes true. With true, null, null the tally
            // is 3 of 3 with a null, giving null. All true gives true, and none counted gives
            // false.
            bool isNull = false;
            foreach (var item in items)
            {
                foreach (var item2 in item.children)
                {
                    // Only children that are false are skipped, so true and null both count toward
                    // the tally.
                    if (item2.IsChecked != true && item2.IsChecked != null)
                    {
                        continue;
                    }
                    countCheck = countCheck + 1;
                    if (item2.IsChecked == null)
                        isNull = true;
                }
                if (countCheck != item.children.Count && countCheck != 0)
                {
                    if (item.parent.Count == 0)
                        item.IsChecked = false;
                    else
                        item.IsChecked = true;
                }
                else if (countCheck == 0)
                {
                    item.IsChecked = false;
                }
                else if (countCheck == item.children.Count && isNull != false)
                {
                    item.IsChecked = null;
                }
                else if (countCheck == item.children.Count && isNull == false)
                {
                    item.IsChecked = true;
                }

                if (item.parent.Count != 0)
                {
                    // Walks one level higher with a fresh tally of 0, so the change spreads up to
                    // the roots.
                    this.CheckedTreeChild(item.parent, 0);
                }
            }
        }

        /// <summary>
        /// Looks at the children of each node in the given list. A child is flipped only when its
        /// Id matches and its state equals ischecked. Children whose state is null are left
        /// unchanged.
        /// </summary>
        private void CheckedTreeSibling(BindingList<SelrozoNATreeNodeIncentive> parent, int Id, bool ischecked)
        {
            foreach (var item in parent)
            {
                foreach (var item2 in item.children)
                {
                    if (item2.Id == Id && item2.IsChecked == ischecked && item2.IsChecked != null)
                    {
                        item2.IsChecked = !ischecked;
                    }
                }
            }
        }

    }
}
