/*
 * Abstract base for one wizard page, exposing the state that the wizard and its XAML bind to:
 * whether the page is current, whether it has been visited, and its step number. Derived pages
 * supply the display name, a database status text, validity and whether selection is single. Each
 * setter returns early on an unchanged value, so change notifications fire only on real changes.
 */
using System.Reflection;

using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using log4net;

namespace EVVOTIA.V5.Shared.UI.BaseVM.ViewModel
{
    public abstract class WizardPageViewModelBase : Notifier
    {
        #region property fields

        private bool _isCurrentPage;
        private bool _isVisitedPage;
        private int _step;

        #endregion

        #region abstract methods

        public abstract string DisplayName { get; }
        public abstract string DatabaseStatus { get; }
        public abstract bool IsValid();
        public abstract bool IsSingleSelection();

        #endregion abstract methods

        #region constructors

        protected WizardPageViewModelBase()
        {
            // Initialize is virtual and runs here, before any derived constructor body, so
            // overrides cannot rely on state that derived constructors set.
            Initialize();
        } // WizardPageViewModelBase


       protected virtual void Initialize()
        {
        } // Initialize

        #endregion

        #region Interface (ViewModel to control visual aspects consumed by XAML)

        public bool IsCurrentPage
        {
            get
            {
                return _isCurrentPage;
            }
            set
            {
                // Skipping equal values avoids a redundant notification; for example, setting true
                // twice in a row notifies only once.
                if (value == _isCurrentPage)
                    return;

                _isCurrentPage = value;

                OnPropertyChanged("IsCurrentPage");
            }
        }

        public bool IsVisitedPage
        {
            get
            {
                return _isVisitedPage;
            }
            set
            {
                if (value == _isVisitedPage)
                    return;

                _isVisitedPage = value;

                OnPropertyChanged("IsVisitedPage");
            }
        }

        public int Step
        {
            get
            {
                return _step;
            } // Step - GET
            set
            {
                // Step has no range check, so any int, including zero or a negative value, is
                // stored and announced.
                if (value == _step)
                    return;

                _step = value;

                OnPropertyChanged("Step");
            } // Step - SET
        } // Step

        #endregion

        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
