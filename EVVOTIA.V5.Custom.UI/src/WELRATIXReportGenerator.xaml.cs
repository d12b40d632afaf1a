using System.Windows;
using System.Windows.Controls;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using System.Resources;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// WELRATIX Report Generator Dialog constructors
    /// </summary>
    public partial class WELRATIXReportGenerator : Window
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public WELRATIXReportGenerator()
        {
            // Loads the markup and assigns the named elements. Nothing named in the XAML may be
            // used before this call returns.
            InitializeComponent();
        }
    }
}
