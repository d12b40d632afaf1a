/*
 * Builds the main window from its markup, then sizes it to the screen.
 */
using System.Windows;

namespace EVVOTIA.V5.UI.DefOfSpecs
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // This runs after InitializeComponent so it overrides any markup height; a 1080-unit
            // screen gives 864.
            this.Height = (int)(SystemParameters.PrimaryScreenHeight * 0.8);
        }
    }
}
