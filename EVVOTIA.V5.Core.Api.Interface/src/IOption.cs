using System.Collections.Generic;

namespace EVVOTIA.V5.Core.Api.Interface
{
    /// <summary>
    /// An option of a vehicle: what it fits (ItemValues), its prices and its rules.
    /// </summary>
    public interface IOption
    {
        string Code { get; set; }

        string Description { get; set; }

        int Id { get; }

        OptionType Type { get; set; }

        OptionBuildState BuildState { get; }

        IEnumerable<IItemValue> ItemValues { get; }

        /// <summary>The prices of the types the query includes.</summary>
        IEnumerable<IPrice> Prices { get; }

        IEnumerable<IPrice> AllPrices { get; }

        IEnumerable<IOptionRelationship> Relationships { get; }
    }

    public interface IPrice
    {
        string Description { get; }

        float Value { get; set; }

        PriceDataType Type { get; }
    }

    /// <summary>
    /// A query's price settings: its currencies and the price types it includes.
    /// </summary>
    public interface IPrices
    {
        IEnumerable<ICurrency> AvailableCurrencies { get; }

        ICurrency Currency { get; set; }

        ICurrency AlternateCurrency { get; set; }

        bool IsPriceIncluded(PriceDataType priceType);

        void SetPriceIncluded(PriceDataType priceType, bool include);

        ICurrency GetNativeCurrency();
    }

    public interface ICurrency
    {
        string Code { get; }

        string Name { get; }

        bool IsDefaultCurrency { get; }
    }

    /// <summary>
    /// A node in the tree of an option's rules.
    /// </summary>
    public interface IRelationshipNode
    {
        IList<IRelationshipNode> Children { get; }

        IRelationshipNode Parent { get; }
    }

    /// <summary>
    /// One rule of an option; its children say what it applies to.
    /// </summary>
    public interface IOptionRelationship : IRelationshipNode
    {
        RelationshipType RelationshipType { get; }

        string RelationshipText { get; }
    }

    /// <summary>The prices an option takes when its rule holds.</summary>
    public interface IRelationshipNewPriceNode : IRelationshipNode
    {
        IEnumerable<IPrice> NewPrices { get; }
    }

    public interface IRelationshipOptionNode : IRelationshipNode
    {
        IOption Option { get; }

        bool Not { get; }
    }

    public interface IRelationshipItemValueNode : IRelationshipNode
    {
        IItemValue ItemValue { get; }

        bool Not { get; }
    }

    /// <summary>Joins its children with AND or OR.</summary>
    public interface IRelationshipOperatorNode : IRelationshipNode
    {
        NodeType NodeType { get; }
    }
}
