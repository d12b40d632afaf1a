/*
 * Five database states with explicit values; NOTINSTALLED is the zero default.
 */
namespace EVVOTIA.V5.DataUpdate.UI.Enums
{
    public enum DBStatusEnum
    {
        NOTINSTALLED = 0,
        UPTODATE = 1,
        INSTALLEDBUTNOTUPTODATE = 2,
        ERROR = 3,
        WARNING = 4
    }
}
