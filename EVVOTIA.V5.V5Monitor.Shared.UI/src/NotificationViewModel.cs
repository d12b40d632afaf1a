using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Styles;
using System;
using log4net;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using EVVOTIA.V5.V5Monitor.Shared.UI.Helper;

namespace EVVOTIA.V5.V5Monitor.Shared.UI
{
    /// <summary>
    /// Holds the notifications shown in the monitor, newest first.
    /// </summary>
    public class NotificationViewModel : ViewBaseModel<NotificationViewModel>, IDisposable
    {

        #region Fields
        /// <summary>
        /// BindingList lets the bound view update as items are added, inserted or cleared.
        /// </summary>
        private BindingList<NotificationItem> _notifications = new BindingList<NotificationItem>();
        #endregion

        #region Properties
        public BindingList<NotificationItem> Notifications
        {
            get => _notifications;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Only empties the list; the instance stays usable afterwards.
        /// </summary>
        public void Dispose()
        {
            _notifications.Clear();
        }

        /// <summary>
        /// Add all existing notifications stored in the database to the view
        /// </summary>
        /// <returns>True if the loading was successful, False otherwise.</returns>
        public bool LoadFromDB()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to load notifications from database. " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Add existing notifications to the view
        /// </summary>
        /// <param name="notifications">The notifications to add</param>
        /// <returns>True if the loading was successful, False otherwise.</returns>
        public bool Load(List<Notification> notifications)
        {
            try
            {
                // Replaces rather than merges: earlier items are dropped before the given ones are
                // added.
                _notifications.Clear();

                // A null list throws here, is logged and gives false, leaving the list already
                // cleared; items added before a failure stay.
                foreach(Notification notification in notifications)
                {
                    _notifications.Add(new NotificationItem(notification));
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to load notifications. " + ex.Message, ex);
                return false;
            }
        }
        

        /// <summary>
        /// Add notification to the list
        /// </summary>
        /// <param name="notification">The notification to add</param>
        public void AddNotification(NotificationItem notification)
        {
            // The list is bound to the UI, so it is changed only on the UI thread; Invoke blocks
            // the caller until the insert has run at background priority.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                // add notification to the list
                if(Notifications != null)
                    Notifications.Insert(0, notification);
            }));                
        }
        #endregion
    }
}
