/*
 * Holds one procedure's descriptive and licence data: id, title, texts, file and method details,
 * licence start and expiry dates, and flags. Count is the only value that can change after
 * construction, apart from flags added by SetProcFlags. Sorting through IComparable puts
 * procedures in descending order of Count.
 */
using System;

namespace EVVOTIA.V5.Shared.Configuration.System.Procedure
{
    public class Procedure :IComparable<Procedure>
    {
        private string _id;

        private string _title;

        private string _description;

        private int _count;

        private bool _licensed;

        private string _file;

        private string _procname;

        private string _function;

        private string _evvotiaINIEntry;

        private DateTime? _date;

        /// <summary>
        /// Starts at the enum's zero value, because neither the constructor nor any other member
        /// resets it.
        /// </summary>
        private ProcFlags _procFlags;

        //licence related info
        private DateTime? _startDate;

        private DateTime? _expiryDate;

        public string Id
        {
            get { return _id; }
        }

        public string Title
        {
            get { return _title; }
        }

        public string Description
        {
            get { return _description; }
        }

        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }

        public bool Licensed
        {
            get { return _licensed; }
        }

        public DateTime? Date
        {
            get { return _date; }
        }

        public string File
        {
            get { return _file; }
        }

        public string Procname
        {
            get { return _procname; }
        }

        public string Function
        {
            get { return _function; }
        }

        public string evvotiaINIEntry
        {
            get { return _evvotiaINIEntry; }
        }

        public ProcFlags procFlags
        {
            get { return _procFlags; }
        }

        public DateTime? startDate
        {
            get { return _startDate; }
        }

        public DateTime? expiryDate
        {
            get { return _expiryDate; }
        }

        /// <summary>
        /// Only adds bits and never clears them. SetProcFlags(true, false, true) adds Specs and
        /// NoQuery, and a later call with all false leaves them set.
        /// </summary>
        public void SetProcFlags(bool specs, bool vol, bool noQuery)
        {
            if (specs)
            {
                _procFlags |= ProcFlags.Specs;
            }

            if (vol)
            {
                _procFlags |= ProcFlags.Vols;
            }

            if (noQuery)
            {
                _procFlags |= ProcFlags.NoQuery;
            }
        }

        /// <summary>
        /// The jatoinientry argument becomes evvotiaINIEntry. Flags are not set here, so they must
        /// be added afterwards through SetProcFlags.
        /// </summary>
        public Procedure(string id, string title, string description, int count, string file = "",
            string procname = "", string function = "", string jatoinientry = "", bool licensed = false,
            DateTime? startDate = null, DateTime? expiryDate = null,
            DateTime? date = null)
        {
            _id = id;
            _title = title;
            _description = description;
            _count = count;
            _licensed = licensed;
            _file = file;
            _procname = procname;
            _function = function;
            _evvotiaINIEntry = jatoinientry;
            _licensed = licensed;
            _startDate = startDate;
            _expiryDate = expiryDate;
            _date = date;
        }

        /// <summary>
        /// Reverses the count comparison. For counts 12 and 5, 12.CompareTo(5) is 1 and becomes -1,
        /// so 12 sorts first. A null other throws.
        /// </summary>
        int IComparable<Procedure>.CompareTo(Procedure other)
        {
            return (-1) * _count.CompareTo(other._count); // reversed order of popular searches
        }
    }
}
