/*
 * Three criteria values; None is zero, so an unset field holds None.
 */
namespace EVVOTIA.V5.V5Monitor.Service
{
    public enum DuplicateCriteria
    {
        None = 0,
        ByType,
        ByTypeMessage
    }
}
