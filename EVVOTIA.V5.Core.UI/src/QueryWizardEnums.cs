namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// The pages the query wizard opens with. The add-in's names are aliases of the kind they open.
    /// </summary>
    public enum QueryDialogType
    {
        Wizard,
        SelectDatabase,
        QueryByCondition,
        ChooseByMakeModel,
        DeleteVehicle,
        Query = QueryByCondition,
        Choose = ChooseByMakeModel,
        Edit = QueryByCondition
    }

    /// <summary>
    /// How the query picks its vehicles. A query by condition goes straight to the condition page.
    /// </summary>
    public enum QueryType
    {
        QueryByCondition,
        ChooseByMakeModel,
        NewVehicle = QueryByCondition
    }

    /// <summary>
    /// The manager chosen instead of a query. The add-in runs the value manager for Validation,
    /// the currency manager for Segments and opens the segment manager for Organise.
    /// </summary>
    public enum ManagerType
    {
        ValueManager,
        CurrencyManager,
        SegmentManager,
        Validation = ValueManager,
        Segments = CurrencyManager,
        Organise = SegmentManager
    }

    /// <summary>
    /// How the user-defined vehicle manager opens: adding an item, updating one, or fitting an
    /// option (edited as an option pack).
    /// </summary>
    public enum OpenMode
    {
        Create,
        Update,
        OptionFitting,
        Add = Create,
        NewVehicle = Create,
        View = Update,
        ManageSegment = Update,
        ManageOption = OptionFitting
    }
}
