using System.Linq;
using EVVOTIA.V5.V5Monitor.Shared;
using EVVOTIA.V5.V5Monitor.Shared.UI;
using EVVOTIA.V5.V5Monitor.UI.Properties;
using Xunit;

namespace EVVOTIA.V5.V5Monitor.UI.Tests
{
    /// <summary>
    /// The tray's jobs that run without WPF, against the running service: its subscription with the
    /// status icon, the balloons and the e-mail consent.
    /// </summary>
    [Collection("V5 Monitor tray")]
    public class TrayTests
    {
        private readonly MonitorTray _tray;

        public TrayTests(MonitorTray tray)
        {
            _tray = tray;
        }

        [Fact]
        public void StatusIconFollowsTheUsersImportantNotifications()
        {
            Assert.Same(Resources.v5green16, _tray.TrayIcon.Icon);

            // The licence refused: the service tells its subscriber the status is red.
            Assert.True(Client.SendWCF(61036, new object[] { "4700" }, NotificationType.Error, NotificationSource.Licence, "", 4700));
            Assert.True(MonitorTray.Eventually(() => _tray.TrayIcon.Icon == Resources.v5red16));
            Assert.Equal(61036, _tray.Context.importantMessages.Single().MessageId);
            Assert.Equal("V5 Monitor: 1 important notification", _tray.TrayIcon.Text);

            // Valid again: green, no important notification left.
            Assert.True(Client.SendWCF(61035, new object[] { "4700" }, NotificationType.Info, NotificationSource.Licence, "", 4700));
            Assert.True(MonitorTray.Eventually(() => _tray.TrayIcon.Icon == Resources.v5green16));
            Assert.Empty(_tray.Context.importantMessages);
            Assert.Equal("V5 Monitor", _tray.TrayIcon.Text);
        }

        [Fact]
        public void BalloonsShowOnlyTheSourcesWhosePopupIsOn()
        {
            // The service's settings: popups on for Data Update, off for quick updates.
            Assert.True(Client.SendWCF(61045, new object[] { "QU" }, NotificationType.Warning, NotificationSource.QuickUpdate, "QU", 4700));
            Assert.True(Client.SendWCF(61045, new object[] { "DU" }, NotificationType.Warning, NotificationSource.DataUpdate, "DU", 4700));

            string shown = new NotificationItem(new Notification { MessageId = 61045, Parameters = new object[] { "DU" } }).Message;
            Assert.True(MonitorTray.Eventually(() => _tray.TrayIcon.BalloonTipText == shown));
            System.Threading.Thread.Sleep(1000);
            Assert.Equal(shown, _tray.TrayIcon.BalloonTipText);
            Assert.Equal(System.Windows.Forms.ToolTipIcon.Warning, _tray.TrayIcon.BalloonTipIcon);
        }

        [Fact]
        public void BalloonIsTitledWithTheSourcesFirstName()
        {
            Assert.True(Client.SendWCF(61045, new object[] { "Title" }, NotificationType.Warning, NotificationSource.DataUpdate, "Title", 4700));

            string shown = new NotificationItem(new Notification { MessageId = 61045, Parameters = new object[] { "Title" } }).Message;
            MonitorTray.Eventually(() => _tray.TrayIcon.BalloonTipText == shown && _tray.TrayIcon.BalloonTipTitle == "DataUpdate");
            Assert.Equal(shown, _tray.TrayIcon.BalloonTipText);
            Assert.Equal("DataUpdate", _tray.TrayIcon.BalloonTipTitle);
        }

        [Fact]
        public void TrayConnectingLateLoadsTheNotificationsAndTheServerSettings()
        {
            Assert.True(Client.SendWCF(61046, null, NotificationType.Info, NotificationSource.Licence, "", 4700));
            // As a tray that found no service at its start: not subscribed, default settings, no list.
            _tray.Run("StopListen");
            _tray.Settings = new V5MonitorConfiguration();
            _tray.Notifications.Dispose();

            // Its keep-alive tick connects it.
            _tray.Run("ConnectToV5MonitorService");

            Assert.True(_tray.Settings.PopupDataUpdateNotification);
            Assert.Contains(_tray.Notifications.Notifications, n => n.MessageID == 61046);
        }

        [Fact]
        public void CancelInTheSettingsLeavesTheTraysSettings()
        {
            // As the settings window's menu item makes it.
            var settings = new ViewModel.SettingsViewModel(_tray.Settings);
            settings.Settings.PopupDataUpdateNotification = false;

            settings.CancelCommand.Execute(null);

            Assert.True(_tray.Settings.PopupDataUpdateNotification);
        }

        [Fact]
        public void EmailConsentIsAskedFirstThenKeptByTheService()
        {
            // Not answered yet: the tray asks with its first-time dialog.
            Assert.Null(_tray.Context.GetNotificationConsentSetting());

            _tray.Context.SetNotificationConsentSetting(true);

            Assert.True(_tray.Context.GetNotificationConsentSetting());
        }
    }
}
