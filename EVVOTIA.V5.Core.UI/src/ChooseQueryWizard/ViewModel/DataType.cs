namespace EVVOTIA.V5.Core.UI.ChooseQueryWizard.ViewModel
{
    /// <summary>
    /// The kind of data the query wizard queries. Kept out of EVVOTIA.V5.Core.UI, where it would
    /// hide the schema's DataType; the wizard's files name it through an alias.
    /// </summary>
    public enum DataType
    {
        Specs,
        Volumes
    }
}
