/*
 * Extends an allowed-value item with a segment's kind and freshness, turning both into localized
 * text for display.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Core.UI
{
    public class SegmentAllowValueItem : AllowValueItem
    {
        private bool _isUpToDate;

        /// <summary>
        /// Nullable, but the only constructor always gives it a value, so the .Value reads below
        /// succeed.
        /// </summary>
        private SegmentType? _type = null;

        public SegmentAllowValueItem(bool isUpToDate, SegmentType type)
        {
            _isUpToDate = isUpToDate;
            _type = type;
        }

        public string Status
        {
            get
            {
                // Runtime segments show no status; every other kind shows the localized
                // out-of-date or up-to-date text based on the flag.
                if (_type.Value == SegmentType.Runtime || _type.Value == SegmentType.RuntimeTotalled)
                {
                    return "";
                }

                if (_isUpToDate == false)
                {
                    return LanguageManager.GetLanguageString("KeyOutofdate");
                }

                return LanguageManager.GetLanguageString("KeyUptodate");
            }
        }

        public string Type
        {
            get
            {
                // Stays empty for any segment type not listed below.
                string result = "";

                switch (_type.Value)
                {
                    case SegmentType.Premark:
                        result = LanguageManager.GetLanguageString("KeyPremark");
                        break;
                    case SegmentType.PremarkTotalled:
                        result = LanguageManager.GetLanguageString("KeyPremarkTotalled");
                        break;
                    case SegmentType.RuntimeTotalled:
                        result = LanguageManager.GetLanguageString("KeyRuntimeTotalled");
                        break;
                    case SegmentType.Runtime:
                        result = LanguageManager.GetLanguageString("KeyRuntime");
                        break;
                }

                return result;
            }
        }
    }
}
