/*
 * Declares server lifecycle control through start, stop, pause and continue operations.
 */
using EVVOTIA.V5.DataUpdate.Shared;

namespace EVVOTIA.V5.DataUpdate.Service.Server
{
    public interface IDataUpdateServer
    {
        void Start();
        void Stop();
        void Pause();
        void Continue();
    }
}
