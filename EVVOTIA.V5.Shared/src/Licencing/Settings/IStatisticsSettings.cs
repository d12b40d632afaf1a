namespace EVVOTIA.V5.Shared.Licencing.Settings
{
    /// <summary>
    /// Whether the user agreed to send usage statistics.
    /// </summary>
    public interface IStatisticsSettings
    {
        /// <summary>The user's choice; null when never asked.</summary>
        bool? Get();

        void Set(bool canSendStats);
    }
}
