namespace EVVOTIA.V5.Core.Wrapper.AddIn
{
    /// <summary>
    /// Message ids the query manager passes to ShowNotification.
    /// </summary>
    public enum MessageContent
    {
        Queries_AlreadyContainsQueryWithTheName = 34125,
        Queries_ConfirmDelete = 34126,
        Analytics_FailedToManipulateQuery = 34127
    }
}
