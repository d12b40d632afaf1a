using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI.Segmentation.View
{
    /// <summary>
    /// Interaction logic for SegmentManagerConditions.xaml
    /// </summary>
    public partial class ConditionsMainWindow : Window
    {
        /// <summary>
        /// Only loads the XAML layout; condition list, schema tree and global flag get no data or
        /// handlers in this constructor.
        /// </summary>
        public ConditionsMainWindow()
        {
            InitializeComponent();
        }
    }
}
