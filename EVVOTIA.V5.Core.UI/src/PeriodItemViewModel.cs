/*
 * Provides selectable items for binding: a history period wrapped around an IHistoryValue, and a
 * calendar month whose name is localised to the UI language.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Core.UI
{

    public class PeriodItem : Notifier
    {
        /// <summary>
        /// description is used only as a fallback display name and may be null.
        /// </summary>
        public PeriodItem(IHistoryValue historyValue, string description = null)
        {
            _historyValue = historyValue;
            _description = description;
        }

        private IHistoryValue _historyValue;
        private bool _isSelected;
        private string _description;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }
        public IHistoryValue Value { get { return _historyValue; } }
        public HistoryValueType Type { get { return _historyValue.Type; } }
        public int PeriodNumber { get { return _historyValue.Period; } }
        /// <summary>
        /// The history value's own name wins when it is non-empty. Otherwise the constructor's
        /// description is returned, which may be null.
        /// </summary>
        public string PeriodName
        {
            get
            {
                if (!string.IsNullOrEmpty(_historyValue.Name))
                    return _historyValue.Name;
                return _description;
            }
        }

    }//EOF PeriodItem


    public class MonthItem : Notifier
    {
        private bool _isSelected;
        /// <summary>
        /// Defaults to January (1). GetMonthName accepts 1 to 13, so values outside that range make
        /// MonthName throw.
        /// </summary>
        private int _monthNumber = 1;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }
        public int MonthNumber
        {
            get
            {
                return _monthNumber;
            }
            set
            {
                _monthNumber = value;
                OnPropertyChanged("MonthNumber");
            }
        }
        public string MonthName
        {
            get
            {
                // A new CultureInfo is built on each read. "en-In" is replaced by "en-US" before
                // construction. For example, MonthNumber 3 under "en-US" gives "March".
                var culture = new System.Globalization.CultureInfo(UISettings.ISOLanguage == "en-In" ? "en-US" : UISettings.ISOLanguage);
                return culture.DateTimeFormat.GetMonthName(MonthNumber);
            }
        }

    }//EOF MonthItem

}//EOF namespace
