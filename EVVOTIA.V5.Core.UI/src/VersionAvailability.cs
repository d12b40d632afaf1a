namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// The availability shown for a vehicle version.
    /// </summary>
    public enum VersionAvailability
    {
        NONE,
        Unknown,
        Advance,
        CurrentOrChoose,
        Outgoing,
        UserDefined,
        StandAlone,
        Historical,
        Parent,
        NOT
    }
}
