/*
 * Wraps a period id string whose first four characters are a year and next two a period, for
 * example "123405" gives Year 1234 and Period 5.
 */
using System;

namespace EVVOTIA.V5.Core.Api
{
    using IHistoryValue = Interface.IHistoryValue;

    public class HistoryValue : Interface.IHistoryValue
    {
        private String _periodId;
        internal HistoryValue(String dt, Interface.HistoryValueType ht, String periodName)
        {
            this.Type = ht;
            this.Name = periodName;
            _periodId = dt;
        }

        public Interface.HistoryValueType Type { get; internal set; }
        public int Year
        {
            get { return Convert.ToInt32(_periodId.Substring(0, 4)); }
        }
        public int Period
        {
            get { return Convert.ToInt32(_periodId.Substring(4, 2)); }
        }
        public String Name { get; internal set; }
        internal String Id { get { return _periodId; } }
        public override String ToString()
        {
            return _periodId;
        }
        public override bool Equals(object obj)
        {
            // Equality compares only the raw period id, the same string ToString returns; type and
            // name are ignored.
            return obj is IHistoryValue && this.Id == (obj as HistoryValue).Id;
        }
    }
}
