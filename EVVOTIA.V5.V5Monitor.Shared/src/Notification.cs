/*
 * Holds one notification message with its type, sender, origin, message id and parameters, plus
 * flags for hiding and relaying. A copy constructor duplicates every field. Two helpers read
 * installation settings: one decides whether a system licence message from the server is
 * suppressed, and the other expands {Name} placeholders in text from the notification's own public
 * properties or from a few settings values.
 */
namespace EVVOTIA.V5.V5Monitor.Shared
{
    using System;
    using System.Text.RegularExpressions;
    using System.Reflection;
    using EVVOTIA.V5.Shared.Settings;
    using log4net;

    public class Notification
    {
        /// <summary>
        /// The logger is named after the declaring type found by reflection; because it is
        /// protected and static, derived classes write through the same logger.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// User name that marks a server notification as coming from the system; it is compared
        /// with User ignoring case.
        /// </summary>
        private const string SystemTxt = "SYSTEM";

        private uint id;
        private NotificationType type;
        private DateTime sent;
        private NotificationSource sender;
        private string user;
        private string computer;
        private int messageId;
        private string database;
        private object[] _parameters;

        /// <summary>
        /// Sent is stamped with local time at construction, and Version and Build start empty
        /// rather than null; Licence, User and the other strings stay null until set.
        /// </summary>
        public Notification()
        {
            this.Hidden = false;
            this.Relayed = false;
            this.RelayFail = false;
            this.sent = DateTime.Now;
            this.Version = string.Empty;
            this.Build = string.Empty;
        }

        /// <summary>
        /// Copies field by field. Parameters is an array, so the copy shares the same array object
        /// with the source, and changing an element shows through both. A null note throws
        /// NullReferenceException.
        /// </summary>
        public Notification(Notification note)
        {
            this.id = note.id;
            this.type = note.type;
            this.sent = note.sent;
            this.sender = note.sender;
            this._parameters = note._parameters;
            this.user = note.user;
            this.computer = note.computer;
            this.messageId = note.messageId;
            this.database = note.database;
            this.Hidden = note.Hidden;
            this.Relayed = note.Relayed;
            this.RelayFail = note.RelayFail;
            this.Licence = note.Licence;
            this.Version = note.Version;
            this.Build = note.Build;
        }

        #region get set methods

        public uint ID { get { return this.id; } set { this.id = value; } }

        public NotificationType Type { get { return this.type; } set { this.type = value; } }

        public DateTime Sent { get { return this.sent; } set { this.sent = value; } }

        public NotificationSource Sender { get { return this.sender; } set { this.sender = value; } }

        public string User { get { return this.user; } set { this.user = value; } }

        public string Computer { get { return this.computer; } set { this.computer = value; } }

        public string Database { get { return this.database; } set { this.database = value; } }

        public int MessageId { get { return this.messageId; } set { this.messageId = value; } }

        public object[] Parameters { get { return this._parameters; } set { this._parameters = value; } }

        public bool Hidden { get; set; }

        public bool Relayed { get; set; }

        public bool RelayFail { get; set; }

        public string Licence { get; set; }

        public string Version { get; set; }

        public string Build { get; set; }

        #endregion

        #region Utility methods

        /// <summary>
        /// Determines whether [is licence from system hidden].
        /// </summary>
        public bool IsLicenceFromSystemHidden()
        {
            // True when no client path is configured; only then can the ShowSystemLicence setting
            // switch hiding off.
            bool overRiden = String.IsNullOrEmpty(V5Settings.V5ClientPath);

            var evvotiaSettingsProvider = new EVVOTIASettingsProvider();
            bool showSystemLicence = evvotiaSettingsProvider.Query(SourceSettings.User, "DU", "ShowSystemLicence", false);
            // Hiding is considered unless the client path is empty and ShowSystemLicence is true
            // at the same time. For example, with path "" and the setting true, this block is
            // skipped and the method returns false.
            if (!overRiden || showSystemLicence == false)
            {
                //From system and not included in valid messages update config, should not show.
                if (this.Sender == NotificationSource.Server)
                {
                    // Case-insensitive, so "system" from the server also counts; a null User does
                    // not match.
                    if (SystemTxt.Equals(this.User, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Evaluates the parameter.
        /// </summary>
        public string EvaluateParam(string value)
        {
            try
            {
                // Replacements accumulate in newValue while matches come from the untouched value,
                // so substituted text is never scanned again for further placeholders.
                string newValue = value;

                //Finds anything within the brakets {}.
                MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(value, @"(?<=\{)([^\}]+)(?=\})");

                // Lookarounds in the pattern leave the braces out of each match, e.g. "Built
                // {Build}" gives the match "Build", which is why braces are added back before each
                // Replace.
                foreach (Match match in matches)
                {
                    // The lookup uses the runtime type and is case-sensitive, so "{build}" finds
                    // no property and falls through to the switch; names unknown there are left in
                    // the text as they are.
                    PropertyInfo info = this.GetType().GetProperty(match.Value);
                    if (info != null)
                    {
                        // Replace swaps every occurrence, so a name repeated in the text is
                        // handled on its first match and later matches change nothing.
                        // Convert.ToString turns a null property value into an empty string.
                        newValue = newValue.Replace('{' + match.Value + '}', Convert.ToString(info.GetValue(this, null)));
                    }
                    else
                    {
                        // Special tokens match ignoring case; e.g. "{DateTimeNow}" becomes the
                        // current local time in the current culture's default format.
                        switch (match.Value.ToUpper())
                        {
                            case "DATETIMENOW":
                                newValue = newValue.Replace('{' + match.Value + '}', DateTime.Now.ToString());
                                break;
                            case "INSTALLEDBYUSER":
                                newValue = newValue.Replace('{' + match.Value + '}', V5Settings.InstalledByUser);
                                break;
                            case "PREVIOUSBUILD":
                                newValue = newValue.Replace('{' + match.Value + '}', V5Settings.PreviousBuild);
                                break;
                        }
                    }
                }

                return newValue;
            }
            catch (Exception e)
            {
                // Reached for example when value is null, since Regex.Matches rejects null input,
                // or when a property getter throws.
                Log.Error("Failed to evaluate the parameter value. " + e.Message, e);
            }

            // On failure the caller gets the original text unchanged, not a partly substituted
            // string.
            return value;
        }

        #endregion Utility methods
    }
}
