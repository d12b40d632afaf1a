/*
 * Five schedule modes with fixed values; CONTINUOUS, value 0, is the default.
 */
namespace EVVOTIA.V5.DataUpdate.UI.Enums
{
    public enum ScheduleMode
    {
        CONTINUOUS = 0,
        SCHEDULE = 1,
        NONE = 2,
        UNAVAILABLE = 3,
        NOTCONNECTED = 4
    }
}
