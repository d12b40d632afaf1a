using System.Windows.Controls;

namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// The colour picker of the output styles.
    /// </summary>
    public class PalletePicker : ComboBox
    {
    }
}
