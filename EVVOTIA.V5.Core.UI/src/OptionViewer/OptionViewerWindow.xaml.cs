using System.Windows;
using System.Windows.Interop;
using Style = EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Core.UI.OptionViewer
{
    /// <summary>
    /// Interaction logic for the option viewer window.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Constructors.
        /// <summary>
        /// Basic constructor.
        /// </summary>
        public MainWindow()
        {
            // Must run first; named elements like BuildOptionPackItemsControl are null before it.
            InitializeComponent();
        }
        #endregion
    }
}
