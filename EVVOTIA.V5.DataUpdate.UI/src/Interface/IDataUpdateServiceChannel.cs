using System.ServiceModel;
using EVVOTIA.V5.DataUpdate.Shared;

namespace EVVOTIA.V5.DataUpdate.UI.Interface
{
    /// <summary>
    /// The duplex channel to the service: its operations, and the channel's state, events and
    /// Abort.
    /// </summary>
    public interface IDataUpdateServiceChannel : IDataUpdateServiceContract, IClientChannel
    {
    }
}
