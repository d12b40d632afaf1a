/*
 * Wraps a shared DatabaseUserDataItem for list and grid binding: Name, Description and
 * SubjectGroup read through to the wrapped item, while IsSelected and IsSelectable carry selection
 * state with change notification. The constructor is private, so instances come only from Get.
 * Each starts with an empty Data dictionary that other code fills with per-column values.
 */
using System;
using System.Collections.Generic;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

namespace EVVOTIA.V5.DataUpdate.UI.ViewModel
{
    public class DatabaseUserDataItem : Notifier, ISelectable
    {
        #region fields

        private Shared.DatabaseUserDataItem _userDataItem;
        /// <summary>
        /// Nullable, so selection has three values, true, false or null; it starts false.
        /// </summary>
        private bool? _isSelected = false;
        private bool _isSelectable = true;

        #endregion

        #region properties

        public Shared.DatabaseUserDataItem UserDataItem
        {
            get { return _userDataItem; }
            // The setter raises no notification, so bindings on Name, Description and SubjectGroup
            // are not refreshed when the item is replaced.
            set { _userDataItem = value; }
        }

        public Nullable<bool> IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public bool IsSelectable
        {
            get { return _isSelectable; }
            set { _isSelectable = value; OnPropertyChanged("IsSelectable"); }
        }

        public string Name
        {
            get { return UserDataItem.Name; }
        }

        public string Description
        {
            get
            {
                // A null, blank or whitespace description falls back to Name.
                if(!string.IsNullOrEmpty((UserDataItem.Description ?? string.Empty).Trim()))
                    return UserDataItem.Description;

                return Name;
            }
        }

        public string SubjectGroup
        {
            get { return UserDataItem.SubjectGroup; }
        }

        /// <summary>
        /// Only the constructor assigns it, so each wrapper keeps one dictionary, keyed by strings,
        /// for its lifetime.
        /// </summary>
        public Dictionary<string, object> Data { get; private set; }

        #endregion

        #region constructors

        private DatabaseUserDataItem()
        {
            Data = new Dictionary<string, object>();
        }

        #endregion

        #region methods

        public static EVVOTIA.V5.DataUpdate.UI.ViewModel.DatabaseUserDataItem Get(EVVOTIA.V5.DataUpdate.Shared.DatabaseUserDataItem userDataItem)
        {
            // Sets the private field through an object initializer; a null argument is stored as
            // is and makes Name and the other read-through properties throw
            // NullReferenceException.
            return new EVVOTIA.V5.DataUpdate.UI.ViewModel.DatabaseUserDataItem() { _userDataItem = userDataItem };
        }

        #endregion
    }
}
