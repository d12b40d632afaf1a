/*
 * Code-behind for the about window that waits for a view model to be assigned as its data context
 * and then points that model's OK action at closing the window.
 */
using System.Reflection;
using System.Windows;
using EVVOTIA.V5.Shared.Settings;
using log4net;

namespace EVVOTIA.V5.V5Monitor.UI
{
    public partial class AboutWindow
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public AboutWindow()
        {
            InitializeComponent();
            // OK closes the window (AboutViewModel's OKCommand).
            DataContextChanged += (sender, e) =>
            {
                // Only an AboutViewModel is wired; a null or different data context leaves any
                // earlier model's OKAction still set.
                if (e.NewValue is AboutViewModel vm)
                {
                    vm.OKAction = Close;
                }
            };
        }
    }
}
