using System.Runtime.Serialization;

namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// A time window: cron expressions for its start and its end, in a time zone (the local one
    /// when TimeZoneId is empty).
    /// </summary>
    [DataContract]
    public class Schedule
    {
        [DataMember]
        public string Start { get; set; }

        [DataMember]
        public string End { get; set; }

        [DataMember]
        public string TimeZoneId { get; set; }
    }
}
