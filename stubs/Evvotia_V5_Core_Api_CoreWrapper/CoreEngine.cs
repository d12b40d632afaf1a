// Stand-in for the state the native vehicle-data core behind Evvotia_V5_Core_Api_CoreWrapper keeps
// (not shipped): its tasks with their queries and results, the selected task and vehicle, and the
// running of queries and segments over the data set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using EVVOTIA.V5.Core.Api.Interface;

namespace Evvotia_V5_Core_Api_CoreWrapper
{
    /// <summary>
    /// A vehicle of a task's query result: a copy of a database vehicle (or a user-defined one)
    /// with its own values, options and state.
    /// </summary>
    internal class ResultVehicle
    {
        public int Index;
        public VehicleDef Source;
        public int Uid;
        public int DataDate;
        public int State;
        public bool Edited;
        public Dictionary<int, List<CoreWrapperValue>> Values;
        public List<OptionState> Options;

        public ResultVehicle(VehicleDef source, int index)
        {
            Index = index;
            Source = source;
            Uid = source.Uid;
            DataDate = source.DataDate;
            State = (int)VehicleStatus.InVehicleDatabase;
            Reset();
        }

        /// <summary>Goes back to the database's values, with no option built.</summary>
        public void Reset()
        {
            Values = Source.Values.ToDictionary(v => v.Key, v => v.Value.Select(x => new CoreWrapperValue { Value = x }).ToList());
            List<OptionDef> options;
            CoreData.Options.TryGetValue(Source.Model ?? string.Empty, out options);
            Options = (options ?? new List<OptionDef>()).Select(o => new OptionState(o.Copy())).ToList();
            Edited = false;
        }

        public ResultVehicle Copy(int index)
        {
            var copy = (ResultVehicle)MemberwiseClone();
            copy.Index = index;
            copy.Values = Values.ToDictionary(v => v.Key, v => v.Value.Select(x => new CoreWrapperValue { Value = x.Value, EditFlag = x.EditFlag }).ToList());
            copy.Options = Options.Select(o => o.Copy()).ToList();
            foreach (OptionState option in copy.Options.Where(o => o.IncludedBy != null))
            {
                option.IncludedBy = copy.Option(option.IncludedBy.Def.Index);
            }
            return copy;
        }

        public List<object> Get(int coreId)
        {
            List<CoreWrapperValue> values;
            return Values.TryGetValue(coreId, out values) ? values.Select(v => v.Value).ToList() : new List<object>();
        }

        public OptionState Option(int index)
        {
            return Options.FirstOrDefault(o => o.Def.Index == index);
        }
    }

    /// <summary>
    /// An option on a result vehicle: its build state and what building it changed.
    /// </summary>
    internal class OptionState
    {
        public OptionDef Def;
        public OptionBuildState BuildState;
        public OptionState IncludedBy;
        public Dictionary<int, List<CoreWrapperValue>> Replaced = new Dictionary<int, List<CoreWrapperValue>>();
        public float[] AddedPrices = new float[CoreData.PriceSlots];

        public OptionState(OptionDef def)
        {
            Def = def;
        }

        public bool IsBuilt
        {
            get { return BuildState == OptionBuildState.BUILT; }
        }

        public OptionState Copy()
        {
            var copy = (OptionState)MemberwiseClone();
            copy.Def = Def.Copy();
            copy.Replaced = new Dictionary<int, List<CoreWrapperValue>>(Replaced);
            copy.AddedPrices = (float[])AddedPrices.Clone();
            return copy;
        }
    }

    internal class TaskState
    {
        public byte Id;
        public DatabaseDef Database;
        public int SubjectGroup;
        public QueryDef Query = new QueryDef();
        public bool QueryExists;
        public List<ResultVehicle> Results = new List<ResultVehicle>();
        public ResultVehicle Current;
        public int Benchmark;
        public bool Wltp = true;

        public ResultVehicle Vehicle(int index)
        {
            ResultVehicle vehicle = Results.FirstOrDefault(v => v.Index == index);
            if (vehicle == null)
            {
                throw new CoreException("No vehicle " + index + " in task " + Id);
            }
            return vehicle;
        }

        public int NextIndex()
        {
            return Results.Count == 0 ? 1 : Results.Max(v => v.Index) + 1;
        }
    }

    internal static class CoreEngine
    {
        public static readonly Dictionary<byte, TaskState> Tasks = new Dictionary<byte, TaskState>();
        public static byte CurrentTaskId;
        public static int SessionKey;
        public static LogCoreWrapper.LogLevel LogLevel = LogCoreWrapper.LogLevel.Error;

        public static TaskState CurrentTask
        {
            get
            {
                TaskState task;
                return Tasks.TryGetValue(CurrentTaskId, out task) ? task : null;
            }
        }

        public static TaskState Task(byte id)
        {
            TaskState task;
            if (!Tasks.TryGetValue(id, out task))
            {
                throw new CoreException("No task " + id);
            }
            return task;
        }

        public static TaskState RequireCurrentTask()
        {
            return Task(CurrentTaskId);
        }

        public static ResultVehicle CurrentVehicle
        {
            get { return CurrentTask == null ? null : CurrentTask.Current; }
        }

        public static ResultVehicle RequireCurrentVehicle()
        {
            ResultVehicle vehicle = CurrentVehicle;
            if (vehicle == null)
            {
                throw new CoreException("No vehicle is selected");
            }
            return vehicle;
        }

        /// <summary>
        /// The values of an element on a vehicle; the segment element gives the ids of the
        /// segments that held the vehicle when they were last run.
        /// </summary>
        public static List<object> ValuesOf(DatabaseDef database, int uid, Func<int, List<object>> values, int coreId)
        {
            ElementDef element = CoreData.Element(coreId);
            if (element != null && element.SchemaType == SchemaType.Segments)
            {
                return database.Segments.Where(s => s.Members.Contains(uid)).Select(s => (object)s.Id.ToString(CultureInfo.InvariantCulture)).ToList();
            }
            return values(coreId);
        }

        /// <summary>Whether the values meet the condition; blank and unknown values meet only Undefined.</summary>
        public static bool Matches(List<object> values, ConditionCoreWrapper condition)
        {
            ElementDef element = CoreData.Element(condition.itemId);
            DataType type = element == null ? DataType.String : element.DataType;
            bool met;
            if (condition.predicate == OperatorType.Undefined)
            {
                met = values.Count == 0 || values.All(v => CoreData.IsUnknown(v) || CoreData.IsBlank(v));
            }
            else
            {
                met = values.Where(v => !CoreData.IsUnknown(v) && !CoreData.IsBlank(v)).Any(v => Meets(v, type, condition));
            }
            return met != condition.isExclude;
        }

        private static bool Meets(object value, DataType type, ConditionCoreWrapper condition)
        {
            List<string> criteria = condition.lstCriteria ?? new List<string>();
            switch (condition.predicate)
            {
                case OperatorType.Equals:
                case OperatorType.In:
                    return criteria.Any(c => Compare(value, c, type) == 0);
                case OperatorType.GreaterThan:
                    return criteria.Count > 0 && Compare(value, criteria[0], type) > 0;
                case OperatorType.LessThan:
                    return criteria.Count > 0 && Compare(value, criteria[0], type) < 0;
                case OperatorType.Between:
                    return criteria.Count > 1 && Compare(value, criteria[0], type) >= 0 && Compare(value, criteria[1], type) <= 0;
                case OperatorType.Like:
                    return criteria.Any(c => Regex.IsMatch(CoreData.Text(value), "^" + Regex.Escape(c).Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase));
                default:
                    return false;
            }
        }

        /// <summary>Compares a value with a criterion's text: numbers and dates by value, texts ignoring case.</summary>
        public static int Compare(object value, string criterion, DataType type)
        {
            switch (type)
            {
                case DataType.Long:
                case DataType.Float:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture).CompareTo(double.Parse(criterion, CultureInfo.InvariantCulture));
                case DataType.Date:
                case DataType.MONTH:
                    // A month is given as yyyyMM00 and compares by year and month.
                    string date = CoreData.Text(value);
                    return criterion.EndsWith("00") ? string.CompareOrdinal(date.Substring(0, 6), criterion.Substring(0, 6))
                        : string.CompareOrdinal(date, criterion);
                default:
                    return string.Compare(CoreData.Text(value), criterion, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Runs the task's query over its database: the vehicles meeting every condition, added to
        /// the result held (append) or replacing it, unique by UID if asked, sorted by the
        /// selections' sort orders in their priority.
        /// </summary>
        public static int Run(TaskState task, bool append)
        {
            DatabaseDef database = task.Database;
            List<VehicleDef> found = database.Vehicles
                .Where(v => task.Query.Conditions.Values.All(c => Matches(ValuesOf(database, v.Uid, id => Get(v, id), c.itemId), c)))
                .ToList();
            if (!append)
            {
                task.Results.Clear();
                task.Current = null;
            }
            foreach (VehicleDef vehicle in found)
            {
                if (task.Query.Unique && task.Results.Any(r => r.Uid == vehicle.Uid))
                {
                    continue;
                }
                task.Results.Add(new ResultVehicle(vehicle, task.NextIndex()));
            }
            Sort(task);
            task.QueryExists = true;
            return (int)Query_RunState.Query_RunState_Normal;
        }

        private static List<object> Get(VehicleDef vehicle, int coreId)
        {
            List<object> values;
            return vehicle.Values.TryGetValue(coreId, out values) ? values : new List<object>();
        }

        private static void Sort(TaskState task)
        {
            IOrderedEnumerable<ResultVehicle> sorted = null;
            foreach (KeyValuePair<int, CoreSortOrder> order in task.Query.SortOrders.OrderBy(s => s.Value.Index))
            {
                int coreId = order.Key;
                Func<ResultVehicle, object> key = v => v.Get(coreId).FirstOrDefault(x => !CoreData.IsBlank(x) && !CoreData.IsUnknown(x));
                IComparer<object> comparer = Comparer<object>.Create(CompareValues);
                bool descending = order.Value.Type == (int)SortOrder.Desc;
                sorted = sorted == null
                    ? (descending ? task.Results.OrderByDescending(key, comparer) : task.Results.OrderBy(key, comparer))
                    : (descending ? sorted.ThenByDescending(key, comparer) : sorted.ThenBy(key, comparer));
            }
            if (sorted != null)
            {
                task.Results = sorted.ToList();
            }
        }

        private static int CompareValues(object a, object b)
        {
            if (a == null || b == null)
            {
                return a == null ? (b == null ? 0 : 1) : -1;
            }
            return a is string ? string.Compare((string)a, (string)b, StringComparison.OrdinalIgnoreCase) : ((IComparable)a).CompareTo(b);
        }

        /// <summary>Marks the database vehicles that meet any of the segment's queries.</summary>
        public static void Run(DatabaseDef database, SegmentDef segment)
        {
            segment.Members = new HashSet<int>(database.Vehicles
                .Where(v => segment.Conditions.GroupBy(c => c.queryId)
                    .Any(q => q.All(c => Matches(ValuesOf(database, v.Uid, id => Get(v, id), c.itemId), c))))
                .Select(v => v.Uid));
            segment.UpToDate = true;
        }
    }
}
