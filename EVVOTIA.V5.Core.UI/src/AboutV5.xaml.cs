using System.Windows;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for AboutV5.xaml
    /// </summary>
    public partial class AboutV5 : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AboutV5()
        {
            // InitializeComponent loads the XAML and assigns the named elements, so no field such
            // as VersionNoTextBlock can be used before this call.
            InitializeComponent();
        }
    }
}
