using EVVOTIA.V5.DataUpdate.UI.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Controller;

namespace EVVOTIA.V5.DataUpdate.UI.Interface
{
    /// <seealso cref="EVVOTIA.V5.Shared.UI.BaseVM.Controller.IController" />
    public interface IDataUpdateController : IController
    {
        /// <summary>
        /// Starts the specified view model.
        /// </summary>
        /// <param name="vm">The view model.</param>
        void Start(MainViewModel vm);
    }
}
