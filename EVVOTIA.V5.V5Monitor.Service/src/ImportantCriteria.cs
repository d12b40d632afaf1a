/*
 * Holds one configured rule: the severity a matching message maps to, the key parts that group its
 * notifications, optional link actions and how repeats are suppressed.
 */
using EVVOTIA.V5.V5Monitor.Shared;
using System;
using System.Xml.Linq;

namespace EVVOTIA.V5.V5Monitor.Service
{
    public class ImportantCriteria
    {
        public SeverityLevel Level { get; set; }
        public String[] Keys { get; set; }
        public XElement Actions { get; set; }
        public DuplicateCriteria SuppressRepeated { get; set; }

        public ImportantCriteria(SeverityLevel level, String[] keys)
        {
            this.Level = level;
            this.Keys = keys;
            this.SuppressRepeated = DuplicateCriteria.None;
            this.Actions = null;
        }
    }    
}
