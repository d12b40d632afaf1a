using System.Reflection;
using log4net;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// A tab page of the value analysis dialogs. Some dialogs hand the pages a language key as
    /// header ("KeyOptions"), others the text itself; the header shows the key's text when the
    /// key has one, else the header as given.
    /// </summary>
    public abstract class VATabPageViewModel : Notifier
    {
        protected string _header;

        public string Header
        {
            get
            {
                string text = LanguageManager.GetLanguageString(_header);
                return string.IsNullOrEmpty(text) ? _header : text;
            }
        }

        public abstract bool IsValid();

        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
