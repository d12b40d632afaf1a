/*
 * Holds one allowed value of a list, with its description, a selection flag and a coded flag, and
 * raises property-change notifications through Notifier so a bound view can show and tick it. Each
 * setter compares first and raises a notification only on a real change, so setting the same value
 * twice raises one notification.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

namespace EVVOTIA.V5.Core.UI
{
    public class AllowValueItem : Notifier
    {
        private bool _isSelected;
        private bool _isCoded;
        private string _value;
        private string _description;

        public AllowValueItem()
        {
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public bool IsCoded
        {
            get
            {
                return _isCoded;
            }
            set
            {
                if (value != _isCoded)
                {
                    _isCoded = value;
                    OnPropertyChanged(nameof(IsCoded));
                }
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (value != _value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary>
        /// Derived from the coded flag: false gives "Gray" and true gives "Black". The IsCoded
        /// setter raises no change for this property, so a view bound to it is not told when the
        /// flag flips.
        /// </summary>
        public string CodedColour
        {
            get
            {
                if (!_isCoded)
                {
                    return "Gray";
                }
                return "Black";
            }
        }
    }
}
