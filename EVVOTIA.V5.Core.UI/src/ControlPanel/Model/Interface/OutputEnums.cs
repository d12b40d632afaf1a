namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// Whether a new query's defaults replace or are appended to the selections.
    /// </summary>
    public enum QueryDefaults
    {
        Replace,
        Append
    }

    /// <summary>
    /// Which description of an item goes into the output.
    /// </summary>
    public enum ItemDescription
    {
        AbbreviatedDescription,
        FullDescription
    }

    /// <summary>
    /// The direction the vehicles are laid out in the output.
    /// </summary>
    public enum Orientation
    {
        Vertical,
        Horizontal
    }
}
