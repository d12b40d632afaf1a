using EVVOTIA.V5.DataUpdate.UI.Interface;
using EVVOTIA.V5.DataUpdate.UI.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.VMMessenger;

namespace EVVOTIA.V5.DataUpdate.UI.Controller
{
    /// <summary>
    /// The one controller of the program (a singleton in the container): its messenger carries the
    /// service's callbacks and the connection's state to the view models.
    /// </summary>
    public class DataUpdateController : IDataUpdateController
    {
        private readonly Messenger _messenger = new Messenger();

        public Messenger Messenger
        {
            get { return _messenger; }
        }

        public void Start(MainViewModel vm)
        {
            vm.Initialize();
        }
    }
}
