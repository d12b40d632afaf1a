#region Using Directives

using System.Windows;
using System.Windows.Controls;

using System.Windows.Media.Animation;
using System.Windows.Threading;

#endregion

namespace EVVOTIA.V5.Core.UI
{
    public partial class OrganiseVehiclesAndSelections : Window
    {
        #region Constructors

        /// <summary>
        /// Code-behind only loads the XAML layout; move, remove, benchmark, OK and Cancel buttons
        /// have no handlers here.
        /// </summary>
        public OrganiseVehiclesAndSelections()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
