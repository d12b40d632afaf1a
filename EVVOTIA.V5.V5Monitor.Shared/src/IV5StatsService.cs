/*
 * WCF request-reply contract that records statistics per licence number and key, optionally with a
 * JSON string, and accepts a licence code.
 */
using System.ServiceModel;

namespace EVVOTIA.V5.V5Monitor.Shared
{
    [ServiceContract]
    public interface IV5StatsService
    {
        [OperationContract]
        bool AddStats(int licenceNo, string key);
        [OperationContract]
        bool AddStatsWithDetails(int licenceNo, string key, string json);
        [OperationContract]
        bool SendLicenceCode(int licence, string licenceCode);
    }
}
