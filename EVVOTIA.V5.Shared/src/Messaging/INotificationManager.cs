namespace EVVOTIA.V5.Shared.Messaging.Interface
{
    /// <summary>
    /// Gives the text of a notification from its message id and parameters.
    /// </summary>
    public interface INotificationManager
    {
        string GetNotificationText(int id, string language, params object[] parameters);
    }
}
