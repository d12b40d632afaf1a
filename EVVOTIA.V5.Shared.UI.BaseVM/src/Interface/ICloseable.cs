using System;

namespace EVVOTIA.V5.Shared.UI.BaseVM.Interface
{
    /// <summary>
    /// A view model that asks its view to close through an event.
    /// </summary>
    public interface ICloseable
    {
        event EventHandler RequestClose;
    }
}
