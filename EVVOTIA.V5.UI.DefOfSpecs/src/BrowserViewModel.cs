/*
 * Holds the URL the viewer window is given. Setting it raises change notification through the
 * Notifier base, so a bound view picks up the new value.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using log4net;
using System.Reflection;

namespace EVVOTIA.V5.UI.DefOfSpecs
{
    public class BrowserViewModel : Notifier
    {
        private string _url;

        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string Url
        {
            get
            {
                return _url;
            }

            set
            {
                _url = value;
                OnPropertyChanged("Url");
            }
        }
    }
}
