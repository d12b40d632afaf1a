namespace EVVOTIA.V5.UI.DefOfSpecs.Model
{
    public enum Type
    {
        /// <summary>
        /// Zero is None, so a default value means no type; later members count on from 1.
        /// </summary>
        None = 0,
        Cars,
        Commercials,
        Volumes,
        Agricultural,
        Incentives,
        // The kinds Core UI gives by the database's region.
        Unknown = None,
        Asia = Cars,
        Europe = Cars,
        NorthAmerica = Cars,
        TruckUS = Commercials
    }
}
