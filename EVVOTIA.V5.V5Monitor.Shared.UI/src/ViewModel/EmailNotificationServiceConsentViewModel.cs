/*
 * Backs a consent prompt for an email notification service. The Yes and No commands set Result to
 * the matching MessageBoxResult and raise a change notification for bindings. Result starts as
 * null, which means no answer has been given yet. The privacy-policy command opens a page through
 * StylesManager and leaves Result untouched. IsYes and IsNo are bindable flags that none of these
 * commands set.
 */
using System.Windows;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.V5Monitor.Shared.UI.ViewModel
{
    public class EmailNotificationServiceConsentViewModel : Notifier
    {
        private bool _isYes;
        private bool _isNo;

        public DelegateCommand YesCommand { get; private set; }
        public DelegateCommand NoCommand { get; private set; }
        public DelegateCommand ShowPrivacyPolicyCommand { get; private set; }

        /// <summary>
        /// Nullable, so null means unanswered until Yes or No sets a value.
        /// </summary>
        private MessageBoxResult? _result = null;
        public MessageBoxResult? Result
        {
            get => _result;
            set
            {
                // Equal values are skipped, so picking the same answer twice raises no second
                // notification.
                if (_result != value)
                {
                    _result = value;
                    OnPropertyChanged(nameof(Result));
                }
            }
        }

        public bool IsYes
        {
            get => _isYes;
            set
            {
                if (_isYes != value)
                {
                    _isYes = value;
                    OnPropertyChanged(nameof(IsYes));
                }
            }
        }

        public bool IsNo
        {
            get => _isNo;
            set
            {
                if (_isNo != value)
                {
                    _isNo = value;
                    OnPropertyChanged(nameof(IsNo));
                }
            }
        }

        public EmailNotificationServiceConsentViewModel()
        {
            YesCommand = new DelegateCommand(items =>
            {
                Result = MessageBoxResult.Yes;
            });

            NoCommand = new DelegateCommand(items =>
            {
                Result = MessageBoxResult.No;
            });

            ShowPrivacyPolicyCommand = new DelegateCommand(items =>
            {
                // Result is left unchanged here, so viewing the policy does not count as an
                // answer.
                StylesManager.ShowTutorial(null, "KeyPrivacyPolicy", "PrivacyPolicy", false);
            });
        }
    }
}
