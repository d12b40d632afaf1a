namespace EVVOTIA.V5.Shared.UI.BaseVM.Interface
{
    /// <summary>
    /// An item that a search marks as found.
    /// </summary>
    public interface ISearchableItem
    {
        bool IsAMatch { get; set; }
    }

    /// <summary>
    /// An item that says whether it matches a search text.
    /// </summary>
    public interface ISearchableItem2
    {
        bool Match(string search);
    }
}
