/*
 * Six display states for a database; UNDEFINED, value 0, is the default.
 */
namespace EVVOTIA.V5.DataUpdate.UI.Enums
{
    public enum DBStatusVisualStateEnum
    {
        UNDEFINED = 0,
        IDLE_NOTINSTALLED = 1,
        IDLE_UPDATE = 2,
        INTERMEDIATE = 3,
        IN_ERROR = 4,
        IN_WARNING = 5
    }
}
