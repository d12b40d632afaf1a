using System;

namespace EVVOTIA.V5.Shared.UI.Languages
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The text of the value's key: "Key" and its name with only the first letter in capitals
        /// (CONTINUOUS: KeyContinuous); the name itself when the table has no such key.
        /// </summary>
        public static string Translate(this Enum value)
        {
            var name = value.ToString();
            var key = "Key" + name.Substring(0, 1).ToUpperInvariant() + name.Substring(1).ToLowerInvariant();
            var text = LanguageManager.GetLanguageString(key);
            return text == key ? name : text;
        }
    }
}
