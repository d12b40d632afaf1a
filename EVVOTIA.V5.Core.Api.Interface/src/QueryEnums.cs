namespace EVVOTIA.V5.Core.Api.Interface
{
    /// <summary>
    /// How a condition compares a vehicle's values with its criteria; IsExclude negates it. The
    /// parts name one operator in several ways; each spelling is a same-value alias.
    /// </summary>
    public enum OperatorType
    {
        /// <summary>The value is unknown.</summary>
        Undefined = 0,

        /// <summary>A value equals the criterion.</summary>
        Equals = 1,

        /// <summary>A value is greater than the criterion.</summary>
        GreaterThan = 2,
        Greater_Than_Equal_To = GreaterThan,

        /// <summary>A value is less than the criterion.</summary>
        LessThan = 3,
        Less_than_Equal_To = LessThan,

        /// <summary>A value lies between the first and the second criterion.</summary>
        Between = 4,
        IsBetween = Between,

        /// <summary>A value equals one of the criteria.</summary>
        In = 5,
        IsInList = In,
        MatchesOneOf = In,
        Contains = In,
        Any = In,

        /// <summary>A value matches the criterion, where * stands for any text.</summary>
        Like = 6,
        ParseString = Like
    }

    /// <summary>
    /// How an element is conditioned. The numbering equals AllowValuesType's, into which it is
    /// cast.
    /// </summary>
    public enum ConditionType
    {
        /// <summary>Compared by operators (OperatorType).</summary>
        None = 0,

        /// <summary>Picked from the allowed values.</summary>
        List = 1,
        LIST = List,
        PickList = List,
        AllowValues = List,
        Responses = List,

        Code = 2,
        StringArray = 3,
        ListOfValuesEditable = 4
    }

    /// <summary>
    /// How an element's allowed values are used; numbered as ConditionType.
    /// </summary>
    public enum AllowValuesType
    {
        None = 0,

        /// <summary>A list of values; for numbers the first is the minimum and the last the maximum.</summary>
        List = 1,

        /// <summary>Values are shown by their descriptions and saved as their codes.</summary>
        Code = 2,

        /// <summary>Values are saved as the allowed value their description names.</summary>
        StringArray = 3,

        /// <summary>A list whose values may also be typed in.</summary>
        ListOfValuesEditable = 4
    }

    public enum SortOrder
    {
        None = 0,
        Asc = 1,
        Desc = 2
    }

    /// <summary>
    /// What running a query returned.
    /// </summary>
    public enum Query_RunState
    {
        /// <summary>No query is held.</summary>
        Query_RunState_Null = 0,

        /// <summary>The query has not been run.</summary>
        Query_RunState_Unrun = 1,

        /// <summary>The query has just been run.</summary>
        Query_RunState_Normal = 2,

        /// <summary>Selections or conditions changed since the query was last run.</summary>
        Query_RunState_Old = 3
    }

    /// <summary>
    /// Where a history period's figures come from.
    /// </summary>
    public enum HistoryValueType
    {
        NotSet = 0,
        Real = 1,
        Estimated = 2,
        Forecasted = 3,
        Year = 4,
        Unknown = 5
    }
}
