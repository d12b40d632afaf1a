using System.Collections.Generic;

namespace EVVOTIA.V5.Setup.Utility
{
    /// <summary>
    /// The EVVOTIA language codes, as the language module's name in [Modules32] Language carries
    /// them (its third part, the three-letter Windows language name), and the ISO names the V5
    /// user settings keep in [User] UILanguage.
    /// </summary>
    public static class LanguageHelper
    {
        private const string English = "en-IN";

        private static readonly Dictionary<string, string> IsoLanguages = new Dictionary<string, string>
        {
            { "ENG", English },
            { "DEU", "de-DE" },
            { "ELL", "el-GR" },
            { "ESP", "es-ES" },
            { "ESM", "es-MX" },
            { "FRA", "fr-FR" },
            { "ITA", "it-IT" },
            { "JPN", "ja-JP" },
            { "KOR", "ko-KR" },
            { "NLD", "nl-NL" },
            { "PTG", "pt-PT" },
            { "PTB", "pt-BR" },
            { "CHS", "zh-CN" }
        };

        /// <summary>The ISO name of the (upper-case) code; English, en-IN, for a code not known.</summary>
        public static string ConvertEVVOTIALanguageToISO(string evvotiaLanguage)
        {
            string iso;
            return evvotiaLanguage != null && IsoLanguages.TryGetValue(evvotiaLanguage, out iso) ? iso : English;
        }
    }
}
