/*
 * Code-behind for the prices window; its constructor only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for Prices.xaml
    /// </summary>
    public partial class Prices : Window
    {
        public Prices()
        {
            InitializeComponent();
        }
    }
}
