using System.Windows;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// The bubble chart settings dialog.
    /// </summary>
    public partial class VelreniaBubbleChart : Window
    {
        public VelreniaBubbleChart()
        {
            InitializeComponent();
        }
    }
}
