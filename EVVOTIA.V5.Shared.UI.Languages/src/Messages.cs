namespace EVVOTIA.V5.Shared.UI.Languages
{
    /// <summary>
    /// Message ids of the migration tool's notifications (their texts are in the notification table).
    /// </summary>
    public static class Messages
    {
        /// <summary>V5 is running ({0}: the programs), so the settings are not reset.</summary>
        public const int JATOV5UTIL0065 = 65;

        /// <summary>The settings could not be reset.</summary>
        public const int JATOV5UTIL0066 = 66;

        /// <summary>The settings have been reset.</summary>
        public const int JATOV5UTIL0067 = 67;
    }
}
