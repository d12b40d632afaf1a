/*
 * Internal contract for sending statistics JSON for a licence number, optionally in one attempt,
 * cancellable, with a subscription key.
 */
using System.Threading;
using System.Threading.Tasks;

namespace EVVOTIA.V5.V5Monitor.Service
{
    internal interface IUserStatsClient
    {
        Task<bool> SendStatistics(int licNo, string json, bool tryOnce = false, CancellationToken cancellationToken = default);
        string SubscriptionKey { get; set; }
        string Response { get; }
        bool ConnectedToDocService { get; }
    }
}
