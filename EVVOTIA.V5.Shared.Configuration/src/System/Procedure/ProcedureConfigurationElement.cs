/*
 * One <procedure> element. Its required file and method attributes together form its key in
 * ProcedureCollection, and its display texts are kept per language.
 */
using System;
using System.Configuration;

namespace EVVOTIA.V5.Shared.Configuration.System.Procedure
{
    public class ProcedureConfigurationElement : ConfigurationElement
    {
        private const string FileProperty = "file";
        private const string MethodProperty = "method";
        private const string TypeProperty = "type";
        private const string DisplayTextsProperty = "displayTexts";

        [ConfigurationProperty(FileProperty, IsRequired = true)]
        public string File
        {
            get { return (string)base[FileProperty]; }
            set { base[FileProperty] = value; }
        }

        [ConfigurationProperty(MethodProperty, IsRequired = true)]
        public string Method
        {
            get { return (string)base[MethodProperty]; }
            set { base[MethodProperty] = value; }
        }

        /// <summary>
        /// Read as an int, so a non-numeric value fails when the section is loaded.
        /// </summary>
        [ConfigurationProperty(TypeProperty, IsRequired = true)]
        public int Type
        {
            get { return (int)base[TypeProperty]; }
            set { base[TypeProperty] = value; }
        }

        /// <summary>
        /// Language-keyed texts that ProcedureManager searches for a translation, falling back to
        /// en-IN.
        /// </summary>
        [ConfigurationProperty(DisplayTextsProperty, IsRequired = true, IsKey = false, IsDefaultCollection = true)]
        public TextCollection Texts
        {
            get { return (TextCollection)base[DisplayTextsProperty]; }
            set { base[DisplayTextsProperty] = value; }
        }
    }
}
