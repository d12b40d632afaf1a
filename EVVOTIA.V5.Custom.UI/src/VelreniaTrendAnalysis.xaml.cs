#region Using directives
using System.Windows;
using System.Windows.Controls;
using System.Xml.XPath;

using EVVOTIA.V5.Shared.Settings;

using log4net;
#endregion 

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// This class implements the Trend Analysis Dialog Box.
    /// </summary>
	
    public partial class VelreniaTrendAnalysis : Window
    {
        #region Constructor

        /// <summary>
        /// This is the Modal Dialog box for the Trend Analysis settings.
        /// </summary>
        public VelreniaTrendAnalysis()
        {
            // InitializeComponent loads the XAML, so the named controls exist only after this
            // call.
            InitializeComponent();
        }

        #endregion
    }
}
