using EVVOTIA.V5.Shared.UI.BaseVM.VMMessenger;

namespace EVVOTIA.V5.Shared.UI.BaseVM.Controller
{
    /// <summary>
    /// The controller of an application's view models, which share its messenger.
    /// </summary>
    public interface IController
    {
        Messenger Messenger { get; }
    }
}
