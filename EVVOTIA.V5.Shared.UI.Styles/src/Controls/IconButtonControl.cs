using System.Windows.Controls;

namespace EVVOTIA.V5.Shared.UI.Styles.Controls
{
    /// <summary>
    /// A button of the tool bars.
    /// </summary>
    public class IconButtonControl : Button
    {
    }
}
