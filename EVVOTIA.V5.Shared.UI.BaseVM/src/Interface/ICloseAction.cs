using System;

namespace EVVOTIA.V5.Shared.UI.BaseVM.Interface
{
    /// <summary>
    /// A view model that can ask its view to close, cancelled or confirmed.
    /// </summary>
    public interface ICloseAction
    {
        Action CloseAction { get; set; }

        Action OKAction { get; set; }
    }
}
