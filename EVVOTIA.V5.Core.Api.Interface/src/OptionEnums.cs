using System.Collections.Generic;

namespace EVVOTIA.V5.Core.Api.Interface
{
    /// <summary>
    /// The kind of an option; the core keeps it as a character. The parts name one kind in
    /// several ways; each spelling is a same-value alias.
    /// </summary>
    public enum OptionType
    {
        Base = 'B',
        BASE = Base,
        Optional = 'O',
        Standard = Optional,
        Pack = 'P',
        TrimAndColour = 'C',
        Type_C = TrimAndColour,
        Factory = 'F'
    }

    /// <summary>
    /// Whether an option is built on its vehicle. The parts name one state in several ways; each
    /// spelling is a same-value alias.
    /// </summary>
    public enum OptionBuildState
    {
        /// <summary>Not built, and may be built.</summary>
        AVAILABLE = 0,
        NotBuilt = AVAILABLE,
        Buildable = AVAILABLE,

        BUILT = 1,

        BUILT_IN_ERROR = 2,
        FORCED_UNBUILD_PENDING_REBUILD = 3,
        NOT_APPLICABLE = 4,

        /// <summary>Standard on the vehicle, so neither built nor unbuilt.</summary>
        StandardEquipment = 5
    }

    /// <summary>
    /// The price types. A price's position in the core's price list is its offset from MAIN_PRICE.
    /// The parts name one type in several ways; each spelling is a same-value alias.
    /// </summary>
    public enum PriceDataType
    {
        EMPTY_PRICE_TYPE = -1,
        All = 0,

        MAIN_PRICE = 1,
        RetailPrice = MAIN_PRICE,
        Retail = MAIN_PRICE,
        Msrp = MAIN_PRICE,

        BasePrice = 2,
        Base = BasePrice,

        WholesalePrice = 3,
        WholeSalePrice = WholesalePrice,
        Wholesale = WholesalePrice
    }

    /// <summary>
    /// What an option's rule says about the options or values under it.
    /// </summary>
    public enum RelationshipType
    {
        If = 1,
        Includes = 2,
        Include = Includes,
        Which = 3,
        Standard = 4,
        Requires = 5,
        Not = 6,
        Force = 7,
        Exclusive = 8,
        Excludes = 9,
        Dependency = 10,
        XOR = 11
    }

    /// <summary>
    /// The kind of a node in an option rule's tree.
    /// </summary>
    public enum NodeType
    {
        AND = 1,
        OR = 2,
        NOT = 3,
        NEEDS = 4,
        AVAILABLE = 5,
        ATTRIBUTE = 6,
        NEW_PRICE = 7
    }

    /// <summary>
    /// Asked when building or unbuilding an option breaks one of the rules; true goes on, and the
    /// options returned in disabledOptions are the ones the caller does not want.
    /// </summary>
    public delegate bool OptionBuildWarning(IOption option, IOptionRelationship relationship, out List<IOption> disabledOptions);

    /// <summary>
    /// The kind of a segment; the core keeps it as a character. The parts name one kind in two
    /// ways; each spelling is a same-value alias.
    /// </summary>
    public enum SegmentType
    {
        Premark = 'P',
        PreMark = Premark,
        PremarkTotalled = 'Q',
        PreMarkTotalled = PremarkTotalled,
        Runtime = 'R',
        Run = Runtime,
        RuntimeTotalled = 'S',
        RunTotalled = RuntimeTotalled
    }
}
