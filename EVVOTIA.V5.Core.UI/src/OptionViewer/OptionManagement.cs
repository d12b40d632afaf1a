namespace EVVOTIA.V5.Core.UI.OptionViewer
{
    /// <summary>
    /// Build mode enum
    /// </summary>
    public enum BuildMode
    {
        Build,

        UnBuild
    }

    /// <summary>
    /// Built state enum
    /// </summary>
    public enum BuiltState
    {
        /// <summary>
        /// None is 0, the default; reordering members changes their numeric values.
        /// </summary>
        None,

        Available,

        Built,

        Excluded,

        Added
    }
}
