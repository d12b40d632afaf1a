/*
 * A key and a database name; when serialized with Newtonsoft.Json, only Database is written.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using EVVOTIA.V5.Shared.UI.Languages;


namespace EVVOTIA.V5.Core.UI
{
    public class SegmentManagerStatsInfo
    {
        [Newtonsoft.Json.JsonIgnore]
        public string Key
        {
            get;
            set;
        }

        public string Database
        {
            get;
            set;
        }
    }
}
