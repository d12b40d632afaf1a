using Syncfusion.Windows.Shared;
using System.Windows;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Talvedex Volume Value Analysis (Output File) Options Dailog.
    /// </summary>
    public partial class TalvedexValueAnalysis : Window
    {
        /// <summary>
        /// InitializeComponent must run first; named XAML controls are null until it does.
        /// </summary>
        public TalvedexValueAnalysis()
        {
            this.InitializeComponent();
        }
    }
}
