using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using EVVOTIA.V5.Shared.Messaging.Interface;

namespace EVVOTIA.V5.Shared.Messaging
{
    /// <summary>
    /// Reads the message table (by default NotificationTexts.txt, embedded in this assembly) and
    /// fills a message's {0}, {1}, ... with its parameters; a parameter that was not given becomes
    /// empty. The table is in English, whatever language is asked for.
    /// </summary>
    public class NotificationManager : INotificationManager
    {
        private static readonly Regex Placeholder = new Regex(@"\{(\d+)\}");

        private readonly Dictionary<int, string> _texts = new Dictionary<int, string>();

        public NotificationManager()
            : this(null)
        {
        }

        /// <summary>
        /// Reads the table from the given file, or the embedded one when it is null.
        /// </summary>
        public NotificationManager(string messageTableFile)
        {
            using (var reader = messageTableFile == null
                ? new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("EVVOTIA.V5.Shared.Messaging.NotificationTexts.txt"))
                : new StreamReader(messageTableFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.Split(new[] { '\t' }, 2);
                    int id;
                    if (parts.Length == 2 && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                    {
                        _texts[id] = parts[1];
                    }
                }
            }
        }

        public string GetNotificationText(int id, string language, params object[] parameters)
        {
            string text;
            if (!_texts.TryGetValue(id, out text))
            {
                return string.Format(CultureInfo.InvariantCulture, "Message {0}", id);
            }

            return Placeholder.Replace(text, match =>
            {
                int index = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                return parameters != null && index < parameters.Length ? Convert.ToString(parameters[index], CultureInfo.CurrentCulture) : string.Empty;
            });
        }
    }
}
