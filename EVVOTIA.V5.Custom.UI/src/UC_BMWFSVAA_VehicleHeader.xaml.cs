/*
 * Code-behind for a WPF user control whose constructor just builds the layout declared in its
 * XAML.
 */
using EVVOTIA.V5.Shared.Settings;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Syncfusion.UI.Xaml.Grid;
using System.Xml.Serialization;
using EVVOTIA.V5.Shared.Configuration;
using System.Reflection.Emit;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Interaction logic for UC_BMWFSVAA_VehicleHeader.xaml
    /// </summary>
    public partial class UC_BMWFSVAA_VehicleHeader : UserControl
    {
        public UC_BMWFSVAA_VehicleHeader()
        {
            // Builds the visual tree from the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
