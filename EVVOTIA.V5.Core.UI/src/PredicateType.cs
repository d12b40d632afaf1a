namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// The operator the user picks for a predicate condition: an OperatorType with or without
    /// IsExclude.
    /// </summary>
    public enum PredicateType
    {
        Equal,
        NotEqual,
        Greater,
        NotGreater,
        Less,
        NotLess,
        Matches,
        DoesNotMatch,
        Unknown,
        IsNotUnknown,
        IsIn,
        IsNotIn,
        Between,
        IsNotBetween
    }
}
