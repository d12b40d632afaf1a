/*
 * Abstract base for one page of a tabbed view. Derived pages supply the header, the enabled state,
 * validation and their own load and save, each reporting success as a bool.
 */
using System.Reflection;
using log4net;

namespace EVVOTIA.V5.Shared.UI.BaseVM.ViewModel
{
    public abstract class TabPageViewModel : Notifier
    {
        #region Members


        protected string _header;
        protected bool _isEnabled;



        #endregion Members


        #region Abstract Methods

        public abstract string Header { get; }
        public abstract bool TabEnabled { get; }

        public abstract bool IsValid();

        public abstract bool Load();
        public abstract bool Save();

        #endregion Abstract Methods


        #region Constructors


        protected TabPageViewModel()
        {
            // Initialize is virtual and called here, so a derived override runs before the derived
            // constructor's body has executed.
            Initialize();
        } // TabPageViewModel


        protected virtual void Initialize()
        {
        } // Initialize

        #endregion Constructors


        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    }
}
