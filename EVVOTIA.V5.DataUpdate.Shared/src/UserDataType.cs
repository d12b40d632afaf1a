namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// The kinds of user data kept in a database. The service and the UI name each kind in
    /// several ways; each spelling is a same-value alias.
    /// </summary>
    public enum UserDataType
    {
        /// <summary>User-defined vehicles, exported to .TFF files.</summary>
        Vehicles = 0,
        UserDefinedVehicles = Vehicles,
        UserDefinedVehicle = Vehicles,
        UDVs = Vehicles,
        UDV = Vehicles,
        UserDefinedVariable = Vehicles,
        Lookup = Vehicles,

        /// <summary>Stored queries, exported with the segments to .EXP files.</summary>
        Queries = 1,
        QueryRecords = Queries,
        UserQuery = Queries,
        Query = Queries,

        /// <summary>Segments (retention item sets), exported with the queries to .EXP files.</summary>
        Segments = 2,
        RetentionSegments = Segments,
        UserSegment = Segments,
        Segment = Segments,
        ItemSet = Segments,

        TrimNotes = 3,
        AssetPhotos = 4,
        AssetSubscription = 5
    }
}
