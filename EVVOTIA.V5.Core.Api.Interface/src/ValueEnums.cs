using System;

namespace EVVOTIA.V5.Core.Api.Interface
{
    /// <summary>
    /// Whether a value holds data, or the blank or unknown marker of its data type.
    /// </summary>
    public enum ValueDataState
    {
        Normal = 0,
        Valid = Normal,
        Blank = 1,
        Unknown = 2,
        Tagged = 3
    }

    /// <summary>
    /// How a value came to be, kept per value instance.
    /// </summary>
    [Flags]
    public enum ValueEditState
    {
        None = 0,
        Standard = 1,
        Optional = 2,
        Modified = 4,
        Set = 8
    }

    /// <summary>
    /// The state of a vehicle in a query result.
    /// </summary>
    [Flags]
    public enum VehicleStatus
    {
        None = 0,
        WLTPEdited = 1,
        MarkVehicleForDelete = 2,
        MarkForReplacement = 4,
        InVehicleDatabase = 8,
        WLTPEnabled_Errors = 16,
        WLTPEnabled_Warnings = 32,
        NoLongerInQuery = 64,
        WithWLTPData = 128,
        RequestedWLTPData = 256,
        VeryHighExtractDataChanged = 512
    }
}
