/*
 * Turns a notification source into a display label. Each of the seven listed sources is looked up
 * by a fixed key in the language manager, and any other value falls back to its enum name.
 */
using EVVOTIA.V5.V5Monitor.Shared.UI;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.V5Monitor.Shared.UI
{
    public static class Extensions
    {
        public static string Translate(this NotificationSource source)
        {
            switch (source)
            {
                // EQF has no key of its own and is shown with the licence label.
                case NotificationSource.EQF: return EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyLicence");
                case NotificationSource.OnSystem: return EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyOnSystemLabel");
                case NotificationSource.OnDataUpdate: return EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyOnDataUpdateLabel");
                case NotificationSource.OnQuickUpdate: return EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyOnQuickUpdateLabel");
                case NotificationSource.WLTP: return EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyWLTP");
                case NotificationSource.LicensedProcedure: return EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyLicensedProcedure");
                case NotificationSource.V5Update: return EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyV5Update");
                // A source with no case above shows its raw enum name rather than failing, so a
                // source needs a case here to be translated.
                default: return source.ToString();
            }
        }
    }
}
