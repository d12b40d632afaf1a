/*
 * Sends notifications into the shared monitor service three ways: through the WCF client, the
 * duplex subscriber contract and the raw TCP listener. It then checks what comes back: the order,
 * the status level, hidden repeats, filtering, callbacks and relaying. Note builds each
 * notification with licence 4700 and this machine by default, and each test adjusts it; most tests
 * use a user name of their own, so their queries see only their own notifications. Subscriber
 * tests pass a Callback whose events the test waits on, and Dispose aborts the channels a test
 * opened through the fixture.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using EVVOTIA.V5.V5Monitor.Shared;
using Xunit;

namespace EVVOTIA.V5.V5Monitor.Service.Tests
{
    /// <summary>
    /// Notifications in and out of the service: the client's sends, the listener, the status rules,
    /// repeat suppression, filtering, subscribers and relayed notifications.
    /// </summary>
    [Collection("V5 Monitor service")]
    public class NotificationTests : IDisposable
    {
        private readonly MonitorService _service;

        public NotificationTests(MonitorService service)
        {
            _service = service;
        }

        public void Dispose()
        {
            _service.CloseChannels();
        }

        /// <summary>
        /// Parameters is null rather than an empty array when none are given, and Computer falls
        /// back to this machine's name when it is null.
        /// </summary>
        internal static Notification Note(int messageId, NotificationType type, string user, string computer = null, params object[] parameters)
        {
            return new Notification
            {
                MessageId = messageId,
                Type = type,
                Sender = NotificationSource.Licence,
                User = user,
                Computer = computer ?? Environment.MachineName,
                Licence = "4700",
                Parameters = parameters.Length == 0 ? null : parameters
            };
        }

        [Fact]
        public void NotificationsSentOverWcfAndTheListenerAreReadBackNewestFirst()
        {
            // Both sends use licence 4701, so the query below picks out just these two among the
            // shared service's notifications.
            Assert.True(Client.Send(61045, new object[] { "Cars_Current_UK" }, NotificationType.Error, NotificationSource.Product, "Cars_Current_UK", 4701));
            Assert.True(Client.SendWCF(61046, null, NotificationType.Info, NotificationSource.V5AddIn, "", 4701));

            var sent = Client.GetNotification("127.0.0.1", _service.Port).Where(n => n.Licence == "4701").ToList();

            // Newest first: 61046, sent second, is listed before 61045.
            Assert.Equal(new[] { 61046, 61045 }, sent.Select(n => n.MessageId));
            // Though sent from two different sources, both come back with sender AddIn.
            Assert.All(sent, n => Assert.Equal(NotificationSource.AddIn, n.Sender));
            Assert.Equal(NotificationType.Info, sent[0].Type);
            Assert.Equal(NotificationType.Error, sent[1].Type);
            Assert.Equal("Cars_Current_UK", sent[1].Parameters.Single());
        }

        [Fact]
        public void StatusIsTheHighestLevelOfTheUsersImportantNotifications()
        {
            const string user = "status-test";
            var monitor = _service.Monitor();
            SeverityLevel level;
            ImportantNotification[] important;

            // An error and a warning go out for the same user: the level is red, the higher of the
            // two, and both are listed as important in send order.
            monitor.SendNotification(Note(61036, NotificationType.Error, user, null, "4700"));
            monitor.SendNotification(Note(61138, NotificationType.Warning, user, null, "Project", 30));
            monitor.GetStatus(user, out level, out important);
            Assert.Equal(SeverityLevel.Red, level);
            Assert.Equal(new[] { 61036, 61138 }, important.Select(n => n.MessageId));
            // Trim allows for whitespace around the action text.
            Assert.Equal("Install a valid licence.", important[0].Actions.Value.Trim());

            // The licence is valid again (green clears it); an installed update stays, at green.
            monitor.SendNotification(Note(61035, NotificationType.Info, user, null, "4700"));
            // With 61036 gone the level falls to amber, and info 61142 is listed next to warning
            // 61138.
            monitor.SendNotification(Note(61142, NotificationType.Info, user, null, "Patch 1"));
            monitor.GetStatus(user, out level, out important);
            Assert.Equal(SeverityLevel.Amber, level);
            Assert.Equal(new[] { 61138, 61142 }, important.Select(n => n.MessageId));

            // Clearing info notifications drops 61142 from the important list, while warning 61138
            // stays.
            monitor.ClearInfoNotifications();
            monitor.GetStatus(user, out level, out important);
            Assert.Equal(new[] { 61138 }, important.Select(n => n.MessageId));
        }

        [Fact]
        public void RepeatsAreHiddenByTypeOrByTypeAndMessage()
        {
            const string user = "suppress-test";
            var monitor = _service.Monitor();

            // Computer is set to the user name, and the query below asks for that same pair; of
            // the three 61119 warnings, only the second, a repeat of the same URL, is hidden.
            foreach (var url in new[] { "http://a.example", "http://a.example", "http://b.example" })
            {
                monitor.SendNotification(Note(61119, NotificationType.Warning, user, user, url));
            }
            // The second 61125 is hidden even though its reason differs, so for this message a
            // repeat of type and message is enough.
            foreach (var reason in new[] { "timeout", "refused" })
            {
                monitor.SendNotification(Note(61125, NotificationType.Warning, user, user, reason));
            }

            // Passing true includes hidden notifications, and ordering by ID puts them in send
            // order for the comparison.
            var notes = monitor.GetNotifications(user, user, true).OrderBy(n => n.ID);
            Assert.Equal(new[] { false, true, false, false, true }, notes.Select(n => n.Hidden));
        }

        [Fact]
        public void HiddenAndOtherUsersNotificationsAreLeftOut()
        {
            const string user = "filter-test";
            var monitor = _service.Monitor();
            // A SYSTEM notification from the server sender is kept but hidden: only the query that
            // includes hidden notifications returns it, marked Hidden.
            var system = Note(61131, NotificationType.Error, "SYSTEM");
            system.Sender = NotificationSource.Server;

            monitor.SendNotification(Note(61045, NotificationType.Error, user, null, "UK"));
            monitor.SendNotification(Note(61045, NotificationType.Error, "other-user", null, "DE"));
            monitor.SendNotification(system);

            // Passing false leaves hidden notifications out and true takes them in; neither query
            // returns the other user's notifications.
            var shown = monitor.GetNotifications(user, Environment.MachineName, false);
            var all = monitor.GetNotifications(user, Environment.MachineName, true);
            Assert.Contains(shown, n => n.User == user && n.MessageId == 61045);
            Assert.DoesNotContain(all, n => n.User == "other-user");
            Assert.DoesNotContain(shown, n => n.MessageId == 61131);
            Assert.Contains(all, n => n.User == "SYSTEM" && n.MessageId == 61131 && n.Hidden);
        }

        [Fact]
        public void ListenerTakesWholeMessagesOnlyAndRefusesTheRest()
        {
            var text = new StringBuilder();
            // The notification is serialized to XML without a declaration, the form in which it is
            // sent to the listener here.
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(typeof(Notification)).Serialize(writer, Note(61045, NotificationType.Error, "listener-test", null, "Cars_Current_UK"));
            }
            string xml = text.ToString();

            // Written in two halves 100 ms apart, the XML is still taken as one message and
            // answered +OK.
            Assert.Equal("+OK", Exchange(xml.Substring(0, xml.Length / 2), xml.Substring(xml.Length / 2)));
            // A JSON statistic with a licence, a key and details is accepted; JSON with only a
            // licence, and plain text, get an answer starting with -ERR.
            Assert.Equal("+OK", Exchange("{\"LicNo\":4720,\"Key\":\"Listener.Stat\",\"Details\":{\"Rows\":1}}"));
            Assert.StartsWith("-ERR", Exchange("{\"LicNo\":4720}"));
            Assert.StartsWith("-ERR", Exchange("not a notification"));
            // The XML notification was stored whole, with its single parameter intact.
            Assert.Contains(_service.Monitor().GetNotifications("listener-test", Environment.MachineName, false),
                n => n.MessageId == 61045 && (string)n.Parameters.Single() == "Cars_Current_UK");
        }

        [Fact]
        public void SubscriberIsToldOfItsNotificationsAndStatus()
        {
            const string user = "subscriber-test";
            var callback = new Callback();
            // A duplex channel carries the Callback, so the service can call back on the
            // subscriber's own session.
            var subscriber = Client.OpenChannel(() => new DuplexChannelFactory<IV5MonitorService>(new InstanceContext(callback), new NetTcpBinding(SecurityMode.None),
                _service.Address), out _);

            Assert.True(subscriber.Subscribe(user, false));
            _service.Monitor().SendNotification(Note(61139, NotificationType.Error, user, null, "Project"));

            // Each callback is awaited for up to 10 s: first the new notification, then the status
            // change, which is red because of the error.
            Assert.True(callback.Added.WaitOne(10000));
            Assert.Equal(61139, callback.Message.MessageId);
            Assert.True(callback.StatusChanged.WaitOne(10000));
            Assert.Equal(SeverityLevel.Red, callback.Level);
            Assert.True(subscriber.Unsubscribe());
            // Added is reset so that only a new call can set it, and after Unsubscribe no call
            // comes within 1 s.
            callback.Added.Reset();
            _service.Monitor().SendNotification(Note(61139, NotificationType.Error, user, null, "Project"));
            Assert.False(callback.Added.WaitOne(1000));
            ((ICommunicationObject)subscriber).Abort();
        }

        [Fact]
        public void SubscriberAnswersTheDocServiceFailureThroughTheListenerWhileTheServiceHoldsItsLock()
        {
            var callback = new Callback();
            var subscriber = Client.OpenChannel(() => new DuplexChannelFactory<IV5MonitorService>(new InstanceContext(callback), new NetTcpBinding(SecurityMode.None),
                _service.Address), out _);
            // Licence 4721 is the one the callback sends its own notification under.
            Assert.True(subscriber.Subscribe("docservice-test", false));

            // The doc service refuses the licence: the service calls its subscriber back under its lock.
            var sent = Task.Run(() => Client.SendLicenceCode(4721, "0123456789ABCDEF0123456789ABCDEF004721", "127.0.0.1", _service.Port));

            // The callback runs while the service is still inside SendLicenceCode, and the event
            // is set only if its Client.Send succeeded.
            Assert.True(callback.DocServiceFailAnswered.WaitOne(10000));
            // Mono's service reads the callback's reply only while the subscriber's session is busy:
            // the Unsubscribe, waiting on that lock, keeps it so.
            var unsubscribed = Task.Run(() => subscriber.Unsubscribe());
            // The pause gives Unsubscribe time to reach the service before the callback is allowed
            // to return.
            Thread.Sleep(1000);
            callback.DocServiceFailReturns.Set();
            // Both blocked calls must now finish: the licence code send and the Unsubscribe queued
            // behind it.
            Assert.True(sent.Result);
            Assert.True(unsubscribed.Result);
            ((ICommunicationObject)subscriber).Abort();
        }

        [Fact]
        public void RelayedNotificationIsKeptAsRelayed()
        {
            const string user = "relay-test";
            var monitor = _service.Monitor();

            // Single requires exactly one notification for this user and machine, and that
            // notification comes back marked Relayed.
            Assert.True(monitor.AddRelayNotification(Note(61046, NotificationType.Info, user)));

            Assert.True(monitor.GetNotifications(user, Environment.MachineName, false).Single().Relayed);
        }

        /// <summary>Sends the parts to the listener a moment apart and gives its answer.</summary>
        internal string Exchange(params string[] parts)
        {
            // Each call opens its own connection; every part is written in full and followed by a
            // 100 ms pause, so a multi-part message reaches the listener in separate pieces.
            using (var client = new TcpClient("127.0.0.1", _service.ListenerPort))
            {
                var stream = client.GetStream();
                foreach (var part in parts)
                {
                    var bytes = Encoding.UTF8.GetBytes(part);
                    stream.Write(bytes, 0, bytes.Length);
                    Thread.Sleep(100);
                }
                // A single Read of up to 256 bytes returns the answer, such as +OK or -ERR.
                var answer = new byte[256];
                return Encoding.UTF8.GetString(answer, 0, stream.Read(answer, 0, answer.Length));
            }
        }

        /// <summary>
        /// Implements the service's callback contract: each call stores what it got and sets a
        /// ManualResetEvent. The events stay set until reset, so a test waiting for a second call
        /// must reset first.
        /// </summary>
        public class Callback : IMessageCallback
        {
            public readonly ManualResetEvent Added = new ManualResetEvent(false);
            public readonly ManualResetEvent StatusChanged = new ManualResetEvent(false);
            public readonly ManualResetEvent DocServiceFailAnswered = new ManualResetEvent(false);
            public readonly ManualResetEvent DocServiceFailReturns = new ManualResetEvent(false);

            public Notification Message { get; private set; }

            public SeverityLevel Level { get; private set; }

            public void OnMessageAdded(Notification message)
            {
                // Message is set before Added, so a test woken by the event reads this
                // notification.
                Message = message;
                Added.Set();
            }

            public void OnV5StatusChanged(SeverityLevel level, ImportantNotification[] message)
            {
                Level = level;
                StatusChanged.Set();
            }

            /// <summary>Answers as the tray does, notice 61119 through the listener; returns when let.</summary>
            public void SendDocServiceFailNotification(string docServiceUrl)
            {
                // The notification goes out as info from the monitor source for licence 4721, with
                // the doc service URL as its only parameter.
                if (Client.Send(61119, new object[] { docServiceUrl }, NotificationType.Info, NotificationSource.V5Monitor, string.Empty, 4721))
                {
                    DocServiceFailAnswered.Set();
                }
                // The wait is limited to 10 s, so the service's call-out ends even if the test
                // never sets the event.
                DocServiceFailReturns.WaitOne(10000);
            }

            /// <summary>
            /// Licence validation calls are accepted and ignored.
            /// </summary>
            public void OnValidateLicence()
            {
            }
        }
    }
}
