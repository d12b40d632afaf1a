/*
 * Sends notifications and statistics from this machine to the V5 monitor service, and fetches
 * notification lists and licensed procedures back from it. It uses two transports. One is WCF
 * net.tcp channels to the V5MonitorService or V5StatsService endpoint, each opened through
 * OpenChannel with its 10-second retry. The other is a plain TCP socket to Host on
 * V5Settings.ListenNotificationPort, which takes a notification as UTF-8 XML or a statistic as
 * UTF-8 JSON and must answer "+OK". The Sent… helpers fill a Notification from V5Settings and the
 * current user and machine, and Send serializes it and passes the bytes to the socket sender.
 * Network failures are caught: the message, on one line, goes into the static Lasterror and into
 * the log HTML-encoded, and the caller gets false or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Serialization;
using EVVOTIA.V5.Shared.Messaging.Interface;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.V5Monitor.Shared.Factory;
using Newtonsoft.Json;
using log4net;

namespace EVVOTIA.V5.V5Monitor.Shared
{
    public class Client
	{
        public const string Licence = "EVVOTIA V4 Licence information";
        public const string DataUpdate = "EVVOTIA V4 Data Update information";
        public const string QuickUpdate = "EVVOTIA V4 Quick Update information";
        public const string System = "System information";
        public const string V4Monitor = "EVVOTIA V4 Monitor information";

        private static readonly ILog Log = LogManager.GetLogger(typeof(Client));

		/// <summary>
		/// Written by the network methods on failure with CR and LF turned into spaces. It is
		/// static and shared by every caller, so a later failure overwrites an earlier one, and no
		/// method here resets it on success.
		/// </summary>
		public static string Lasterror = String.Empty;
		/// <summary>
		/// Used only by the raw-socket Send(byte[]); the WCF methods take their server as a
		/// parameter instead.
		/// </summary>
		public static string Host = "127.0.0.1";

        /// <summary>
        /// Read only by CanSendStats; while it is null, AddStats and AddStatsWCF return true
        /// without contacting anything.
        /// </summary>
        public static IJATOSettingsProvider SettingProvider;

        /// <summary>
        /// Applied as both send and receive timeout by GetNotification and GetLicensedProcedures.
        /// </summary>
        private static readonly TimeSpan LongestTimeout = TimeSpan.FromMilliseconds(Int32.MaxValue);

        /// <summary>
        /// Opens a channel of a factory that create makes, and gives both. Under Mono a net.tcp
        /// service now and then leaves a new connection unanswered until the next one comes in, and
        /// the client waits for that answer with no time limit: so an open not done in 10 s is
        /// aborted and made again with a new factory, three times at most.
        /// </summary>
        public static T OpenChannel<T>(Func<ChannelFactory<T>> create, out ChannelFactory<T> factory)
        {
            // The loop ends only by returning an opened channel or by throwing after the third
            // timed-out attempt.
            for (int attempt = 1; ; attempt++)
            {
                // Each attempt builds a new factory because an aborted one cannot be opened again.
                // The out parameter therefore refers to the factory of the channel that is
                // returned, and the caller must Close it.
                factory = create();
                var channel = (ICommunicationObject)factory.CreateChannel();
                // Open runs on a pool thread so that the wait below can give up on it instead of
                // blocking.
                var open = Task.Run(() => channel.Open());
                // WaitAny returns 0 when the open task has finished within 10 s, and -1 when the
                // time runs out.
                if (Task.WaitAny(new Task[] { open }, TimeSpan.FromSeconds(10)) == 0)
                {
                    // A failure inside Open also finishes the task, so GetResult rethrows it
                    // unwrapped and a refused connection fails at once without a retry.
                    open.GetAwaiter().GetResult();
                    return (T)channel;
                }
                // Abort tears down the factory and its stuck channel without the graceful close
                // handshake.
                factory.Abort();
                if (attempt == 3)
                {
                    // Reached after three timeouts, that is about 30 s of waiting in all.
                    throw new TimeoutException("The channel to " + factory.Endpoint.Address + " did not open.");
                }
            }
        }

        /// <summary>
        /// Opens a channel to V5MonitorService on the given host and port and returns the service's
        /// IsAlive answer. Any exception, including the TimeoutException from OpenChannel, gives
        /// false with Lasterror set.
        /// </summary>
        public static bool TestV5MonitorConnection(string server, int port)
        {
            try
            {
                var binding = new NetTcpBinding(SecurityMode.None);
                var endpoint = new EndpointAddress(string.Format("net.tcp://{0}:{1}/V5MonitorService", server, port));
                var proxy = OpenChannel(() => new ChannelFactory<IV5MonitorServiceBase>(binding, endpoint), out var factory);
                var alive = proxy.IsAlive();
                // Closing the factory also closes the channel created from it.
                factory.Close();
                return alive;
            }
            catch (Exception ex)
            {
                Lasterror = "Failed to connect to Master server. " + ex.Message.Replace('\n', ' ').Replace('\r', ' ');
                Log.Error(HttpUtility.HtmlEncode(Lasterror), ex);
                return false;
            }
        }

        /// <summary>
        /// Returns null rather than an empty list on any failure, so callers must tell "no
        /// notifications" apart from "call failed". includeHidden is passed through unchanged.
        /// </summary>
        public static List<Notification> GetNotification(string server, int port, bool includeHidden = false)
        {
            try
            {
                // The longest timeouts a socket takes (about 24 days; Mono refuses TimeSpan.MaxValue)
                // and a maximum message size let a large notice list arrive in full, but a stalled
                // server can block this call that long.
                var binding = new NetTcpBinding(SecurityMode.None) { ReceiveTimeout = LongestTimeout, SendTimeout = LongestTimeout, MaxReceivedMessageSize = Int32.MaxValue };
                var endpoint = new EndpointAddress(string.Format("net.tcp://{0}:{1}/V5MonitorService", server, port));
                var proxy = OpenChannel(() => new ChannelFactory<IV5MonitorServiceBase>(binding, endpoint), out var factory);
                // The current user name and machine name go with the request, so the list returned
                // is the one the service holds for this caller.
                var result = proxy.GetNotifications(Environment.UserName, Environment.MachineName, includeHidden);
                factory.Close();
                return result;
            }
            catch (Exception ex)
            {
                Lasterror = String.Format("Failed to get Notifications from {0}:{1} server. {2}", server, port, ex.Message.Replace('\n', ' ').Replace('\r', ' '));
                Log.Error(HttpUtility.HtmlEncode(Lasterror), ex);
                return null;
            }
        }

        /// <summary>
        /// Each tuple holds a string and two optional dates exactly as the service returns them;
        /// the result is null on failure.
        /// </summary>
        public static List<Tuple<string, DateTime?, DateTime?>> GetLicensedProcedures(string server, int port)
        {
            try
            {
                // Same unlimited binding as GetNotification, so a long list is not cut off by
                // message size or timeouts.
                var binding = new NetTcpBinding(SecurityMode.None) { ReceiveTimeout = LongestTimeout, SendTimeout = LongestTimeout, MaxReceivedMessageSize = Int32.MaxValue };
                var endpoint = new EndpointAddress(string.Format("net.tcp://{0}:{1}/V5MonitorService", server, port));
                var proxy = OpenChannel(() => new ChannelFactory<IV5MonitorServiceBase>(binding, endpoint), out var factory);
                var result = proxy.GetLicensedProcedures();
                factory.Close();
                return result;
            }
            catch (Exception ex)
            {
                Lasterror = String.Format("Failed to get Licensed Procedures from {0}:{1} server. {2}", server, port, ex.Message.Replace('\n', ' ').Replace('\r', ' '));
                Log.Error(HttpUtility.HtmlEncode(Lasterror), ex);
                return null;
            }
        }

        /// <summary>
        /// Writes a header row from the first notification's property names plus Message, then one
        /// row per notification. With an empty list the file is created or truncated, left empty,
        /// and true is returned. A null list throws inside the try and gives false.
        /// </summary>
        public static bool ExportToCSV(List<Notification> notifications, string filename, string ISOLanguage)
        {
            try
            {
                bool headerWritten = false;

                // The manager gets a null argument and is used only to turn MessageId, language
                // and Parameters into message text.
                INotificationManager notificationManager = new EVVOTIA.V5.Shared.Messaging.NotificationManager(null);

                // false overwrites an existing file; Encoding.UTF8 writes a byte-order mark at the
                // start.
                using(StreamWriter writer = new StreamWriter(filename, false, Encoding.UTF8))
                {
                    foreach (var notification in notifications)
                    {
                        if (!headerWritten)
                        {
                            // Header and row cells both come from GetProperties on the runtime
                            // type, so columns line up as long as every notification has the same
                            // runtime type.
                            writer.WriteLine(String.Join(",", notification.GetType().GetProperties().Select(p => p.Name)) + ",Message");
                            headerWritten = true;
                        }

                        string line = "";
                        foreach (var p in notification.GetType().GetProperties())
                        {
                            if (p.Name == "Parameters")
                            {
                                // Parameters become one quoted cell with items joined by ';', e.g.
                                // {"1.0", "PC1"} gives "1.0;PC1", and null gives an empty cell.
                                // The value is cast to object[].
                                line += (p.GetValue(notification) == null ? "," : "\"" + String.Join(";", (object[])p.GetValue(notification)) + "\",");
                                continue;
                            }

                            // Values are written without quoting, so a comma inside a value moves
                            // later columns along; the type and sender as their stored names.
                            object value = p.GetValue(notification);
                            line += (value == null ? "" : value is NotificationType type ? type.Name() : value is NotificationSource sender ? sender.Name() : value.ToString()) + ",";
                        }

                        // The Message column holds the localised text, quoted, with newlines
                        // turned into spaces.
                        line += "\"" + notificationManager.GetNotificationText(notification.MessageId, ISOLanguage, notification.Parameters).Replace("\n", " ") + "\"";
                        // Each row ends with a space after the closing quote.
                        writer.WriteLine(line + " ");
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Lasterror is not set here; only the log records the failure.
                Log.Error("Failed to export notification to CVS file", ex);
                return false;
            }
        }

        // Used to log V5 installed status.
        public static bool SentV5InstalledNotification()
        {
            Notification notification = new Notification();

            // 52601 replaces 52600 when V5Settings.PreviousBuild is non-empty, and only then is
            // PreviousBuild added as the fifth parameter.
            int messageid = 52600;
            if (V5Settings.PreviousBuild.Length > 0)
                messageid = 52601;
            
            notification.Type = NotificationType.Info;
            notification.Sender = NotificationSource.System;
            notification.User = Environment.UserName;
            notification.Computer = Environment.MachineName;
            notification.Version = V5Settings.V5Version;
            notification.Build = V5Settings.EVVOTIABuild;
            notification.Database = "";
            
            // Licence is set only for a positive number; otherwise it keeps the value Notification
            // was created with.
            int licence = V5Settings.EVVOTIALicence;
            if (licence > 0)
                notification.Licence = licence.ToString();
            
            // To be backward compatible, parameters need be version, computer and sent and then 
            List<object> parameters = new List<object>();
            parameters.Add(notification.Version);
            parameters.Add(notification.Computer);
            // Sent is not assigned in this method, so the value taken is the one the Notification
            // was created with.
            parameters.Add(notification.Sent);
            // The fourth item is V5Settings.InstalledByUser, whereas the DU variant puts the
            // notification's User here.
            parameters.Add(V5Settings.InstalledByUser);
            if (messageid == 52601)
                parameters.Add(V5Settings.PreviousBuild);
            notification.Parameters = parameters.ToArray();

            notification.MessageId = messageid;
            
            // true selects the cached serializer from XmlSerializerFactoryNoThrow; the result is
            // that of the socket send.
            return Client.Send(notification, true);
        }

        // Used to log V5 uninstalled status.
        public static bool SentV5UninstalledNotification()
        {
            // Only three parameters are sent, with no user and no previous build.
            Notification notification = new Notification();

            notification.Type = NotificationType.Info;
            notification.Sender = NotificationSource.System;
            notification.User = Environment.UserName;
            notification.Computer = Environment.MachineName;
            notification.Version = V5Settings.V5Version;
            notification.Build = V5Settings.EVVOTIABuild;
            notification.Database = "";

            int licence = V5Settings.EVVOTIALicence;
            if (licence > 0)
                notification.Licence = licence.ToString();
            
            // To be backward compatible, parameters need be version, computer and sent and then 
            List<object> parameters = new List<object>();
            parameters.Add(notification.Version);
            parameters.Add(notification.Computer);
            parameters.Add(notification.Sent);
            notification.Parameters = parameters.ToArray();

            notification.MessageId = 52602;
            
            return Client.Send(notification, true);
        }

        // Used to log DU installed status.
        public static bool SentDuInstalledNotification()
        {
            Notification notification = new Notification();

            // Same pattern as the V5 variant: 52604 replaces 52603 when PreviousBuild is
            // non-empty, and PreviousBuild is then added last.
            int messageid = 52603;
            if (V5Settings.PreviousBuild.Length > 0)
                messageid = 52604;

            notification.Type = NotificationType.Info;
            notification.Sender = NotificationSource.System;
            notification.User = Environment.UserName;
            notification.Computer = Environment.MachineName;
            // The DU version is reported here instead of V5Version.
            notification.Version = V5Settings.DUVersion;
            notification.Build = V5Settings.EVVOTIABuild;
            notification.Database = "";

            int licence = V5Settings.EVVOTIALicence;
            if (licence > 0)
                notification.Licence = licence.ToString();

            // To be backward compatible, parameters need be version, computer and sent and then 
            List<object> parameters = new List<object>();
            parameters.Add(notification.Version);
            parameters.Add(notification.Computer);
            parameters.Add(notification.Sent);
            // The Windows user name is the fourth parameter, in place of InstalledByUser.
            parameters.Add(notification.User);
            if (messageid == 52604)
                parameters.Add(V5Settings.PreviousBuild);
            notification.Parameters = parameters.ToArray();

            notification.MessageId = messageid;
            
            return Client.Send(notification, true);
        }

        // Used to log DU uninstalled status.
        public static bool SentDuUninstalledNotification()
        {
            Notification notification = new Notification();

            notification.Type = NotificationType.Info;
            notification.Sender = NotificationSource.System;
            notification.User = Environment.UserName;
            notification.Computer = Environment.MachineName;
            notification.Version = V5Settings.DUVersion;
            notification.Build = V5Settings.EVVOTIABuild;
            // Unlike the other install and uninstall helpers, no licence is set.
            notification.Database = "";

            // To be backward compatible, parameters need be version, computer and sent and then 
            List<object> parameters = new List<object>();
            parameters.Add(notification.Version);
            parameters.Add(notification.Computer);
            parameters.Add(notification.Sent);
            notification.Parameters = parameters.ToArray();

            notification.MessageId = 52605;

            return Client.Send(notification, true);
        }

        public static bool SentV5HasBeenResetNotification()
        {
            Notification notification = new Notification();

            notification.Type = NotificationType.Info;
            notification.Sender = NotificationSource.System;
            notification.User = Environment.UserName;
            notification.Computer = Environment.MachineName;
            notification.Version = V5Settings.V5Version;
            notification.Build = V5Settings.EVVOTIABuild;
            notification.Database = "";

            int licence = V5Settings.EVVOTIALicence;
            if (licence > 0)
                notification.Licence = licence.ToString();

            // Sent with no parameters at all.
            notification.Parameters = null;
            notification.MessageId = 52500;

            // Uses the default path, so a new XmlSerializer is built for this call.
            return Client.Send(notification);
        }

		/// <summary>
		/// Builds a notification from the arguments and the current user and machine, and sends it
		/// over the raw socket with a newly built XmlSerializer.
		/// </summary>
		public static bool Send(int messageid, object[] parameters, NotificationType type, NotificationSource sender, string database = "", int licence = 0)
		{
            Notification notification = new Notification();

            notification.Type = type;
            notification.Sender = sender;
            notification.Parameters = parameters;
            notification.User = Environment.UserName;
            notification.Computer = Environment.MachineName;

            // V5Version is reported when V5ClientPath is set, otherwise DUVersion.
            if (!String.IsNullOrEmpty(V5Settings.V5ClientPath))
                notification.Version = V5Settings.V5Version;
            else
                notification.Version = V5Settings.DUVersion;

            notification.Build = V5Settings.EVVOTIABuild;
            notification.MessageId = messageid;
            notification.Database = database;

            // A licence of 0 (the default) or less leaves Licence unset.
            if (licence > 0)
                notification.Licence = licence.ToString();

            return Client.Send(notification);
		}

        /// <summary>
        /// Builds the same notification as Send(int, …) but delivers it through WCF, using the
        /// overload below with its default server and port.
        /// </summary>
        public static bool SendWCF(int messageid, object[] parameters, NotificationType type, NotificationSource sender, string database, int licence)
        {
            Notification notification = new Notification();

            notification.Type = type;
            notification.Sender = sender;
            notification.Parameters = parameters;
            notification.User = Environment.UserName;
            notification.Computer = Environment.MachineName;

            if (!String.IsNullOrEmpty(V5Settings.V5ClientPath))
                notification.Version = V5Settings.V5Version;
            else
                notification.Version = V5Settings.DUVersion;

            notification.Build = V5Settings.EVVOTIABuild;
            notification.MessageId = messageid;
            notification.Database = database;

            if (licence > 0)
                notification.Licence = licence.ToString();

            return Client.SendWCF(notification);
        }

        /// <summary>
        /// A null port falls back to V5Settings.ListenV5MonitorServicePort. Returns the service's
        /// answer, or false on any exception.
        /// </summary>
        public static bool SendWCF(Notification notification, string server = "127.0.0.1", int? port = null)
        {
            try
            {
                Log.InfoFormat("Sending notification {0} over WCF protocol", notification.MessageId);
                var binding = new NetTcpBinding(SecurityMode.None);
                var endpoint = new EndpointAddress(string.Format("net.tcp://{0}:{1}/V5MonitorService", server, port ?? V5Settings.ListenV5MonitorServicePort));
                var proxy = OpenChannel(() => new ChannelFactory<IV5MonitorServiceBase>(binding, endpoint), out var factory);
                var sent = proxy.SendNotification(notification);
                factory.Close();
                return sent;
            }
            catch (Exception ex)
            {
                // Unlike TestV5MonitorConnection, there is no prefix: Lasterror is just the
                // exception message.
                Client.Lasterror = ex.Message.Replace('\n', ' ').Replace('\r', ' ');
                Log.Error(HttpUtility.HtmlEncode(Client.Lasterror), ex);
                return false;
            }
        }

        /// <summary>
        /// Returns nothing, so a failure can only be seen in Lasterror and the log.
        /// </summary>
        public static void ClearInfoNotifications(string server = "127.0.0.1", int? port = null)
        {
            try
            {
                Log.InfoFormat("ClearInfoNotifications call over WCF protocol");
                var binding = new NetTcpBinding(SecurityMode.None);
                var endpoint = new EndpointAddress(string.Format("net.tcp://{0}:{1}/V5MonitorService", server, port ?? V5Settings.ListenV5MonitorServicePort));
                var proxy = OpenChannel(() => new ChannelFactory<IV5MonitorServiceBase>(binding, endpoint), out var factory);
                proxy.ClearInfoNotifications();
                factory.Close();
            }
            catch (Exception ex)
            {
                Client.Lasterror = ex.Message.Replace('\n', ' ').Replace('\r', ' ');
                Log.Error(HttpUtility.HtmlEncode(Client.Lasterror), ex);
            }
        }

        private static bool CanSendStats()
        {
            // Statistics go out only when the user setting Statistics/SENDSTATS is true; its
            // default is false.
            return SettingProvider != null && SettingProvider.Query(SourceSettings.User, "Statistics", "SENDSTATS", false);
        }

        /// <summary>
        /// Returns true without sending when key is empty, licenceNo is 0 or statistics are
        /// disabled, so true does not prove the statistic was stored. By default the stats service
        /// uses the monitor service's port.
        /// </summary>
        public static bool AddStatsWCF(int licenceNo, string key, Object json = null, string server = "127.0.0.1", int? port = null)
        {
            try
            {
                if (string.IsNullOrEmpty(key) || licenceNo == 0)
                {
                    Log.InfoFormat("Adding Statistics skipped. Licence Number/Key is not available. License No = {0} Key = {1}", licenceNo.ToString(), HttpUtility.HtmlEncode((key ?? string.Empty).Replace('\n', ' ').Replace('\r', ' ')));
                    return true;
                }

                if (!CanSendStats())
                {
                    Log.InfoFormat("Sending Statistics skipped");
                    return true;
                }

                Log.InfoFormat("Sending Statistics {0} over WCF protocol", licenceNo);
                // The buffer and message size limits are raised for large detail payloads, while
                // the timeouts stay at the binding defaults.
                var binding = new NetTcpBinding(SecurityMode.None) { MaxBufferSize = int.MaxValue, MaxReceivedMessageSize = Int32.MaxValue };
                var endpoint = new EndpointAddress(string.Format("net.tcp://{0}:{1}/V5StatsService", server, port ?? V5Settings.ListenV5MonitorServicePort));
                var proxy = OpenChannel(() => new ChannelFactory<IV5StatsService>(binding, endpoint), out var factory);
                bool added;
                // Without json the plain AddStats call is made.
                if (json == null)
                {
                    added = proxy.AddStats(licenceNo, key);
                }
                else
                {
                    // A string is passed through as is; anything else is serialized by Json.NET,
                    // e.g. new { A = 1 } becomes {"A":1}.
                    string value = (json is string) ? json.ToString() : JsonConvert.SerializeObject(json);
                    added = proxy.AddStatsWithDetails(licenceNo, key, value);
                }
                factory.Close();
                return added;
            }
            catch (Exception ex)
            {
                Client.Lasterror = ex.Message.Replace('\n', ' ').Replace('\r', ' ');
                Log.Error(HttpUtility.HtmlEncode(Client.Lasterror), ex);
                return false;
            }
        }

        /// <summary>
        /// Neither the licence nor the settings are checked: the code is sent whenever this is
        /// called.
        /// </summary>
        public static bool SendLicenceCode(int licence, string licenceCode, string server = "127.0.0.1", int? port = null)
        {
            try
            {
                var binding = new NetTcpBinding(SecurityMode.None) { MaxBufferSize = int.MaxValue, MaxReceivedMessageSize = Int32.MaxValue };
                var endpoint = new EndpointAddress(string.Format("net.tcp://{0}:{1}/V5StatsService", server, port ?? V5Settings.ListenV5MonitorServicePort));
                var proxy = OpenChannel(() => new ChannelFactory<IV5StatsService>(binding, endpoint), out var factory);
                var sent = proxy.SendLicenceCode(licence, licenceCode);
                factory.Close();
                return sent;
            }
            catch (Exception ex)
            {
                Client.Lasterror = ex.Message.Replace('\n', ' ').Replace('\r', ' ');
                Log.Error(HttpUtility.HtmlEncode(Client.Lasterror), ex);
                return false;
            }
        }

        /// <summary>
        /// Uses the same skip rules as AddStatsWCF, but the statistic goes as a JSON object over
        /// the raw socket instead of WCF.
        /// </summary>
        public static bool AddStats(int licenceNo, string key, object value)
        {
            try
            {
                if (string.IsNullOrEmpty(key) || licenceNo == 0)
                {
                    Log.InfoFormat("Adding Statistics skipped. Licence Number/Key is not available. License No = {0} Key = {1}", licenceNo.ToString(), HttpUtility.HtmlEncode((key ?? string.Empty).Replace('\n', ' ').Replace('\r', ' ')));
                    return true;
                }

                if (!CanSendStats())
                {
                    Log.InfoFormat("Sending Statistics skipped");
                    return true;
                }

                string json = null;
                // For licence 12 and key "k", a null value gives {"LicNo":12,"Key":"k"}, while a
                // value of 5 gives {"LicNo":12,"Key":"k","Details":5}.
                if(value == null)
                {
                    var l = new {LicNo = licenceNo, Key = key};
                    json =JsonConvert.SerializeObject(l);
                }
                else
                {
                    var d = new {LicNo = licenceNo, Key = key, Details = value };
                    json = JsonConvert.SerializeObject(d);
                }

                byte[] sendBytes = Encoding.UTF8.GetBytes(json.ToString());
                return Send(sendBytes);
            }
            catch (Exception ex)
            {
                Client.Lasterror = ex.Message.Replace('\n', ' ').Replace('\r', ' ');
                Log.Error(HttpUtility.HtmlEncode(Client.Lasterror), ex);
                return false;
            }
        }

        /// <summary>
        /// Serializes the notification to XML and hands the UTF-8 bytes to Send(byte[]).
        /// </summary>
        internal static bool Send(Notification notification, bool useSerializerFactory = false)
        {
            try
            {
                XmlSerializer serializer = null;
                // The factory path reuses one serializer per type across calls; the other path
                // builds a new XmlSerializer every time.
                if(useSerializerFactory)
                {
                    serializer = XmlSerializerFactoryNoThrow.Create(typeof(Notification));
                }
                else
                {
                    serializer = new XmlSerializer(typeof(Notification));
                }

                // A constructor never yields null, so this check concerns the factory path.
                if (serializer == null)
                {
                    Log.Error("Failed to get XML serialiser");
                    return false;
                }

                // Utf8StringWriter makes the XML declaration state utf-8 instead of StringWriter's
                // utf-16, matching the UTF-8 bytes that are sent.
                StringWriter stringWriter = new Utf8StringWriter();
                serializer.Serialize(stringWriter, notification);

                byte[] sendBytes = Encoding.UTF8.GetBytes(stringWriter.ToString());
                return Send(sendBytes);
            }
            catch (Exception ex)
            {
                Client.Lasterror = ex.Message.Replace('\n', ' ').Replace('\r', ' ');
                Log.Error(HttpUtility.HtmlEncode(Client.Lasterror), ex);
                return false;
            }
        }

        /// <summary>
        /// Opens a new connection for each payload, writes all of it, then reads once and succeeds
        /// only on the reply "+OK".
        /// </summary>
        private static bool Send(byte[] sendBytes)
        {
            try
            {
                // Connect to server
                TcpClient client = new TcpClient();
                client.Connect(Client.Host, V5Settings.ListenNotificationPort);
                NetworkStream stream = client.GetStream();

                if (stream.CanWrite && stream.CanRead)
                {
                    // Serialise the notification and Send it to server
                    stream.Write(sendBytes, 0, sendBytes.Length);

                    //  Wait for respond, should be OK as respond data was tiny bit
                    byte[] readerBuffer = new byte[client.ReceiveBufferSize];
                    // A single Read returns whatever bytes have arrived so far, and only those are
                    // compared below.
                    int bytes = stream.Read(readerBuffer, 0, client.ReceiveBufferSize);
                    string data = Encoding.UTF8.GetString(readerBuffer, 0, bytes);

                    // The reply must be exactly "+OK" with no line ending. Anything else,
                    // including an empty read when the server closes the connection, counts as
                    // failure.
                    if (data == "+OK")
                    {
                        return true;
                    }

                    // The server's reply is kept in Lasterror so that the caller can show it.
                    Client.Lasterror = "Request failed. Server data: " + data.Replace('\n', ' ').Replace('\r', ' ');
                    Log.Error(HttpUtility.HtmlEncode(Client.Lasterror));
                    return false;
                }
                else
                {
                    Log.Error("The V5 Monitor listener is not available to read and write");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Client.Lasterror = ex.Message.Replace('\n', ' ').Replace('\r', ' ');
                Log.Error(HttpUtility.HtmlEncode(Client.Lasterror), ex);
                return false;
            }
        }
    }

    // Support UTF-8 encoding.
    internal class Utf8StringWriter : StringWriter
    {
        /// <summary>
        /// XmlSerializer takes the encoding name for the XML declaration from this property.
        /// </summary>
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}
