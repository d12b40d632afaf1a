/*
 * Create, update and delete actions for a schedule; CREATE is zero.
 */
namespace EVVOTIA.V5.DataUpdate.UI.Enums
{
    public enum ScheduleCUD
    {
        CREATE = 0,
        UPDATE = 1,
        DELETE = 2
    }
}
