/*
 * Two schedule kinds, download or install; DOWNLOAD is the zero default.
 */
namespace EVVOTIA.V5.DataUpdate.UI.Enums
{
    public enum ScheduleType
    {
        DOWNLOAD = 0,
        INSTALL = 1
    }
}
