// Stand-in for QueryCoreWrapper of the native vehicle-data core's wrapper
// (Evvotia_V5_Core_Api_CoreWrapper), which is not shipped: a task's query (selections, sort orders,
// conditions, history, flags, price settings), its run and its result.
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;

namespace Evvotia_V5_Core_Api_CoreWrapper
{
    public class QueryCoreWrapper
    {
        /// <summary>The task whose query this wraps.</summary>
        public byte id;

        public QueryCoreWrapper(byte taskId)
        {
            id = taskId;
        }

        private TaskState Task
        {
            get { return CoreEngine.Task(id); }
        }

        private QueryDef Query
        {
            get { return Task.Query; }
        }

        public void SelectTask()
        {
            CoreEngine.CurrentTaskId = Task.Id;
        }

        /// <summary>Selects the task and, in it, the result vehicle with this index.</summary>
        public void SelectVehicle(int index)
        {
            SelectTask();
            Task.Current = Task.Vehicle(index);
        }

        public void ClearSelections()
        {
            Query.Selections.Clear();
            Query.SortOrders.Clear();
        }

        public void SaveSelection(int coreId, bool selected)
        {
            Query.Selections.Remove(coreId);
            if (selected)
            {
                Query.Selections.Add(coreId);
            }
        }

        public List<int> LoadSelections()
        {
            return Query.Selections.ToList();
        }

        /// <summary>Sorts by the element; each call ranks after the sort orders saved before it.</summary>
        public void SaveSortOrder(int coreId, int sortOrder)
        {
            Query.SortOrders.Remove(coreId);
            Query.SortOrders[coreId] = new CoreSortOrder { Type = sortOrder, Index = Query.SortOrders.Count + 1 };
        }

        public CoreSortOrder LoadSortOrder(int coreId)
        {
            CoreSortOrder order;
            return Query.SortOrders.TryGetValue(coreId, out order) ? new CoreSortOrder { Type = order.Type, Index = order.Index } : new CoreSortOrder();
        }

        /// <summary>Sets the element's condition; null removes it.</summary>
        public void SaveCondition(int coreId, ConditionCoreWrapper condition, bool global)
        {
            Query.Conditions.Remove(coreId);
            if (condition != null)
            {
                ConditionCoreWrapper copy = condition.Copy();
                copy.itemId = coreId;
                copy.isGlobal = global;
                Query.Conditions[coreId] = copy;
            }
        }

        /// <summary>The elements that have a condition.</summary>
        public List<int> LoadConditions()
        {
            return Query.Conditions.Keys.ToList();
        }

        public ConditionCoreWrapper LoadItemConditions(int coreId)
        {
            ConditionCoreWrapper condition;
            return Query.Conditions.TryGetValue(coreId, out condition) ? condition.Copy() : new ConditionCoreWrapper { itemId = coreId };
        }

        /// <summary>The elements every query selects (schema ids).</summary>
        public List<int> LoadDefaultSelections()
        {
            return CoreData.PreferenceIds("DefaultSelections");
        }

        /// <summary>The elements that have history periods.</summary>
        public List<int> LoadHistory()
        {
            return Query.History.Keys.ToList();
        }

        /// <summary>Sets the element's history periods (yyyyPP); null removes them.</summary>
        public void SaveHistory(int coreId, List<string> periods)
        {
            Query.History.Remove(coreId);
            if (periods != null)
            {
                Query.History[coreId] = periods.ToList();
            }
        }

        public List<string> LoadItemHistory(int coreId)
        {
            List<string> periods;
            return Query.History.TryGetValue(coreId, out periods) ? periods.ToList() : new List<string>();
        }

        /// <summary>Runs the query and returns its Query_RunState.</summary>
        public int RunQuery(bool appendMode, bool buildSupport, bool options)
        {
            Query.Append = appendMode;
            Query.BuildSupport = buildSupport;
            Query.Options = options;
            return CoreEngine.Run(Task, appendMode);
        }

        /// <summary>The indexes of the result's vehicles, in the result's order.</summary>
        public List<int> GetSortedVehicleIndexes()
        {
            return Task.Results.Select(v => v.Index).ToList();
        }

        /// <summary>Puts the result in the order of these indexes; vehicles not named follow in their order.</summary>
        public void SetSortedVehicleIndexes(List<int> indexes)
        {
            List<ResultVehicle> ordered = indexes.Select(i => Task.Results.FirstOrDefault(v => v.Index == i)).Where(v => v != null).Distinct().ToList();
            Task.Results = ordered.Concat(Task.Results.Except(ordered)).ToList();
        }

        public void DeleteVehicle(int index)
        {
            ResultVehicle vehicle = Task.Vehicle(index);
            Task.Results.Remove(vehicle);
            if (Task.Current == vehicle)
            {
                Task.Current = null;
            }
            if (Task.Benchmark == index)
            {
                Task.Benchmark = 0;
            }
        }

        /// <summary>Deletes the vehicles; false when one of them is not in the result.</summary>
        public bool DeleteVehicles(IEnumerable<int> indexes)
        {
            bool all = true;
            foreach (int index in indexes.ToList())
            {
                if (Task.Results.Any(v => v.Index == index))
                {
                    DeleteVehicle(index);
                }
                else
                {
                    all = false;
                }
            }
            return all;
        }

        /// <summary>Turns the result into a basket: the query's conditions become the result's UIDs.</summary>
        public void ConvertQueryToBasket()
        {
            ElementDef uid = CoreData.ElementOfType(Task.SubjectGroup, SchemaType.UID);
            Query.Conditions.Clear();
            Query.Conditions[uid.Id] = new ConditionCoreWrapper
            {
                itemId = uid.Id,
                predicate = OperatorType.In,
                lstCriteria = Task.Results.Select(v => v.Uid.ToString()).Distinct().ToList()
            };
        }

        /// <summary>Whether the result holds more vehicles than allowed; 0 or less allows the data set's maximum, which is returned.</summary>
        public bool MaxNoOfVehicleExceeded(ref int maxNoOfVehiclesAllowed)
        {
            if (maxNoOfVehiclesAllowed <= 0)
            {
                maxNoOfVehiclesAllowed = int.Parse(CoreData.Preference("Core", "MaxNoOfVehicles"));
            }
            return Task.Results.Count > maxNoOfVehiclesAllowed;
        }

        public string GetQueryName()
        {
            return Query.Name;
        }

        public void SetQueryName(string name)
        {
            Query.Name = name;
        }

        public bool IsAppendMode()
        {
            return Query.Append;
        }

        public void SetAppendMode(bool appendMode)
        {
            Query.Append = appendMode;
        }

        public void SetBuildSupport(bool buildSupport)
        {
            Query.BuildSupport = buildSupport;
        }

        public bool IsOptionsOn()
        {
            return Query.Options;
        }

        public void SetOptions(bool options)
        {
            Query.Options = options;
        }

        public bool IsUnique()
        {
            return Query.Unique;
        }

        public void SetUnique(bool unique)
        {
            Query.Unique = unique;
        }

        public bool GetAllMonthsFlag()
        {
            return Query.AllMonths;
        }

        public void SetAllMonthsFlag(bool allMonths)
        {
            Query.AllMonths = allMonths;
        }

        public bool IsFullSpecsFilter()
        {
            return Query.FullSpecs;
        }

        public void SetFullSpecsFilter(bool fullSpecs)
        {
            Query.FullSpecs = fullSpecs;
        }

        public void GetQueryCurrency(ref string code, ref string name)
        {
            code = Query.Currency;
            name = CurrencyName(code);
        }

        public void SetQueryCurrency(string code)
        {
            Query.Currency = code;
        }

        public void GetAlternateCurrency(ref string code, ref string name)
        {
            code = Query.AlternateCurrency;
            name = CurrencyName(code);
        }

        public void SetAlternateCurrency(string code)
        {
            Query.AlternateCurrency = code ?? string.Empty;
        }

        /// <summary>Currency codes and names.</summary>
        public IDictionary<string, string> GetAvailableCurrencies()
        {
            return new Dictionary<string, string>(CoreData.Currencies);
        }

        /// <summary>One flag per price slot: above 0 when the query includes that price type.</summary>
        public List<int> GetPriceChecks()
        {
            return Query.PriceChecks.ToList();
        }

        public void SetPriceChecks(List<int> priceChecks)
        {
            Query.PriceChecks = priceChecks.ToList();
        }

        /// <summary>
        /// Tells the core the currency may have changed, so that it refreshes its prices. The data
        /// set holds its prices in one currency, so there is nothing to refresh.
        /// </summary>
        public void SetCurrencyChangedFlag(int queryId, string code)
        {
        }

        private static string CurrencyName(string code)
        {
            string name;
            return code != null && CoreData.Currencies.TryGetValue(code, out name) ? name : string.Empty;
        }
    }
}
