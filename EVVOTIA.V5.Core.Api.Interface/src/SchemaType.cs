namespace EVVOTIA.V5.Core.Api.Interface
{
    /// <summary>
    /// What a schema element is. The values of the identifying elements (country, make, model,
    /// vehicle UID, data date, the option description entries) are also their schema ids, so
    /// (int)SchemaType.UID finds the UID element. The parts name one kind in several ways; each
    /// spelling is a same-value alias.
    /// </summary>
    public enum SchemaType
    {
        Unknown = 0,
        Reserved = 1,
        Footnote = 2,
        UD = 3,
        UserDefined = 4,
        SingleSelect = 5,
        Matrix = 6,
        LookUp = 7,
        LOV = 8,
        Group = 9,
        Equipment = Group,
        Image = 11,
        Column = 12,
        Width = 13,
        TimePeriod = 14,
        TimeDay = 15,
        Months = 16,
        PotentialModel = 17,
        ModelDescription = 18,
        BodyStyle = 19,
        TransmissionTypes = 20,
        Segments = 21,
        SegmentsandClasses = 22,
        AlphanumericQuery = 23,
        SessionPartsList = 24,
        Views = 25,
        VehicleAttribute = 26,
        ShortString = 27,
        ShortLongString = 28,
        anonymousType = 29,
        moneyUnitType = 30,
        ITEMISNON = 31,
        OVERRIDABLE = 32,
        NODISPLAY = 33,
        DISPLAYONLY = 34,
        RECORD_CONCLUDED_DATE = 35,
        OPTION = 36,

        /// <summary>The item whose attributes are a vehicle's prices.</summary>
        Price = 40,
        ItemPrice = 41,

        /// <summary>The five price attributes (ISchemaElement.IsPrice).</summary>
        LowPrice = 42,
        PricingExclVAT = LowPrice,
        BasicPrice = 43,
        PlainPrice = BasicPrice,
        DelPlusOptionsPrice = 44,
        PricingInclVAT = DelPlusOptionsPrice,
        GuidePrice = 45,
        PriceNewExclVAT = GuidePrice,
        HighPrice = 46,
        PriceNewInclVAT = HighPrice,

        /// <summary>The prices of an option or user-defined vehicle, one per price type.</summary>
        RetailPrice = 47,
        ValueRetailPrice = RetailPrice,
        BasePrice = 48,
        ValueBasePrice = BasePrice,
        WholeSalePrice = 49,
        ValueWholesalePrice = WholeSalePrice,

        /// <summary>The attributes an option's item leaves out of its values and prices.</summary>
        Cash = 50,
        FuelEconomyCity = 51,
        FuelEconomyHighway = 52,
        FuelQuantity = 53,
        Len = 54,
        REGULAR_OPTION_MAINPRICE = 55,
        REGULAR_OPTION_ADDITIONALEURO = 56,
        REGULAR_OPTION_ADDITIONALDOMESTIC = 57,
        REGULAR_OPTION_IS_STANDARD = 58,
        OPTION_NET_PRICE_FLAG = 59,

        /// <summary>The country a vehicle is sold in (schema id 110).</summary>
        Country = 110,
        CountryCondition = Country,
        Manufacturer_Code_Document_Number = Country,

        /// <summary>The make (schema id 111).</summary>
        Master = 111,
        ItemText_Search = Master,

        /// <summary>The model, whose values are "make:model" (schema id 112).</summary>
        Model = 112,
        MakeModel = Model,
        VehicleIDMultipleCondition = Model,

        /// <summary>The vehicle's unique id (schema id 176).</summary>
        UID = 176,
        Vehicle = UID,
        VEHICLE = UID,
        UNIQUE_IDENTIFIER = UID,
        Vehicle_Unique_Reference_Number = UID,

        /// <summary>The date of the vehicle's data (schema id 177).</summary>
        DataDate = 177,
        DATADATE = DataDate,

        /// <summary>Schema ids of the description entries an option may carry.</summary>
        OPTION_DNA_ID = 900,
        OPTION_DNA_DESCRIPTION = 901,
        OPTION_DNA_CONTENT = 902,
        OPTION_COMMENTS_ID = 910,
        OPTION_COMMENTS_VALUE = 911,

        /// <summary>An option's additional names: the item, the kind of each name, the name.</summary>
        E10005 = 10005,
        A10007 = 10007,
        A10008 = 10008
    }
}
