/*
 * Extends Notification with a severity level and an XML element of actions, and adds a private
 * helper that tests a numeric id against a comma-separated list of ids and ranges.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;

// ReSharper disable once CheckNamespace
namespace EVVOTIA.V5.V5Monitor.Shared
{
    public class ImportantNotification : Notification
    {
        public SeverityLevel Level { get; set; }
        public XElement Actions { get; set; }

        /// <summary>
        /// Defaults to Green with no actions.
        /// </summary>
        public ImportantNotification()
        {
            Level = SeverityLevel.Green;
            Actions = null;
        }

        public ImportantNotification(Notification note, SeverityLevel level, XElement actions)
            : base(note)
        {
            Level = level;
            Actions = actions;
        }

        /// <summary>
        /// Builds the set of every id the list names, then checks nId against it; e.g. "1,3-5" with
        /// nId 4 gives {1,3,4,5} and true. Malformed entries are skipped, a reversed range such as
        /// "5-3" adds nothing, and a null list throws inside the try, is logged and yields false.
        /// </summary>
        private bool Match(int nId, string strIds)
        {
            try
            {
                var set = new HashSet<int>();
                foreach (var word in strIds.Split(','))
                {
                    var id = 0;

                    if (word.Contains('-'))
                    {
                        // id range
                        var end = 0;
                        var words = word.Split('-');

                        if (words.Count() == 2
                            && int.TryParse(words[0], out id)
                            && int.TryParse(words[1], out end))
                        {
                            for (var i = id; i <= end; ++i)
                                set.Add(i);
                        }
                        continue;
                    }

                    // single id
                    if (int.TryParse(word, out id))
                        set.Add(id);
                }

                return set.Contains(nId);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to match id to range" + ex.Message, ex);
            }

            return false;
        }
    }
}
