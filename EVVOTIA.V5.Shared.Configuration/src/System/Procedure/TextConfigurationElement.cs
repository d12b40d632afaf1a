/*
 * One <text> element with required language, displayName and description attributes. The language
 * is the element's key in TextCollection, and ProcedureManager returns the other two values
 * through its ref arguments.
 */
using System.Configuration;

namespace EVVOTIA.V5.Shared.Configuration.System.Procedure
{
    public class TextConfigurationElement : ConfigurationElement
    {
        private const string LanguageProperty = "language";
        private const string DisplayNameProperty = "displayName";
        private const string DescriptionProperty = "description";

        [ConfigurationProperty(LanguageProperty, IsRequired = true)]
        public string Language
        {
            get { return (string)base[LanguageProperty]; }
            set { base[LanguageProperty] = value; }
        }

        [ConfigurationProperty(DisplayNameProperty, IsRequired = true)]
        public string DisplayName
        {
            get { return (string)base[DisplayNameProperty]; }
            set { base[DisplayNameProperty] = value; }
        }

        [ConfigurationProperty(DescriptionProperty, IsRequired = true)]
        public string Description
        {
            get { return (string)base[DescriptionProperty]; }
            set { base[DescriptionProperty] = value; }
        }
    }
}
