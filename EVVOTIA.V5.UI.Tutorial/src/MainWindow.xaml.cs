using System.Windows;

namespace EVVOTIA.V5.UI.Tutorial
{
    /// <summary>
    /// The tutorial page of the view model's Url.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            this.Height = (int)(SystemParameters.PrimaryScreenHeight * 0.8);
        }
    }
}
