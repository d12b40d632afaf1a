using System.Collections.Generic;

namespace EVVOTIA.V5.Core.Api.Interface
{
    /// <summary>
    /// A vehicle's values of one schema element, one per instance.
    /// </summary>
    public interface IValue
    {
        ISchemaElement SchemaElement { get; }

        /// <summary>The first value; null when it is blank (or unknown, except for text).</summary>
        object GetValue();

        object GetValue(int index);

        T? GetValue<T>(int index = 0) where T : struct;

        IEnumerable<object> GetValues();

        IEnumerable<T?> GetValues<T>() where T : struct;

        int GetValueCount();

        ValueDataState GetValueState(int instance = 0);

        void SetValueEditState(int instance, ValueEditState editFlags);

        void SetValue(object val);

        void SetValue(object value, int index);
    }

    public interface IItemValue : IValue
    {
        IItem Item { get; }

        IEnumerable<IAttributeValue> AttributeValues { get; }

        bool CanApplyInstance();

        /// <summary>Adds an instance and returns its index.</summary>
        int AddInstance();

        void DeleteInstance(int index);
    }

    public interface IAttributeValue : IValue
    {
        IAttribute Attribute { get; }

        bool CanApplyInstance();
    }
}
