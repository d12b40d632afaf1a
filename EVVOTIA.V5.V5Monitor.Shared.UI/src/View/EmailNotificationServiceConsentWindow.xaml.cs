using System.ComponentModel;
using System.Windows;
using EVVOTIA.V5.V5Monitor.Shared.UI.ViewModel;

namespace EVVOTIA.V5.V5Monitor.Shared.UI.View
{
    /// <summary>
    /// Asks for the consent to e-mail notifications (EmailNotificationServiceConsentViewModel) and
    /// closes once Yes or No has set its Result; closed otherwise, the Result stays null.
    /// </summary>
    public partial class EmailNotificationServiceConsentWindow : Window
    {
        public EmailNotificationServiceConsentWindow()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is EmailNotificationServiceConsentViewModel vm)
                {
                    vm.PropertyChanged += ViewModel_PropertyChanged;
                }
            };
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(EmailNotificationServiceConsentViewModel.Result))
            {
                Close();
            }
        }
    }
}
