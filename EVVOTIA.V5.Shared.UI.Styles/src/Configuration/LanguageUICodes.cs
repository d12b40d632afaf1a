using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Shared.Configuration;

namespace EVVOTIA.V5.Shared.UI.Styles.Configuration
{
    /// <summary>
    /// The languages of the system configuration's section: all of them for the database output,
    /// those with an ISO code for the user interface.
    /// </summary>
    public class LanguageUICodes
    {
        public LanguageUICodes(string sectionName)
        {
            var section = ConfigurationSystem.GetSystemConfiguration()?.GetSection(sectionName) as LanguageConfigurationSection
                ?? new LanguageConfigurationSection();
            dbLanguages = section.Language.Cast<LanguageConfigurationElement>().ToList();
            uiLanguages = dbLanguages.Where(language => !string.IsNullOrEmpty(language.ISOCode)).ToList();
        }

        public List<LanguageConfigurationElement> dbLanguages { get; private set; }

        public List<LanguageConfigurationElement> uiLanguages { get; private set; }
    }
}
