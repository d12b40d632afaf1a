namespace EVVOTIA.V5.Core.Api.Interface
{
    /// <summary>
    /// The data type of a schema element's values. The parts name one type in several ways; each
    /// spelling is a same-value alias. Subjects carry NONE.
    /// </summary>
    public enum DataType
    {
        NONE = 0,

        /// <summary>Whole numbers, held as int.</summary>
        Long = 1,
        Numeric = Long,

        /// <summary>Numbers with decimals (the element's Precision), held as float.</summary>
        Float = 2,
        NUMERICFLOAT = Float,
        Decimal = Float,
        DECIMAL = Float,

        /// <summary>Text, held as string.</summary>
        String = 3,

        /// <summary>Dates, held as DateTime.</summary>
        Date = 4,
        DATE = Date,
        DateTime = Date,

        /// <summary>Months, given in conditions as yyyyMM00.</summary>
        MONTH = 5
    }
}
