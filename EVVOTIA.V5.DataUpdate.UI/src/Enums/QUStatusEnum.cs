/*
 * Five QU states with fixed values; NONE, value 0, is the default.
 */
namespace EVVOTIA.V5.DataUpdate.UI.Enums
{
    public enum QUStatusEnum
    {
        NONE = 0,
        INSTALLED = 1,
        INSTALLING = 2,
        NOTINSTALLED = 3,
        ERROR = 4
    }
}
