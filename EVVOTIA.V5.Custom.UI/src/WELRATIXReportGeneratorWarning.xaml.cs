using System.Windows;
using System.Windows.Controls;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;



namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// WELRATIX Report Generator Dialog Warning View

    /// </summary>
    public partial class WELRATIXReportGeneratorWarning : Window
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public WELRATIXReportGeneratorWarning()
        {
            // Must run first: it loads the markup, so ItemsAttributes and both buttons stay null
            // until it returns.
            InitializeComponent();
        }
    }
}
