namespace EVVOTIA.V5.Shared.UI.Languages
{
    /// <summary>
    /// Message ids of the Data Update questions (their texts are in the notification table).
    /// </summary>
    public static class LanguageKeys
    {
        public const int KeyCanDeleteQueries = 22400;

        public const int KeyCanDeleteSegments = 22401;

        public const int KeyCanDeleteUDVs = 22402;
    }
}
