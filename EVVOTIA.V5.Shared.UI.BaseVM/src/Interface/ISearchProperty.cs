using System.Collections.Generic;

namespace EVVOTIA.V5.Shared.UI.BaseVM.Interface
{
    /// <summary>
    /// Names the item properties that a search box looks in.
    /// </summary>
    public interface ISearchProperty
    {
        IList<string> PropertiesToSearch { get; }
    }
}
