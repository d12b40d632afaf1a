using System.Windows;

namespace EVVOTIA.V5.V5Monitor.UI
{
    /// <summary>
    /// Interaction logic for ActionSelectionWindow.xaml
    /// </summary>
    public partial class ActionSelectionWindow : Window
    {
        public ActionSelectionWindow()
        {
            // DescriptionTextBlock and ActionList stay null until this loads the XAML.
            InitializeComponent();
        }
    }
}
