using System.Windows.Controls;

namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// The expander of the dialogs' option groups.
    /// </summary>
    public class EVVOTIAExpander : Expander
    {
    }
}
