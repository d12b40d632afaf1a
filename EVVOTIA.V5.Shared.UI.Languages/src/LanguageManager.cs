using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace EVVOTIA.V5.Shared.UI.Languages
{
    /// <summary>
    /// Gives the user interface texts by key from the table of the language set, embedded in this
    /// assembly (LanguageTexts.txt, English; a language of its own would be LanguageTexts.{iso}.txt).
    /// A key the table does not hold is answered with the key itself.
    /// </summary>
    public static class LanguageManager
    {
        private const string TableName = "EVVOTIA.V5.Shared.UI.Languages.LanguageTexts";

        private static Dictionary<string, string> _texts = Load(null);

        internal static IDictionary<string, string> Texts => _texts;

        public static string GetLanguageString(string key)
        {
            string text;
            return key != null && _texts.TryGetValue(key, out text) ? text : key;
        }

        /// <summary>
        /// Switches to the table of the language (an ISO name such as "en-GB"), or to the English
        /// one when that language has none.
        /// </summary>
        public static void SetLanguage(string isoLanguage)
        {
            _texts = Load(isoLanguage);
        }

        private static Dictionary<string, string> Load(string isoLanguage)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var stream = (isoLanguage == null ? null : assembly.GetManifestResourceStream(TableName + "." + isoLanguage + ".txt"))
                ?? assembly.GetManifestResourceStream(TableName + ".txt");
            var texts = new Dictionary<string, string>();
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.Split(new[] { '\t' }, 2);
                    if (parts.Length == 2 && !line.StartsWith("#"))
                    {
                        texts[parts[0]] = parts[1];
                    }
                }
            }
            return texts;
        }
    }
}
