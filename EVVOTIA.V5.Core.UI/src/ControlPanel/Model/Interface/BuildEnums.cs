namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// Which items count as present when a vehicle is built.
    /// </summary>
    public enum BuildMethods
    {
        StandardOrBuilt,
        StandardOrBuiltOrOptional,
        StandardOrBuiltOrOptionalOrNA
    }

    /// <summary>
    /// Which built options are unbuilt before a build.
    /// </summary>
    public enum BuildInitialisation
    {
        UnbuildAllOptions,
        UnbuildAllOptionsExcptOnBenchmark,
        KeepAllBuiltOptions
    }
}
