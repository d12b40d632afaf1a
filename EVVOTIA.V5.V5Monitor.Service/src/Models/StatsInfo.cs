/*
 * Plain statistics record with no serialization attributes; Values is typed object, so whoever
 * fills it decides its shape.
 */
namespace EVVOTIA.V5.V5Monitor.Service.Models
{
    public class StatsInfo
    {
        public int LicenceNo { get; set; }
        public string Key { get; set; }
        public int Count { get; set; }
        public object Values { get; set; }
        public int MaxId { get; set; }

    }
}
