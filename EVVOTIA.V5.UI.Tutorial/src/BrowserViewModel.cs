/*
 * Holds the address for the tutorial browser window, and raises a change notification through the
 * Notifier base whenever the address is set.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using log4net;

namespace EVVOTIA.V5.UI.Tutorial
{
   public class BrowserViewModel: Notifier
    {
        #region fields and properties

        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private string _url;
        public BrowserViewModel() : base()
        {
        }

        public string Url 
        {
            get => _url;
            set
            {
                _url = value;
                // Fires on every assignment, even when the new value equals the old one.
                OnPropertyChanged("Url");
            }
        }
        #endregion
    }
}
