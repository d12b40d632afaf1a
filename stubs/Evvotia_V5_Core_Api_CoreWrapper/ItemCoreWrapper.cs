// Stand-in for ItemCoreWrapper of the native vehicle-data core's wrapper
// (Evvotia_V5_Core_Api_CoreWrapper), which is not shipped: the schema and the values of the
// selected vehicle, from the data set.
using System;
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;

namespace Evvotia_V5_Core_Api_CoreWrapper
{
    public static class ItemCoreWrapper
    {
        /// <summary>The markers of a blank and an unknown value, per data type.</summary>
        public const int LONG_BLANK = int.MinValue;
        public const int LONG_UNKNOWN = int.MinValue + 1;
        public const float FLOAT_BLANK = -1.0e30f;
        public const float FLOAT_UNKNOWN = -2.0e30f;
        public const string STR_BLANK = " ";
        public const string STR_UNKNOWN = "?";
        public static readonly DateTime DATE_BLANK = DateTime.MinValue;
        public static readonly DateTime DATE_UNKNOWN = DateTime.MinValue.AddDays(1);

        /// <summary>
        /// A subject's items and attributes in schema order, each item followed by its own
        /// (indented) attributes.
        /// </summary>
        public static IDictionary<int, CoreWrapperItem> GetItems(string databaseName, int subjectCoreId)
        {
            CoreData.Database(databaseName);
            var items = new Dictionary<int, CoreWrapperItem>();
            foreach (ElementDef element in CoreData.Elements.Values.Where(e => !e.IsSubject))
            {
                if (element.ParentId == subjectCoreId || CoreData.Elements[element.ParentId].ParentId == subjectCoreId && !CoreData.Elements[element.ParentId].IsSubject)
                {
                    items.Add(element.Id, element.ToItem());
                }
            }
            return items;
        }

        public static List<CoreWrapperValue> GetItemValues(int coreId)
        {
            ElementDef element = CoreData.Element(coreId);
            return GetItemValues(coreId, (int)(element == null ? DataType.String : element.DataType));
        }

        /// <summary>The selected vehicle's values of the element, as the data type given; none when no vehicle is selected.</summary>
        public static List<CoreWrapperValue> GetItemValues(int coreId, int dataType)
        {
            ResultVehicle vehicle = CoreEngine.CurrentVehicle;
            if (vehicle == null)
            {
                return new List<CoreWrapperValue>();
            }
            List<CoreWrapperValue> stored;
            if (!vehicle.Values.TryGetValue(coreId, out stored))
            {
                stored = CoreEngine.ValuesOf(CoreEngine.CurrentTask.Database, vehicle.Uid, id => new List<object>(), coreId)
                    .Select(v => new CoreWrapperValue { Value = v }).ToList();
            }
            return stored.Select(v => new CoreWrapperValue { Value = CoreData.Convert(v.Value, (DataType)dataType), EditFlag = v.EditFlag }).ToList();
        }

        /// <summary>
        /// The element's allowed values (value to description): all of them, or only those the
        /// vehicles of the selected task's database hold. The segment element allows the
        /// database's segments.
        /// </summary>
        public static Dictionary<string, string> GetAllowValues(int coreId, int id, int dataType, bool allValues)
        {
            ElementDef element = CoreData.Element(coreId);
            TaskState task = CoreEngine.CurrentTask;
            IEnumerable<KeyValuePair<string, string>> values = element == null ? Enumerable.Empty<KeyValuePair<string, string>>() : element.Allowed;
            if (element != null && element.SchemaType == SchemaType.Segments && task != null)
            {
                values = task.Database.Segments.Select(s => new KeyValuePair<string, string>(s.Id.ToString(), s.Name));
            }
            else if (!allValues && task != null)
            {
                var held = new HashSet<string>(task.Database.Vehicles.SelectMany(v => CoreEngine.ValuesOf(task.Database, v.Uid,
                    c => v.Values.ContainsKey(c) ? v.Values[c] : new List<object>(), coreId)).Select(CoreData.Text));
                values = values.Where(v => held.Contains(v.Key));
            }
            return values.ToDictionary(v => v.Key, v => v.Value);
        }

        public static List<CoreWrapperHistory> GetAllowedHistoryPeriods(int coreId)
        {
            ElementDef element = CoreData.Element(coreId);
            return element == null ? new List<CoreWrapperHistory>() : element.History.ToList();
        }

        /// <summary>Elements that hold copies of this one's values; this data set has none.</summary>
        public static List<int> GetDuplicates(int coreId)
        {
            return new List<int>();
        }

        /// <summary>The description of an allowed value; other values as they are.</summary>
        public static object GetFullItemValue(int coreId, string value)
        {
            ElementDef element = CoreData.Element(coreId);
            TaskState task = CoreEngine.CurrentTask;
            if (element != null && element.SchemaType == SchemaType.Segments && task != null)
            {
                SegmentDef segment = task.Database.Segments.FirstOrDefault(s => s.Id.ToString() == value);
                return segment == null ? value : segment.Name;
            }
            KeyValuePair<string, string> allowed = element == null ? default(KeyValuePair<string, string>) : element.Allowed.FirstOrDefault(a => a.Key == value);
            return allowed.Key == null ? value : allowed.Value;
        }

        /// <summary>The options of the selected vehicle that fit the element.</summary>
        public static List<OptionCoreWrapper> GetOptionsForItem(int coreId)
        {
            ResultVehicle vehicle = CoreEngine.RequireCurrentVehicle();
            return vehicle.Options.Where(o => o.Def.Items.Any(i => i.Key == coreId)).Select(o => VehicleCoreWrapper.ToCore(vehicle, o)).ToList();
        }

        /// <summary>The name of a price type (PriceDataType), by its slot.</summary>
        public static string GetPriceDescription(int priceType)
        {
            int slot = priceType - (int)PriceDataType.MAIN_PRICE;
            return slot >= 0 && slot < CoreData.PriceElements.Count ? CoreData.PriceElements[slot].Value : string.Empty;
        }

        /// <summary>Whether the attribute tells the instances of its item apart, so that more may be added.</summary>
        public static bool IsInstanceKey(int coreId)
        {
            ElementDef element = CoreData.Element(coreId);
            return element != null && element.InstanceKey;
        }

        /// <summary>The core id of the element's parent.</summary>
        public static int ItemIndexFromId(int coreId)
        {
            ElementDef element = CoreData.Element(coreId);
            return element == null ? 0 : element.ParentId;
        }

        /// <summary>
        /// Writes values into the selected vehicle. The values run instance by instance, one per
        /// id in each instance; each flag goes with the value at its position.
        /// </summary>
        public static void SaveItemValues(List<int> ids, List<object> values, List<byte> flags)
        {
            ResultVehicle vehicle = CoreEngine.RequireCurrentVehicle();
            int instances = ids.Count == 0 ? 0 : values.Count / ids.Count;
            for (int j = 0; j < ids.Count; j++)
            {
                ElementDef element = CoreData.Element(ids[j]);
                if (element == null)
                {
                    throw new CoreException("Unknown element " + ids[j]);
                }
                var stored = new List<CoreWrapperValue>();
                for (int i = 0; i < instances; i++)
                {
                    int position = i * ids.Count + j;
                    stored.Add(new CoreWrapperValue { Value = CoreData.Convert(values[position], element.DataType), EditFlag = position < flags.Count ? flags[position] : (byte)0 });
                }
                vehicle.Values[ids[j]] = stored;
            }
            vehicle.Edited = true;
        }

        /// <summary>Removes count instances of the element from the selected vehicle, from the 1-based instance on.</summary>
        public static void DeleteStandardEquipment(int coreId, int instance, int count)
        {
            ResultVehicle vehicle = CoreEngine.RequireCurrentVehicle();
            List<CoreWrapperValue> stored;
            if (vehicle.Values.TryGetValue(coreId, out stored) && instance >= 1 && instance <= stored.Count)
            {
                stored.RemoveRange(instance - 1, Math.Min(count, stored.Count - instance + 1));
                vehicle.Edited = true;
            }
        }
    }
}
