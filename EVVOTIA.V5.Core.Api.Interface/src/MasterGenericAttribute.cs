namespace EVVOTIA.V5.Core.Api.Interface
{
    /// <summary>
    /// The schema ids of the master attributes every subject group has (SchemaType.Master).
    /// </summary>
    public enum MasterGenericAttribute
    {
        Make = 111
    }
}
