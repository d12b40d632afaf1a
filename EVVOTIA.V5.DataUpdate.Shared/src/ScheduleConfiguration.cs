using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// When a database's downloads or installs run.
    /// </summary>
    [DataContract]
    public class ScheduleConfiguration
    {
        /// <summary>
        /// The UI and the service spell the kinds of schedule differently; each spelling is a
        /// same-value alias.
        /// </summary>
        public enum ScheduleType
        {
            /// <summary>Only when the user starts it.</summary>
            Manual = 0,

            /// <summary>As soon as there is something to do.</summary>
            Immediate = 1,
            Trigger = Immediate,

            /// <summary>Within the time windows of Schedules.</summary>
            Scheduled = 2,
            Recurrent = Scheduled,
            Timer = Scheduled
        }

        [DataMember]
        public ScheduleType Type { get; set; }

        [DataMember]
        public List<Schedule> Schedules { get; set; }
    }
}
