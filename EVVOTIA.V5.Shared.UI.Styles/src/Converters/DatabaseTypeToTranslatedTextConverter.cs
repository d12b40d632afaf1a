using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// The text of a database type (its name, e.g. "Cars_Current"): the language's text of that
    /// key, else the name with spaces for underscores ("Cars Current").
    /// </summary>
    public static class DatabaseTypeToTranslatedTextConverter
    {
        public static string Translate(string databaseType)
        {
            return databaseType == null ? null : LanguageManager.GetLanguageString(databaseType).Replace('_', ' ');
        }
    }
}
