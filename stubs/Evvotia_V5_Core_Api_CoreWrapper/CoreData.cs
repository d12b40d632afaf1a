// Stand-in for the vehicle database that the native vehicle-data core behind
// Evvotia_V5_Core_Api_CoreWrapper reads (not shipped): the data set in VehicleData.txt beside this
// assembly, its schema, databases, vehicles, options with their rules and stored queries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;

namespace Evvotia_V5_Core_Api_CoreWrapper
{
    internal class ElementDef
    {
        public int Id;
        public int ParentId;
        public bool IsSubject;
        public bool IsAttribute;
        public string Code;
        public string Abbreviation;
        public string Description;
        public SchemaType SchemaType;
        public DataType DataType;
        public ConditionType ConditionType;
        public int Precision;
        public bool InstanceKey;
        public int SchemaId;
        public List<KeyValuePair<string, string>> Allowed = new List<KeyValuePair<string, string>>();
        public List<CoreWrapperHistory> History = new List<CoreWrapperHistory>();
        public List<int> Related = new List<int>();

        public CoreWrapperItem ToItem()
        {
            return new CoreWrapperItem
            {
                coreId = Id,
                id = Id,
                dataType = (byte)DataType,
                schemaDataType = (int)SchemaType,
                schemaDataConditionType = (int)ConditionType,
                text = Code,
                fullDesc = Description,
                abbrDesc = Abbreviation,
                precision = Precision,
                isIndent = IsAttribute && !CoreData.Elements[ParentId].IsSubject,
                type = IsAttribute ? CoreWrapperItem.Type.Attribute : CoreWrapperItem.Type.Item
            };
        }
    }

    internal class SchemaDef
    {
        public int Id;
        public string Description;
        public bool Incentives;
        public List<ElementDef> Elements = new List<ElementDef>();
    }

    internal class VehicleDef
    {
        public int Uid;
        public int DataDate;
        public string Model;
        public Dictionary<int, List<object>> Values = new Dictionary<int, List<object>>();
    }

    internal class OptionDef
    {
        public int Index;
        public string Code;
        public string Description;
        public char Type;
        public float[] Prices = new float[CoreData.PriceSlots];

        /// <summary>The elements the vehicle takes when the option is built, with their values.</summary>
        public List<KeyValuePair<int, string>> Items = new List<KeyValuePair<int, string>>();

        public List<RuleDef> Rules = new List<RuleDef>();

        public OptionDef Copy()
        {
            var copy = (OptionDef)MemberwiseClone();
            copy.Prices = (float[])Prices.Clone();
            copy.Items = new List<KeyValuePair<int, string>>(Items);
            return copy;
        }
    }

    internal class RuleDef
    {
        public int Id;
        public int Level;
        public RelationshipType Type;
        public string Text;
        public List<NodeDef> Nodes = new List<NodeDef>();
    }

    internal class NodeDef
    {
        public NodeType Type;
        public int Target;
        public float[] Prices = new float[0];
        public List<NodeDef> Children = new List<NodeDef>();

        /// <summary>The option indexes of this node and the nodes under it that are of the given type.</summary>
        public IEnumerable<int> Targets(NodeType type)
        {
            return (Type == type ? new[] { Target } : new int[0]).Concat(Children.SelectMany(c => c.Targets(type)));
        }
    }

    /// <summary>
    /// A query's definition, as a task holds it and as it is stored.
    /// </summary>
    internal class QueryDef
    {
        public int Id;
        public string Name;
        public string Description;
        public List<int> Selections = new List<int>();
        public Dictionary<int, CoreSortOrder> SortOrders = new Dictionary<int, CoreSortOrder>();
        public Dictionary<int, ConditionCoreWrapper> Conditions = new Dictionary<int, ConditionCoreWrapper>();
        public Dictionary<int, List<string>> History = new Dictionary<int, List<string>>();
        public bool Append;
        public bool BuildSupport;
        public bool Options;
        public bool Unique;
        public bool AllMonths;
        public bool FullSpecs;
        public string Currency = "NTV";
        public string AlternateCurrency = "";
        public List<int> PriceChecks = CoreData.Preference("Core", "PriceChecks").Split(',').Select(int.Parse).ToList();

        public QueryDef Copy()
        {
            var copy = (QueryDef)MemberwiseClone();
            copy.Selections = new List<int>(Selections);
            copy.SortOrders = SortOrders.ToDictionary(s => s.Key, s => new CoreSortOrder { Type = s.Value.Type, Index = s.Value.Index });
            copy.Conditions = Conditions.ToDictionary(c => c.Key, c => c.Value.Copy());
            copy.History = History.ToDictionary(h => h.Key, h => new List<string>(h.Value));
            copy.PriceChecks = new List<int>(PriceChecks);
            return copy;
        }
    }

    internal class SegmentDef
    {
        public int Id;
        public string Name = "";
        public string Text = "";
        public string Type = ((char)SegmentType.Runtime).ToString();
        public bool UpToDate;
        public List<ConditionCoreWrapper> Conditions = new List<ConditionCoreWrapper>();

        /// <summary>The UIDs of the vehicles the segment held when it was last run.</summary>
        public HashSet<int> Members = new HashSet<int>();
    }

    internal class DatabaseDef
    {
        public string Name;
        public string Description = "";
        public string Updated = "";
        public bool Incentives;
        public int DefaultSubjectGroup;
        public List<int> SubjectGroups = new List<int>();
        public List<VehicleDef> Vehicles = new List<VehicleDef>();
        public List<QueryDef> Queries = new List<QueryDef>();
        public List<SegmentDef> Segments = new List<SegmentDef>();
        public List<int> SegmentOrder = new List<int>();
    }

    /// <summary>
    /// The data set, read once from VehicleData.txt beside this assembly (see the file's head for
    /// its format).
    /// </summary>
    internal static class CoreData
    {
        public const int PriceSlots = 3;

        public static readonly Dictionary<string, string> Preferences = new Dictionary<string, string>();
        public static readonly List<KeyValuePair<int, string>> PriceElements = new List<KeyValuePair<int, string>>();
        public static readonly Dictionary<string, string> Currencies = new Dictionary<string, string>();
        public static readonly Dictionary<int, SchemaDef> Schemas = new Dictionary<int, SchemaDef>();
        public static readonly Dictionary<int, ElementDef> Elements = new Dictionary<int, ElementDef>();
        public static readonly Dictionary<string, DatabaseDef> Databases = new Dictionary<string, DatabaseDef>(StringComparer.OrdinalIgnoreCase);
        public static readonly Dictionary<string, List<OptionDef>> Options = new Dictionary<string, List<OptionDef>>();

        static CoreData()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(CoreData).Assembly.Location), "VehicleData.txt");
            string section = null;
            string argument = null;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                if (line.StartsWith("["))
                {
                    string[] head = line.Trim('[', ']').Split(new[] { ' ' }, 2);
                    section = head[0];
                    argument = head.Length > 1 ? head[1] : null;
                    Begin(section, argument);
                    continue;
                }

                Read(section, argument, line.Split('|'));
            }
        }

        public static string Preference(string section, string key)
        {
            string value;
            return Preferences.TryGetValue(section + "|" + key, out value) ? value : string.Empty;
        }

        public static List<int> PreferenceIds(string key)
        {
            return Preference("Core", key).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
        }

        public static DatabaseDef Database(string name)
        {
            DatabaseDef database;
            if (name == null || !Databases.TryGetValue(name, out database))
            {
                throw new CoreException("Unknown database " + name);
            }
            return database;
        }

        public static ElementDef Element(int coreId)
        {
            ElementDef element;
            return Elements.TryGetValue(coreId, out element) ? element : null;
        }

        /// <summary>The element of the given schema type in a schema; null when it has none.</summary>
        public static ElementDef ElementOfType(int schemaId, SchemaType type)
        {
            return Elements.Values.FirstOrDefault(e => e.SchemaId == schemaId && e.SchemaType == type && !e.IsSubject);
        }

        /// <summary>
        /// A value of the data type from its text: "?" gives the unknown marker, an empty text (or
        /// the blank string marker) the blank one; dates are yyyyMMdd.
        /// </summary>
        public static object Parse(string text, DataType type)
        {
            if (text == ItemCoreWrapper.STR_UNKNOWN)
            {
                return Unknown(type);
            }
            if (string.IsNullOrEmpty(text) || text == ItemCoreWrapper.STR_BLANK)
            {
                return Blank(type);
            }
            switch (type)
            {
                case DataType.Long:
                    return int.Parse(text, CultureInfo.InvariantCulture);
                case DataType.Float:
                    return float.Parse(text, CultureInfo.InvariantCulture);
                case DataType.Date:
                    return DateTime.ParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture);
                default:
                    return text;
            }
        }

        /// <summary>A value of any type converted to the data type; null is blank.</summary>
        public static object Convert(object value, DataType type)
        {
            if (value == null)
            {
                return Blank(type);
            }
            if (value is string)
            {
                return Parse((string)value, type);
            }
            switch (type)
            {
                case DataType.Long:
                    return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case DataType.Float:
                    return System.Convert.ToSingle(value, CultureInfo.InvariantCulture);
                case DataType.Date:
                    return System.Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                default:
                    return Text(value);
            }
        }

        /// <summary>The text of a value: numbers with the invariant culture, dates as yyyyMMdd.</summary>
        public static string Text(object value)
        {
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            }
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static bool IsBlank(object value)
        {
            return value == null || value.Equals(ItemCoreWrapper.LONG_BLANK) || value.Equals(ItemCoreWrapper.FLOAT_BLANK)
                || value.Equals(ItemCoreWrapper.DATE_BLANK) || value.Equals(ItemCoreWrapper.STR_BLANK) || value.Equals(string.Empty);
        }

        public static bool IsUnknown(object value)
        {
            return value != null && (value.Equals(ItemCoreWrapper.LONG_UNKNOWN) || value.Equals(ItemCoreWrapper.FLOAT_UNKNOWN)
                || value.Equals(ItemCoreWrapper.DATE_UNKNOWN) || value.Equals(ItemCoreWrapper.STR_UNKNOWN));
        }

        private static object Blank(DataType type)
        {
            switch (type)
            {
                case DataType.Long:
                    return ItemCoreWrapper.LONG_BLANK;
                case DataType.Float:
                    return ItemCoreWrapper.FLOAT_BLANK;
                case DataType.Date:
                    return ItemCoreWrapper.DATE_BLANK;
                default:
                    return ItemCoreWrapper.STR_BLANK;
            }
        }

        private static object Unknown(DataType type)
        {
            switch (type)
            {
                case DataType.Long:
                    return ItemCoreWrapper.LONG_UNKNOWN;
                case DataType.Float:
                    return ItemCoreWrapper.FLOAT_UNKNOWN;
                case DataType.Date:
                    return ItemCoreWrapper.DATE_UNKNOWN;
                default:
                    return ItemCoreWrapper.STR_UNKNOWN;
            }
        }

        private static void Begin(string section, string argument)
        {
            if (section == "schema")
            {
                string[] fields = argument.Split('|');
                Schemas[int.Parse(fields[0])] = new SchemaDef { Id = int.Parse(fields[0]), Description = fields[1], Incentives = fields.Length > 2 && fields[2] == "incentives" };
            }
            else if (section == "database")
            {
                Databases[argument] = new DatabaseDef { Name = argument };
            }
            else if (section == "options")
            {
                Options[argument] = new List<OptionDef>();
            }
        }

        private static void Read(string section, string argument, string[] f)
        {
            switch (section)
            {
                case "preferences":
                    Preferences[f[0] + "|" + f[1]] = f[2];
                    break;
                case "prices":
                    PriceElements.Add(new KeyValuePair<int, string>(int.Parse(f[1]), f[2]));
                    break;
                case "currencies":
                    Currencies[f[0]] = f[1];
                    break;
                case "schema":
                    ReadElement(Schemas[int.Parse(argument.Split('|')[0])], f);
                    break;
                case "allowed":
                    Elements[int.Parse(f[0])].Allowed.Add(new KeyValuePair<string, string>(f[1], f[2]));
                    break;
                case "history":
                    Elements[int.Parse(f[0])].History.Add(new CoreWrapperHistory
                    {
                        dateTime = f[1],
                        type = (int)Enum.Parse(typeof(HistoryValueType), f[2]),
                        periodName = f[3]
                    });
                    break;
                case "related":
                    Elements[int.Parse(f[0])].Related.Add(int.Parse(f[1]));
                    break;
                case "database":
                    ReadDatabase(Databases[argument], f);
                    break;
                case "vehicles":
                    Databases[argument].Vehicles.Add(ReadVehicle(Databases[argument], f));
                    break;
                case "options":
                    ReadOption(Options[argument], f);
                    break;
                case "queries":
                    ReadQuery(Databases[argument], f);
                    break;
            }
        }

        private static void ReadElement(SchemaDef schema, string[] f)
        {
            var element = new ElementDef
            {
                IsSubject = f[0] == "subject",
                IsAttribute = f[0] == "attribute",
                Id = int.Parse(f[1]),
                ParentId = f[2].Length == 0 ? schema.Id : int.Parse(f[2]),
                Code = f[3],
                Abbreviation = f[4],
                Description = f[5],
                SchemaType = (SchemaType)Enum.Parse(typeof(SchemaType), f[6]),
                DataType = (DataType)Enum.Parse(typeof(DataType), f[7]),
                ConditionType = (ConditionType)Enum.Parse(typeof(ConditionType), f[8]),
                Precision = int.Parse(f[9]),
                InstanceKey = f[10] == "instancekey",
                SchemaId = schema.Id
            };
            schema.Elements.Add(element);
            Elements[element.Id] = element;
        }

        private static void ReadDatabase(DatabaseDef database, string[] f)
        {
            switch (f[0])
            {
                case "description":
                    database.Description = f[1];
                    break;
                case "updated":
                    database.Updated = f[1];
                    break;
                case "incentives":
                    database.Incentives = f[1] == "yes";
                    break;
                case "subjectgroup":
                    database.SubjectGroups.Add(int.Parse(f[1]));
                    if (database.DefaultSubjectGroup == 0)
                    {
                        database.DefaultSubjectGroup = int.Parse(f[1]);
                    }
                    break;
            }
        }

        private static VehicleDef ReadVehicle(DatabaseDef database, string[] f)
        {
            var vehicle = new VehicleDef { Uid = int.Parse(f[0]), DataDate = int.Parse(f[1]) };
            var uidElement = Elements.Values.First(e => e.SchemaType == SchemaType.UID);
            var dateElement = Elements.Values.First(e => e.SchemaType == SchemaType.DataDate);
            vehicle.Values[uidElement.Id] = new List<object> { vehicle.Uid };
            vehicle.Values[dateElement.Id] = new List<object> { Parse(f[1], DataType.Date) };
            foreach (string pair in f.Skip(2))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                ElementDef element = Elements[int.Parse(kv[0])];
                vehicle.Values[element.Id] = kv[1].Split(';').Select(v => Parse(v, element.DataType)).ToList();
                if (element.SchemaType == SchemaType.Model)
                {
                    vehicle.Model = kv[1];
                }
            }
            return vehicle;
        }

        private static void ReadOption(List<OptionDef> options, string[] f)
        {
            if (f[0] == "option")
            {
                var option = new OptionDef
                {
                    Index = int.Parse(f[1]),
                    Code = f[2],
                    Description = f[3],
                    Type = f[4][0],
                    Prices = f[5].Split(';').Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray()
                };
                foreach (string pair in f.Skip(6).Where(p => p.Length > 0))
                {
                    string[] kv = pair.Split('=');
                    option.Items.Add(new KeyValuePair<int, string>(int.Parse(kv[0]), kv[1]));
                }
                options.Add(option);
            }
            else
            {
                var rule = new RuleDef
                {
                    Id = int.Parse(f[2]),
                    Level = int.Parse(f[3]),
                    Type = (RelationshipType)Enum.Parse(typeof(RelationshipType), f[4]),
                    Text = f[5]
                };
                int position = 0;
                rule.Nodes.Add(ReadNode(f[6], ref position));
                options.First(o => o.Index == int.Parse(f[1])).Rules.Add(rule);
            }
        }

        /// <summary>
        /// Reads "TYPE(node, node, ...)" or "TYPE argument", where the argument is an option index
        /// or, for NEW_PRICE, prices separated by ";".
        /// </summary>
        private static NodeDef ReadNode(string text, ref int position)
        {
            int start = position;
            while (position < text.Length && (char.IsLetter(text[position]) || text[position] == '_'))
            {
                position++;
            }
            var node = new NodeDef { Type = (NodeType)Enum.Parse(typeof(NodeType), text.Substring(start, position - start)) };
            if (position < text.Length && text[position] == '(')
            {
                do
                {
                    position++;
                    while (text[position] == ' ')
                    {
                        position++;
                    }
                    node.Children.Add(ReadNode(text, ref position));
                }
                while (text[position] == ',');
                position++;
            }
            else
            {
                int end = text.IndexOfAny(new[] { ',', ')' }, position);
                string value = (end < 0 ? text.Substring(position) : text.Substring(position, end - position)).Trim();
                position = end < 0 ? text.Length : end;
                if (node.Type == NodeType.NEW_PRICE)
                {
                    node.Prices = value.Split(';').Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                }
                else
                {
                    node.Target = int.Parse(value);
                }
            }
            return node;
        }

        private static void ReadQuery(DatabaseDef database, string[] f)
        {
            if (f[0] == "query")
            {
                database.Queries.Add(new QueryDef { Id = int.Parse(f[1]), Name = f[2], Description = f[3] });
                return;
            }

            QueryDef query = database.Queries.First(q => q.Id == int.Parse(f[1]));
            int element = int.Parse(f[2]);
            if (f[0] == "condition")
            {
                query.Conditions[element] = new ConditionCoreWrapper
                {
                    itemId = element,
                    predicate = (OperatorType)Enum.Parse(typeof(OperatorType), f[3]),
                    isExclude = f[4] == "yes",
                    lstCriteria = f[5].Split(';').ToList()
                };
            }
            else
            {
                query.Selections.Add(element);
                var order = (SortOrder)Enum.Parse(typeof(SortOrder), f[3]);
                if (order != SortOrder.None)
                {
                    query.SortOrders[element] = new CoreSortOrder { Type = (int)order, Index = query.SortOrders.Count + 1 };
                }
            }
        }
    }
}
