/*
 * Priorities run from 1 to 3; a default value of 0 names no member.
 */
namespace EVVOTIA.V5.DataUpdate.UI.Enums
{
    public enum SchedulePriority
    {
        HIGH = 1,
        MEDIUM = 2,
        LOW = 3
    }
}
