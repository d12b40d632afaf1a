/*
 * Declares callbacks that receive database status and service status updates as separate
 * notifications.
 */
using EVVOTIA.V5.DataUpdate.Shared;

namespace EVVOTIA.V5.DataUpdate.Service.Listener
{
    public interface IStatusListener
    {
        void OnDatabaseStatus(DatabaseStatus databaseStatus);
        void OnServiceStatus(ServiceStatus serviceStatus);
    }
}
