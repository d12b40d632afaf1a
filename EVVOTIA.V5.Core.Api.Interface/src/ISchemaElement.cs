using System;
using System.Collections.Generic;

namespace EVVOTIA.V5.Core.Api.Interface
{
    /// <summary>
    /// An element of a subject group's schema: a subject, item or attribute.
    /// </summary>
    public interface ISchemaElement
    {
        int Id { get; }

        int Precision { get; }

        string Code { get; }

        string AbbreviatedDescription { get; }

        string Description { get; }

        DataType DataType { get; }

        /// <summary>The runtime type of the element's values.</summary>
        Type Type { get; }

        SchemaType SchemaType { get; }

        ConditionType ConditionType { get; }

        bool CanApplyHistory { get; }

        bool CanApplyConditions { get; }

        bool CanApplySelections { get; }

        IAllowValues AllowValues { get; }

        ISchemaElement Parent { get; }
    }

    /// <summary>
    /// An item of a subject, with the attributes that describe each of its values.
    /// </summary>
    public interface IItem : ISchemaElement
    {
        new ISubject Parent { get; }

        IEnumerable<IAttribute> Attributes { get; }

        IEnumerable<IHistoryValue> History { get; }
    }

    /// <summary>
    /// An attribute of a subject or of an item.
    /// </summary>
    public interface IAttribute : ISchemaElement
    {
        IEnumerable<IHistoryValue> History { get; }
    }

    public interface ISubject : ISchemaElement
    {
        IEnumerable<IItem> Items { get; }

        IEnumerable<IAttribute> Attributes { get; }

        /// <summary>The subject's items and its own attributes, in schema order.</summary>
        IEnumerable<ISchemaElement> AllItemsAttributes { get; }
    }

    public interface ISubjectGroup : ISchemaElement
    {
        IEnumerable<ISubject> Subjects { get; }

        /// <summary>The subject, item or attribute with this schema id; null when there is none.</summary>
        ISchemaElement Search(int schemaId);
    }

    /// <summary>
    /// A history period of an element.
    /// </summary>
    public interface IHistoryValue
    {
        HistoryValueType Type { get; }

        int Year { get; }

        int Period { get; }

        string Name { get; }
    }

    public interface IAllowValue
    {
        string Id { get; }

        string Description { get; }

        object Value { get; }
    }

    /// <summary>
    /// The values an element allows: Values all of them, ValuesForQuery those a query can meet.
    /// </summary>
    public interface IAllowValues
    {
        AllowValuesType Type { get; }

        DataType DataType { get; }

        IAllowValue Min { get; }

        IAllowValue Max { get; }

        IAllowValue MinForQuery { get; }

        IAllowValue MaxForQuery { get; }

        IEnumerable<IAllowValue> Values { get; }

        IEnumerable<IAllowValue> ValuesForQuery { get; }

        IAllowValue FindFromValue(object value);

        IAllowValue FindFromDescription(string description);
    }
}
