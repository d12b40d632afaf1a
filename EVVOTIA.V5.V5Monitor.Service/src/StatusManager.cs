/*
 * Turns incoming monitor notifications into a per-key status and an overall severity, driven by
 * rules read from an XML configuration. Load reads the plain or encrypted rule file and checks it
 * against an embedded schema. It then fills _rules, a map from message id to the criteria for that
 * id, and must complete before FilterNotification or ProcessNotification run, since both read
 * _rules without locking. FilterNotification hides repeats using _lastNotifications under an
 * instance lock. ProcessNotification adds, replaces or clears entries in _importantNotifications
 * under a static lock shared with GetStatus and ClearInfoNotifications; both build their keys
 * through GetKey.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Security.Policy;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using EVVOTIA.V5.V5Monitor.Shared;
using EVVOTIA.V5.Shared.Configuration;
using log4net;

namespace EVVOTIA.V5.V5Monitor.Service
{
    public class StatusManager
    {
        /// <summary>
        /// Message ids for which a Normal criterion stores a visible entry in ProcessNotification
        /// instead of clearing the key.
        /// </summary>
        private const int NotificationLicensedProcedureInstalledMessageId = 61135;
        private const int NotificationV5UpdateInstalledMessageId = 61142;
        private const int NotificationV5UpdatePendingMessageId = 61143;
        private const int NotificationDUUpdatePendingMessageId = 61144;
        private const int NotificationV5DUUpdatePendingMessageId = 61145;
        /// <summary>
        /// Highest Level across _importantNotifications, recomputed in ProcessNotification;
        /// GetStatus works out its own per-user level instead of reading this.
        /// </summary>
        private SeverityLevel _level;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so every StatusManager instance shares this one lock even though each instance
        /// has its own dictionary.
        /// </summary>
        private static readonly object LockStatusManager = new object();
        private readonly object _lockStatusManagerLastNotification = new Object();
        public delegate void StatusHandler();
        public event StatusHandler OnStatusChanged;
        /// <summary>
        /// Keyed by the string from GetKey, so there is at most one entry per key, holding the
        /// latest notification that set it.
        /// </summary>
        public readonly Dictionary<string, ImportantNotification> _importantNotifications = new Dictionary<string, ImportantNotification>();
        /// <summary>
        /// Last notification seen per key for suppressing criteria, used only by FilterNotification
        /// to detect repeats.
        /// </summary>
        private readonly Dictionary<string, ImportantNotification> _lastNotifications = new Dictionary<string, ImportantNotification>();

        private readonly Dictionary<String, String> _v4SupportEmails = new Dictionary<String, String>();

        /// <summary>
        /// Criteria for each message id, in configuration order; one id can carry several criteria,
        /// and one criteria object is shared by every id in its MessageId list.
        /// </summary>
        private readonly Dictionary<int, List<ImportantCriteria>> _rules = new Dictionary<int, List<ImportantCriteria>>();
        

        internal bool Load()
        {
            try
            {
                //Load configuration file
                Log.Info("Initialising Status Manager...");

                String rootFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                XDocument xDoc = null;
                // A plain ImportantNotifications.xml next to the service assembly takes priority;
                // the encrypted .xmlenc copy is read only when the plain file is absent.
                if (!File.Exists(Path.Combine(rootFolder, "ImportantNotifications.xml")))
                {
                    xDoc = XmlDecryptor.DecryptXML(Path.Combine(rootFolder, "ImportantNotifications.xmlenc"));
                }
                else
                {
                    xDoc = XDocument.Load(Path.Combine(rootFolder, "ImportantNotifications.xml"));
                }

                if (xDoc == null)
                {
                    Log.Error("Failed to load configuration file. The file is missing.");
                    return false;
                }

                // Validation happens before any rule is read, so an invalid file leaves _rules and
                // _v4SupportEmails empty.
                if (!ValidateXmlAgainstSchema(xDoc))
                {
                    return false;
                }

                var element = xDoc.Descendants("V4SupportEmails").FirstOrDefault();
                var elDoc = element;

                if (elDoc != null)
                {
                    // Every V4SupportEmail in the document is read, keyed by Country; a repeated
                    // Country makes Add throw, and the outer catch turns that into a false return.
                    foreach (var element2 in xDoc.Descendants("V4SupportEmail"))
                    {
                        _v4SupportEmails.Add(element2.Attribute("Country").Value, element2.Value);
                    }
                }

                foreach (var item in xDoc.Descendants("notificationGroup"))
                {
                    if (item.Attribute("Key") != null)
                    {
                        // The comma-separated parts are kept untrimmed; each is literal text or a
                        // ::Property reference resolved later by GetKey.
                        var keys = item.Attribute("Key").Value.Split(',');

                        //Check for all Law Severity Levels
                        foreach (var levels in item.Elements())
                        {
                            SeverityLevel level;

                            //Parse Severity
                            if (levels.Name == "GreenLevel")
                            {
                                level = SeverityLevel.Normal;
                            }
                            else if (levels.Name == "AmberLevel")
                            {
                                level = SeverityLevel.Warning;
                            }
                            else if (levels.Name == "RedLevel")
                            {
                                level = SeverityLevel.Critical;
                            }
                            else
                            {
                                continue;
                            }

                            if (levels.Attribute("MessageId") != null)
                            {
                                var messages = levels.Attribute("MessageId").Value.Split(',');

                                var criteria = new ImportantCriteria(level, keys);

                                criteria.Actions = levels.Descendants("LinkActions").FirstOrDefault();
                                var suppressRepeated = levels.Attribute("SuppressRepeated");
                                DuplicateCriteria type = DuplicateCriteria.None;
                                // Case-insensitive; a missing or unparsable SuppressRepeated
                                // leaves the criterion at None, which FilterNotification ignores.
                                if (suppressRepeated != null && criteria.SuppressRepeated.TryParse(suppressRepeated.Value, true, ref type))
                                {
                                    criteria.SuppressRepeated = type;
                                }

                                //Add rules
                                foreach (var messageid in messages)
                                {
                                    var m = 0;
                                    // An entry is a single id or an inclusive range: "100,200-202"
                                    // adds 100, 200, 201 and 202. A range with extra dashes or
                                    // non-numbers, a reversed one such as "5-3", or an unparsable
                                    // single id adds nothing and logs nothing.
                                    if (messageid.Contains('-'))
                                    {
                                        var n = 0;
                                        var array = messageid.Split('-');
                                        if (array.Count() == 2 && int.TryParse(array[0], out m) && int.TryParse(array[1], out n))
                                        {
                                            for (int i = m; i <= n; i++) AddCriterion(i, criteria);
                                        }
                                    }
                                    else if (int.TryParse(messageid, out m))
                                    {
                                        AddCriterion(m, criteria);
                                    }
                                }
                            }
                        }
                    }
                }

                Log.Info("Status manager successfully initialised. ");

                return true;
            }
            catch (Exception ex)
            {
                var msg = "Failed to load configuration file " + ex.Message;
                Log.Error(msg, ex);
                return false;
            }
        }

        /// <summary>
        /// Appends rather than replaces, so the list for an id keeps criteria in the order Load
        /// meets them.
        /// </summary>
        private void AddCriterion(int x, ImportantCriteria criteria)    
        {
            if (_rules.Keys.Contains(x))
            {
                _rules[x].Add(criteria);
            }
            else
            {
                var list = new List<ImportantCriteria>();
                list.Add(criteria);
                _rules.Add(x, list);
            }            
        }

        /// <summary>
        /// Loads the XSD from the assembly's embedded resources and collects every validation
        /// message before deciding, so the log lists all errors at once; any exception, such as a
        /// missing resource, counts as invalid.
        /// </summary>
        private bool ValidateXmlAgainstSchema(XDocument doc)
        {
            try
            {
                var outputStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("EVVOTIA.V5.V5Monitor.Service.ImportantNotifications.xsd");

                using (TextReader tr = new StreamReader(outputStream))
                {
                    var schemas = new XmlSchemaSet();
                    schemas.Add(string.Empty, XmlReader.Create(tr));

                    var xmlValid = true;
                    var xmlError = string.Empty;

                    doc.Validate(schemas, (o, e) =>
                    {
                        xmlError += e.Message + "\r\n";
                        xmlValid = false;
                    });

                    if (!xmlValid)
                    {
                        string msg = "XML File failed validation against the schema. " + xmlError;
                        Log.Error(msg);
                    }
                    return xmlValid;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to validate xml against schema."+ex.Message, ex);
                return false;
            }            
        }

        /// <summary>
        /// Joins the parts with dots, replacing a part that starts with :: by the ToString of the
        /// note's public property of that name. For example "Disk" and "::MessageId" with MessageId
        /// 61135 give "Disk.61135". An unknown property is logged and adds nothing, though its dot
        /// stays, and any exception, including a null property value, yields an empty key.
        /// </summary>
        private string GetKey(Notification note, string[] values)
        {
            try
            {
                var key = "";
                for (int i = 0; i < values.Count(); i++)
                {
                    if (i > 0)
                    {
                        key += ".";
                    }
                    if (values[i].StartsWith("::"))
                    {
                        Log.DebugFormat("Resolving {0}", values[i]);
                        var pinfo = note.GetType().GetProperty(values[i].Substring(2));
                        if (pinfo == null)
                        {
                            Log.ErrorFormat("Property {0} not found {0}", values[i].Substring(2));
                        }
                        else
                        {
                            key += pinfo.GetValue(note, null).ToString();
                        }
                    }
                    else
                    {
                        key += values[i];
                    }
                }
                return key;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to resolve values. " + ex.Message, ex);
                return "";
            }
        }

        /// <summary>
        /// Sets note.Hidden when the note repeats the notification recorded for a criterion's key;
        /// it never clears Hidden, and a hidden note does not replace the recorded one.
        /// </summary>
        internal void FilterNotification(Notification note)
        {
            // Notes whose licence is hidden from the system are hidden outright, before any rule
            // is consulted.
            if (note.IsLicenceFromSystemHidden())
            {
                note.Hidden = true;
                return; // EXIT
            }

            var criterias = GetCriteriaList(note.MessageId);

            if (criterias == null)
            {
                return; // EXIT
            }

            foreach (var criteria in criterias)
            {
                ImportantNotification old;
                // Criteria with SuppressRepeated of None take no part in repeat tracking and leave
                // _lastNotifications untouched.
                if (criteria.SuppressRepeated == DuplicateCriteria.None)
                {
                    continue;
                }
                var key = GetKey(note, criteria.Keys);
                var isLocked = false;
                try
                {
                    Monitor.Enter(_lockStatusManagerLastNotification, ref isLocked);
                    if (_lastNotifications.TryGetValue(key, out old))
                    {
                        // ByTypeMessage hides only when the stored level equals this criterion's
                        // level and the message id and every parameter match; ByType hides on the
                        // level alone, so for a ByType Warning criterion a second note under the
                        // same key is hidden whatever its message.
                        if ((criteria.SuppressRepeated == DuplicateCriteria.ByTypeMessage &&
                             old.Level == criteria.Level && old.MessageId == note.MessageId &&
                             old.Parameters.ArrayEquals(note.Parameters)))
                        {
                            note.Hidden = true;
                        }
                        else if (criteria.SuppressRepeated == DuplicateCriteria.ByType &&
                                 old.Level == criteria.Level)
                        {
                            note.Hidden = true;
                        }
                        else
                        {
                            // Any note not treated as a repeat becomes the new reference for the
                            // key, so the next note is compared with it.
                            _lastNotifications[key] = new ImportantNotification(note, criteria.Level, null);
                        }
                    }
                    else
                    {
                        _lastNotifications[key] = new ImportantNotification(note, criteria.Level, null);
                    }
                }
                finally
                {
                    if (isLocked)
                    {
                        Monitor.Exit(_lockStatusManagerLastNotification);
                    }
                }
            }            
        }

        /// <summary>
        /// Applies each criterion for the note's message id to _importantNotifications, recomputes
        /// _level and raises OnStatusChanged once an entry has changed.
        /// </summary>
        internal void ProcessNotification(Notification note)
        {
            var criterias = GetCriteriaList(note.MessageId);

            //Criteria is null return early
            if (criterias == null)
            {
                return; // EXIT
            }

            var update = false;

            foreach (var criteria in criterias)
            {
                // Criteria for one message may resolve to different keys, so one note can touch
                // several entries.
                var file = GetKey(note, criteria.Keys);
                Log.InfoFormat("key={0}", file);

                bool lockTaken = false;
                try
                {
                    Monitor.Enter(LockStatusManager, ref lockTaken); // Note: we must ensure we exit the critical section in all return paths.

                    // for the purpose of 'clearing' the update notification, we are using a different notification method..
                    if ((criteria.Level == SeverityLevel.Normal) && (note.MessageId == NotificationLicensedProcedureInstalledMessageId 
                        || note.MessageId == NotificationV5UpdateInstalledMessageId || note.MessageId == NotificationV5UpdatePendingMessageId 
                        || note.MessageId == NotificationDUUpdatePendingMessageId || note.MessageId == NotificationV5DUUpdatePendingMessageId))
                    {
                        if (this._importantNotifications.ContainsKey(file))
                        {
                            this._importantNotifications.Remove(file);
                        }
                        this._importantNotifications.Add(file, new ImportantNotification(note, criteria.Level, criteria.Actions));
                        update = true;
                    }
                    else
                    if (criteria.Level == SeverityLevel.Normal)
                    {
                        if (this._importantNotifications.ContainsKey(file))
                        {
                            this._importantNotifications.Remove(file);
                            update = true;
                        }
                    }
                    else
                    {
                        // Warning and Critical criteria store the note unless the key already
                        // holds an entry with this same Parameters object.
                        if (!this._importantNotifications.ContainsKey(file) || this._importantNotifications[file].Parameters != note.Parameters)
                        {
                            this._importantNotifications[file] = new ImportantNotification(note, criteria.Level, criteria.Actions);
                            update = true;
                        }
                    }

                    // The overall level is the highest Level of all entries by the enum's order,
                    // or Normal when the dictionary is empty.
                    this._level = SeverityLevel.Normal;
                    foreach (ImportantNotification notification in this._importantNotifications.Values)
                    {
                        if (notification.Level > this._level)
                        {
                            this._level = notification.Level;
                        }
                    }
                    // update is not reset between criteria, so after the first change every later
                    // criterion raises the event again. Handlers run on this thread with the lock
                    // held; Monitor is re-entrant, so a handler may call GetStatus.
                    if ((update && (this.OnStatusChanged != null)))
                    {
                        this.OnStatusChanged();
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(LockStatusManager);
                    }
                }
            }            
        }

        /// <summary>
        /// Returns null when no rule names the id, which both callers treat as nothing to do.
        /// </summary>
        private List<ImportantCriteria> GetCriteriaList(int messageId)
        {
            List<ImportantCriteria> criterias;
            _rules.TryGetValue(messageId, out criterias);

            return criterias;
        }

        /// <summary>
        /// Returns the entries belonging to user or to SYSTEM, highest level first; the level is
        /// the first entry's, or Normal when none match. Both outputs are built under the shared
        /// lock, and the array is separate from the dictionary.
        /// </summary>
        internal void GetStatus(string user, out SeverityLevel _level, out ImportantNotification[] _notifications)
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(LockStatusManager, ref lockTaken); // Note: we must ensure we exit the critical section in all return paths.

                _level = SeverityLevel.Normal;

                _notifications = this._importantNotifications.Values.Where(n => n.User == user || n.User == "SYSTEM").OrderByDescending(n => n.Level).ToArray();

                if (_notifications.Length > 0)
                {
                    _level = _notifications.First().Level;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(LockStatusManager);
                }
            }
        }

        /// <summary>
        /// Removes Temporary entries without raising OnStatusChanged or recomputing _level, so
        /// _level can still reflect a removed entry until the next ProcessNotification.
        /// </summary>
        internal void ClearInfoNotifications()
        {
            // ToList copies the matches first so entries can be removed from the dictionary while
            // iterating, under the same lock as the other readers and writers.
            lock (LockStatusManager)
            {
                foreach (var note in this._importantNotifications.Where(kv => kv.Value.Type == NotificationType.Temporary).ToList())
                {
                    this._importantNotifications.Remove(note.Key);
                }
            }
        }
    }
}
