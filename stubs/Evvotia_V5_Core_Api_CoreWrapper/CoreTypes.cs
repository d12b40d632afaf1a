// Stand-in for the data types of the native vehicle-data core's managed wrapper
// (Evvotia_V5_Core_Api_CoreWrapper), which is not shipped: the records the Core API (015) passes
// to and from the core.
using System;
using System.Collections.Generic;
using EVVOTIA.V5.Core.Api.Interface;

namespace Evvotia_V5_Core_Api_CoreWrapper
{
    /// <summary>
    /// A schema element (subject, item or attribute), or an entry of an option. coreId is the
    /// core's key of the element, id its schema id; in this data set they are equal.
    /// </summary>
    public class CoreWrapperItem
    {
        public enum Type
        {
            Item = 0,
            Attribute = 1,
            ATTRIBUTE = Attribute
        }

        public int coreId;
        public int id;
        public byte dataType;

        /// <summary>A SchemaType value.</summary>
        public int schemaDataType;

        /// <summary>A ConditionType value.</summary>
        public int schemaDataConditionType;

        public string text;
        public string fullDesc;
        public string abbrDesc;
        public int precision;

        /// <summary>An attribute that belongs to the item before it.</summary>
        public bool isIndent;

        /// <summary>The entry's value, in an option.</summary>
        public string value;

        public Type type;

        internal CoreWrapperItem Copy()
        {
            return (CoreWrapperItem)MemberwiseClone();
        }
    }

    /// <summary>
    /// One value instance of the selected vehicle, with its edit flags (ValueEditState).
    /// </summary>
    public class CoreWrapperValue
    {
        public object Value { get; set; }

        public byte EditFlag { get; set; }
    }

    /// <summary>
    /// A history period: dateTime is the period id (yyyyPP), type a HistoryValueType value.
    /// </summary>
    public class CoreWrapperHistory
    {
        public string dateTime;
        public int type;
        public string periodName;
    }

    /// <summary>
    /// Names an option of a vehicle: id and optionIndex are its index on the vehicle, type its
    /// OptionType character.
    /// </summary>
    public class OptionHeaderCoreWrapper
    {
        public int id;
        public string code;
        public int optionIndex;
        public sbyte type;
    }

    /// <summary>
    /// An option with its entries (items, and after each item its indented attributes), its build
    /// state (an OptionBuildState value), one price per price slot and its rules.
    /// </summary>
    public class OptionCoreWrapper : OptionHeaderCoreWrapper
    {
        public List<CoreWrapperItem> optionItems = new List<CoreWrapperItem>();
        public string description;
        public int buildState;
        public float[] prices = new float[CoreData.PriceSlots];
        public List<CoreOptionRelationship> relationships = new List<CoreOptionRelationship>();
    }

    /// <summary>
    /// A rule of an option; relType is a RelationshipType value, indentLevel 1 for a rule of its
    /// own and n for one under the last rule of level n - 1.
    /// </summary>
    public class CoreOptionRelationship
    {
        public int id;
        public int relType;
        public string relationText;
        public int indentLevel;
        public List<CoreRelationshipNode> children = new List<CoreRelationshipNode>();
    }

    /// <summary>
    /// A node of a rule: an operator, an option (by index), an item with attribute values (by
    /// core id) or new prices.
    /// </summary>
    public class CoreRelationshipNode
    {
        public NodeType nodeType;
        public int itemIdOrIndex;
        public string attributeValue;
        public float[] newPrices = new float[0];
        public List<CoreRelationshipNode> children = new List<CoreRelationshipNode>();
    }

    /// <summary>
    /// A condition on one element (itemId, a core id); itemDataType and queryId are kept for
    /// segments, whose conditions are grouped by queryId.
    /// </summary>
    public class ConditionCoreWrapper
    {
        public List<string> lstCriteria = new List<string>();
        public bool isExclude;
        public OperatorType predicate;
        public bool isGlobal;
        public int itemId;
        public string itemDataType;
        public int queryId;

        internal ConditionCoreWrapper Copy()
        {
            var copy = (ConditionCoreWrapper)MemberwiseClone();
            copy.lstCriteria = lstCriteria == null ? new List<string>() : new List<string>(lstCriteria);
            return copy;
        }
    }

    /// <summary>
    /// A selection's sort order: Type a SortOrder value, Index its priority (1 first).
    /// </summary>
    public class CoreSortOrder
    {
        public int Type;
        public int Index;
    }

    /// <summary>
    /// A stored query as listed by the core.
    /// </summary>
    public class QueryDetails
    {
        public string szQueryName;
        public string szQueryText;
        public int snConditionListSize;
        public int snSelectListSize;
    }

    /// <summary>
    /// A task the core holds: a session on a database and subject group.
    /// </summary>
    public struct sessionInfo
    {
        public int sessionKey;
        public string databaseName;
        public int subjectGroupId;
        public byte Task;
    }

    public class CoreException : Exception
    {
        public CoreException(string message)
            : base(message)
        {
        }
    }

    public static class CorePreferences
    {
        public static string GetDefaultLanguage()
        {
            return CoreData.Preference("Language", "Default");
        }
    }
}
