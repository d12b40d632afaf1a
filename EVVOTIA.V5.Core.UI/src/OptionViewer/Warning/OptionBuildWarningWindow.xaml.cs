using EVVOTIA.V5.Core.Api.Interface;
using System.Windows;

namespace EVVOTIA.V5.Core.UI.OptionViewer.Warning
{
    /// <summary>
    /// Warning UI.
    /// </summary>
    public partial class BuildWindow : Window
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public BuildWindow()
        {
            // Named elements such as ConflictsListBox stay null until this runs.
            InitializeComponent();
        }
    }
}
