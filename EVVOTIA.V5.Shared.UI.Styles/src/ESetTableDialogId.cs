namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// Message ids of the query wizard's questions (their texts are in the notification table).
    /// </summary>
    public static class ESetTableDialogId
    {
        public const int KEY_QUERY_WIZARD_CLOSE_CONFIRMATION = 61160;

        public const int KEY_CONDITION_VALIDATION = 61161;

        public const int KEY_SETTABLE_VALIDATION = 61162;
    }
}
