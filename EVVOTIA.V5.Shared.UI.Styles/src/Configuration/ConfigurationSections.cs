/*
 * Binds sections of the application configuration file to typed objects through
 * System.Configuration. Each section class exposes one default collection, the generic
 * ConfigurationElementCollection, which creates an element of its type parameter for each child
 * element read from the XML; the element classes then read their attributes through the base
 * indexer, keyed by the names in their ConfigurationProperty attributes. Element types share three
 * bases (a format; a value and translation; an id and translation), and the rest declare their
 * attributes themselves.
 */
using System.Configuration;

namespace EVVOTIA.V5.Shared.UI.Styles.Configuration
{
    /// <summary>
    /// The elements of a section of the system configuration, one XML element each, named as the
    /// section's property says, e.g. &lt;languages&gt;&lt;language id="19" name="English" isoCode="en-GB" /&gt;&lt;/languages&gt;.
    /// </summary>
    public class ConfigurationElementCollection<T> : ConfigurationElementCollection where T : ConfigurationElement, new()
    {
        /// <summary>
        /// The configuration system calls this for each child element it reads and then fills in
        /// the new object's attributes; the new() constraint on T is what lets the generic
        /// collection build the element without knowing its type here.
        /// </summary>
        protected override ConfigurationElement CreateNewElement()
        {
            return new T();
        }

        /// <summary>
        /// The element object itself serves as its own key, so no attribute such as id is used to
        /// identify or look up entries in the collection.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return element;
        }
    }

    /// <summary>An element whose attribute "format" is a format string.</summary>
    public class FormatConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// The name in ConfigurationProperty is the XML attribute name and must match the indexer
        /// key used in the getter and setter, since both name the same attribute.
        /// </summary>
        [ConfigurationProperty("format")]
        public string Format
        {
            get => (string)base["format"];
            set => base["format"] = value;
        }
    }

    /// <summary>An element with a value and the language key of its text.</summary>
    public class ValueTranslationConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Value is read as a string with no conversion, whatever the attribute holds.
        /// </summary>
        [ConfigurationProperty("value")]
        public string Value
        {
            get => (string)base["value"];
            set => base["value"] = value;
        }

        [ConfigurationProperty("translation")]
        public string Translation
        {
            get => (string)base["translation"];
            set => base["translation"] = value;
        }
    }

    /// <summary>An element with an id and the language key of its text.</summary>
    public class IdTranslationConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Unlike the int ids of LanguageConfigurationElement, PrintingCodeConfigurationElement and
        /// DefaultQueryConfigurationElement, this id is a string, so pattern and border style ids
        /// are kept as text and never parsed as integers.
        /// </summary>
        [ConfigurationProperty("id")]
        public string Id
        {
            get => (string)base["id"];
            set => base["id"] = value;
        }

        [ConfigurationProperty("translation")]
        public string Translation
        {
            get => (string)base["translation"];
            set => base["translation"] = value;
        }
    }

    /// <summary>The section "languages": its &lt;language&gt; elements.</summary>
    public class LanguageConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// IsDefaultCollection with an empty name puts the child elements directly inside the
        /// section element with no wrapper, and AddItemName sets each child's tag, here language;
        /// base[""] returns the collection the configuration system made for this property, which
        /// is why the cast to the declared type holds.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(LanguageConfigurationElement), AddItemName = "language")]
        public ConfigurationElementCollection<LanguageConfigurationElement> Language => (ConfigurationElementCollection<LanguageConfigurationElement>)base[""];
    }

    public class LanguageConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("id")]
        public int Id
        {
            // Because the property type is int, the id attribute must parse as an integer; the
            // getter's cast relies on the configuration system having converted it already.
            get => (int)base["id"];
            set => base["id"] = value;
        }

        [ConfigurationProperty("name")]
        public string Name
        {
            get => (string)base["name"];
            set => base["name"] = value;
        }

        /// <summary>
        /// The XML attribute is isoCode in camel case while the property is ISOCode; the file must
        /// use the attribute name.
        /// </summary>
        [ConfigurationProperty("isoCode")]
        public string ISOCode
        {
            get => (string)base["isoCode"];
            set => base["isoCode"] = value;
        }
    }

    /// <summary>The section "dateFormats": its &lt;dateFormat&gt; elements.</summary>
    public class DateFormatConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(DateFormatConfigurationElement), AddItemName = "dateFormat")]
        public ConfigurationElementCollection<DateFormatConfigurationElement> DateFormat => (ConfigurationElementCollection<DateFormatConfigurationElement>)base[""];
    }

    /// <summary>
    /// An empty subclass still matters: it gives the section its own element type for
    /// CreateNewElement, while format comes from FormatConfigurationElement.
    /// </summary>
    public class DateFormatConfigurationElement : FormatConfigurationElement
    {
    }

    /// <summary>The section "priceFormats": its &lt;priceFormat&gt; elements.</summary>
    public class PriceFormatConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(PriceFormatConfigurationElement), AddItemName = "priceFormat")]
        public ConfigurationElementCollection<PriceFormatConfigurationElement> PriceFormat => (ConfigurationElementCollection<PriceFormatConfigurationElement>)base[""];
    }

    public class PriceFormatConfigurationElement : FormatConfigurationElement
    {
    }

    /// <summary>The section "horizontalAlignments": its &lt;horizontalAlignment&gt; elements.</summary>
    public class HorizontalAlignmentConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// The collection's property name, HorizontalAlignmentCode, plays no part in the XML; only
        /// AddItemName decides the child tag, horizontalAlignment.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(HorizontalAlignmentConfigurationElement), AddItemName = "horizontalAlignment")]
        public ConfigurationElementCollection<HorizontalAlignmentConfigurationElement> HorizontalAlignmentCode => (ConfigurationElementCollection<HorizontalAlignmentConfigurationElement>)base[""];
    }

    public class HorizontalAlignmentConfigurationElement : ValueTranslationConfigurationElement
    {
    }

    /// <summary>The section "verticalAlignments": its &lt;verticalAlignment&gt; elements.</summary>
    public class VerticalAlignmentConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(VerticalAlignmentConfigurationElement), AddItemName = "verticalAlignment")]
        public ConfigurationElementCollection<VerticalAlignmentConfigurationElement> VerticalAlignmentCode => (ConfigurationElementCollection<VerticalAlignmentConfigurationElement>)base[""];
    }

    public class VerticalAlignmentConfigurationElement : ValueTranslationConfigurationElement
    {
    }

    /// <summary>The section "textOrientations": its &lt;textOrientation&gt; elements.</summary>
    public class TextOrientationConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(TextOrientationConfigurationElement), AddItemName = "textOrientation")]
        public ConfigurationElementCollection<TextOrientationConfigurationElement> TextOrientationCode => (ConfigurationElementCollection<TextOrientationConfigurationElement>)base[""];
    }

    /// <summary>
    /// Text orientation elements, like both alignment element types, take value and translation
    /// from ValueTranslationConfigurationElement.
    /// </summary>
    public class TextOrientationConfigurationElement : ValueTranslationConfigurationElement
    {
    }

    /// <summary>The section "patternStyles": its &lt;patternStyle&gt; elements.</summary>
    public class PatternStyleConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(PatternStyleConfigurationElement), AddItemName = "patternStyle")]
        public ConfigurationElementCollection<PatternStyleConfigurationElement> PatternStyleCode => (ConfigurationElementCollection<PatternStyleConfigurationElement>)base[""];
    }

    /// <summary>
    /// Pattern style elements take their id and translation attributes from
    /// IdTranslationConfigurationElement, and so do both border style element types below.
    /// </summary>
    public class PatternStyleConfigurationElement : IdTranslationConfigurationElement
    {
    }

    /// <summary>The section "borderStyles": its &lt;borderStyle&gt; elements.</summary>
    public class BorderStyleConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(BorderStyleConfigurationElement), AddItemName = "borderStyle")]
        public ConfigurationElementCollection<BorderStyleConfigurationElement> BorderStyleCode => (ConfigurationElementCollection<BorderStyleConfigurationElement>)base[""];
    }

    public class BorderStyleConfigurationElement : IdTranslationConfigurationElement
    {
    }

    /// <summary>The section "borderStylesCP": its &lt;borderStyle&gt; elements.</summary>
    public class BorderStyleCPConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// This section uses the same child tag, borderStyle, as BorderStyleConfigurationSection;
        /// the two stay apart because each is read as its own section and each builds its own
        /// element type.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(BorderStyleCPConfigurationElement), AddItemName = "borderStyle")]
        public ConfigurationElementCollection<BorderStyleCPConfigurationElement> BorderStyleCPCode => (ConfigurationElementCollection<BorderStyleCPConfigurationElement>)base[""];
    }

    public class BorderStyleCPConfigurationElement : IdTranslationConfigurationElement
    {
    }

    /// <summary>The section "printingCodes": its &lt;printingCode&gt; elements.</summary>
    public class PrintingCodeConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(PrintingCodeConfigurationElement), AddItemName = "printingCode")]
        public ConfigurationElementCollection<PrintingCodeConfigurationElement> PrintCode => (ConfigurationElementCollection<PrintingCodeConfigurationElement>)base[""];
    }

    /// <summary>
    /// Its id is an int, unlike the string id of IdTranslationConfigurationElement, and it adds a
    /// code attribute, so it declares all three attributes itself.
    /// </summary>
    public class PrintingCodeConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("id")]
        public int Id
        {
            get => (int)base["id"];
            set => base["id"] = value;
        }

        [ConfigurationProperty("code")]
        public string Code
        {
            get => (string)base["code"];
            set => base["code"] = value;
        }

        [ConfigurationProperty("translation")]
        public string Translation
        {
            get => (string)base["translation"];
            set => base["translation"] = value;
        }
    }

    /// <summary>The section "defaultQueries": its &lt;defaultQuery&gt; elements.</summary>
    public class DefaultQueriesConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// The defaultQuery children likewise sit directly inside the section element, with no
        /// wrapper.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(DefaultQueryConfigurationElement), AddItemName = "defaultQuery")]
        public ConfigurationElementCollection<DefaultQueryConfigurationElement> DefaultQueries => (ConfigurationElementCollection<DefaultQueryConfigurationElement>)base[""];
    }

    public class DefaultQueryConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("id")]
        public int Id
        {
            get => (int)base["id"];
            set => base["id"] = value;
        }

        [ConfigurationProperty("local")]
        public string Local
        {
            get => (string)base["local"];
            set => base["local"] = value;
        }

        /// <summary>
        /// The language key attribute here is named translationCode, not translation as in the
        /// other elements, and the XML must use that name.
        /// </summary>
        [ConfigurationProperty("translationCode")]
        public string TranslationCode
        {
            get => (string)base["translationCode"];
            set => base["translationCode"] = value;
        }
    }
}
