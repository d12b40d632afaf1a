/*
 * Keeps the editable model behind a panel of cell format styles: named formats, each holding a
 * fixed list of format items with font, alignment, number, pattern and border values. The
 * constructor reads format names from section headers in a system and a user XLJATFMT.INI file. It
 * builds the item list for each name, fills every item from the settings provider, and deep-copies
 * the result as a reset baseline. Selector properties then read and write one item of the selected
 * format, converting stored raw strings to localised display strings and back. SaveSettings stores
 * the chosen default format, strips deleted formats from the user file and writes every non-system
 * item back.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles.Configuration;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    /// <summary>
    /// All edits stay in memory until SaveSettings runs, because the private write and delete
    /// helpers are only reached from there. Selector properties dereference lstSelectedFormatStyle,
    /// which is first set when the constructor selects the default format.
    /// </summary>
    internal class StylesSettings : IStylesSettings, ISettingsBase
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IJATOSettingsProvider settings;
        /// <summary>
        /// Baseline deep copy taken once in the constructor; ResetItem and ResetAllItems restore
        /// from it, and nothing in this class replaces it afterwards.
        /// </summary>
        private Dictionary<string, List<FormatStructure>> _oldDictFormatsStyles;
        /// <summary>
        /// Working state keyed by format name; every list holds its items in the order
        /// CreateEmptyFormatStyles builds them, which ResetAllItems relies on.
        /// </summary>
        private Dictionary<string, List<FormatStructure>> _modDictFormatsStyles;
        /// <summary>
        /// Points at the list object inside _modDictFormatsStyles for the selected format, not a
        /// copy, so every selector setter edits the working data directly.
        /// </summary>
        private List<FormatStructure> lstSelectedFormatStyle;
        /// <summary>
        /// Maps an item's localised name to its INI section suffix, which starts with a comma;
        /// filled by CreateEmptyFormatStyles and read both when loading and when saving.
        /// </summary>
        private Dictionary<string, string> dictFormatNameINI;
        /// <summary>
        /// User-side INI path, the only file DeleteXLJATFMTINIDeletedFormats rewrites; the system
        /// path below is only read for format names.
        /// </summary>
        private string XLJATFMTIni;
        private string XLJATFMTIni_system;
        /// <summary>
        /// Result of LoadSettings, never empty after it runs; the constructor selects this format
        /// first.
        /// </summary>
        private string defaultStyle;
        /// <summary>
        /// Follows every SelectedFormat assignment and is what SaveSettings stores as the user's
        /// default format.
        /// </summary>
        private string selectedDefaultStyle;
        private List<BorderStyle> _borderStyleList;
        private List<BorderStyle> _patternStyleList;
        /// <summary>
        /// Names removed by DeleteExistingFormat; the next SaveSettings strips their sections from
        /// the user file.
        /// </summary>
        private List<string> _deletedFormats;
        /// <summary>
        /// Names created by AddNewFormat; DeleteXLJATFMTINIDeletedFormats leaves the file alone for
        /// any name found here.
        /// </summary>
        private List<string> _AddedFormats;
        private string copyFromFormat;
        /// <summary>
        /// Pending name for AddNewFormat, set through NewSelectedFormat and cleared after use.
        /// </summary>
        private string newFormatCode;
        /// <summary>
        /// Localised words, uppercased once, used both as display entries in the choice lists and
        /// as the targets GetRawProperty compares against.
        /// </summary>
        private string defaultTranslation;
        private string unusedTranslation;
        private string trueTranslation;
        private string falseTranslation;
        /// <summary>
        /// Set by the catch blocks of the save helpers and read by SaveSettings to build its return
        /// value.
        /// </summary>
        private bool formatSaveFailed;

        /// <summary>
        /// Format names in INI order, system names first; AddNewFormat appends to it and
        /// DeleteExistingFormat removes from it.
        /// </summary>
        private List<string> _AvailFormats;
        /// <summary>
        /// The steps run in a fixed order: format names before the empty item lists, item lists
        /// before their INI values, and the alignment, orientation, pattern and border tables
        /// before SelectedFormat, whose setter looks values up in them.
        /// </summary>
        public StylesSettings(IJATOSettingsProvider provider)
        {
            // Cache Settings Provider
            settings = provider;

            // Created before the population steps that fill them; dictFormatNameINI is filled as a
            // side effect of CreateEmptyFormatStyles.
            _modDictFormatsStyles = new Dictionary<string, List<FormatStructure>>();
            dictFormatNameINI = new Dictionary<string, string>();

            // Load xlsjfmt.ini location
            XLJATFMTIni_system = Path.Combine(settings.EvvotiaPath, "XLJATFMT.INI");
            XLJATFMTIni = Path.Combine(settings.UserPath, "XLJATFMT.INI");

            _AvailableFormatItems = new List<string>();

            // Get list of Available Formats from XLJATFMT.INI file
            _AvailFormats = new List<string>();

            // Uppercasing here keeps the display lists and GetRawProperty using the exact same
            // strings, so an entry chosen from AvailableBoldStyles maps back to TRUE or FALSE.
            defaultTranslation = LanguageManager.GetLanguageString("KeyDefault").ToUpper();
            unusedTranslation = LanguageManager.GetLanguageString("KeyUnused").ToUpper();
            falseTranslation = LanguageManager.GetLanguageString("KeyFalse").ToUpper();
            trueTranslation = LanguageManager.GetLanguageString("KeyTrue").ToUpper();

            // Load Style Settings
            LoadSettings();

            // Replaces the empty list made above with the names found in the INI section headers.
            _AvailFormats = GetXLJATFMTStyles();
            CreateEmptyFormatStyles();
            PopulateTheEntireFormatStructure();

            // Needs a format named Default among the loaded names; PopulateAvailableFormatItems
            // indexes the dictionary with that key and throws KeyNotFoundException if it is
            // absent.
            PopulateAvailableFormatItems();
            // Taken after all INI values are loaded and before SelectedFormat runs below, so the
            // baseline holds the values as read, before selection writes normalised values back
            // into the items.
            _oldDictFormatsStyles = deepCopyFormatStyles(_modDictFormatsStyles);

            // Populate Lists
            _AvailableFontNames = new List<string>();
            _AvailableFontNames.Add(defaultTranslation);
            // FontFamily.Families lists the font families installed on the machine running the
            // panel, so this list varies by host.
            foreach (FontFamily ff in FontFamily.Families)
            {
                _AvailableFontNames.Add(ff.Name);
            }

            _AvailableFontSizes = new List<string>();
            // Sizes are kept as strings because SelectedFontSize stores the chosen entry straight
            // into FontSize, the localised default word included.
            _AvailableFontSizes.Add(defaultTranslation);
            _AvailableFontSizes.Add("8");
            _AvailableFontSizes.Add("9");
            _AvailableFontSizes.Add("10");
            _AvailableFontSizes.Add("11");
            _AvailableFontSizes.Add("12");
            _AvailableFontSizes.Add("14");
            _AvailableFontSizes.Add("16");
            _AvailableFontSizes.Add("18");
            _AvailableFontSizes.Add("20");
            _AvailableFontSizes.Add("22");
            _AvailableFontSizes.Add("24");

            _AvailableBoldStyles = new List<string>();
            _AvailableBoldStyles.Add(defaultTranslation);
            _AvailableBoldStyles.Add(trueTranslation);
            _AvailableBoldStyles.Add(falseTranslation);

            _AvailableItalicStyles = new List<string>();
            _AvailableItalicStyles.Add(defaultTranslation);
            _AvailableItalicStyles.Add(trueTranslation);
            _AvailableItalicStyles.Add(falseTranslation);

            _AvailableWordWraps = new List<string>();
            // Word wrap starts with the unused word instead of the default word; SelectedWordWrap
            // never returns it, and choosing it stores DEFAULT through GetRawProperty.
            _AvailableWordWraps.Add(unusedTranslation);
            _AvailableWordWraps.Add(trueTranslation);
            _AvailableWordWraps.Add(falseTranslation);

            _AvailableHorAlignments = new List<string>();
            _HorizontalAlignments = new Dictionary<string, string>();

            _AvailableVerAlignments = new List<string>();
            _VerticalAlignments = new Dictionary<string, string>();

            _AvailablePatternStyles = new List<string>();
            _AvailableBorderStyles = new List<string>();
            _patternStyleList = new List<BorderStyle>();
            _borderStyleList = new List<BorderStyle>();

            _AvailableTextOrientations = new List<string>();
            _TextOrientations = new Dictionary<string, string>();

            // These five calls must come before the SelectedFormat assignment below, since that
            // setter converts stored codes to display keys through the dictionaries they fill.
            PopulateListOfAvailableHorizontalAlignments();
            PopulateListOfAvailableVerticalAlignments();
            PopulateListOfAvailablePatternStyles();
            PopulateListOfAvailableBorderStyles();
            PopulateAvailableTextOrientations();

            // LoadSettings leaves defaultStyle non-empty, so this branch runs on the normal path;
            // the name must be a loaded format, or the dictionary lookup in the SelectedFormat
            // setter throws.
            if (defaultStyle.Length > 0)
            {
                copyFromFormat = defaultStyle;
                // Setting SelectedFormat also selects the first item and pushes each of its values
                // back through the selector setters.
                SelectedFormat = defaultStyle;
                selectedDefaultStyle = defaultStyle;
                // Repeats what the SelectedFormat setter has just assigned; the field refers to
                // the same list object held in _modDictFormatsStyles.
                lstSelectedFormatStyle = _modDictFormatsStyles[defaultStyle];
            }

            _deletedFormats = new List<string>();
            _AddedFormats = new List<string>();
        }

        #region init

        /// <summary>
        /// Each FormatStructure is rebuilt through CopyFormatStructure rather than reused by
        /// reference, so later edits to the working dictionary leave the copy unchanged. Only the
        /// members CopyFormatStructure assigns are carried over; any other member keeps the
        /// FormatStructure default in the copy.
        /// </summary>
        private Dictionary<string, List<FormatStructure>> deepCopyFormatStyles(Dictionary<string, List<FormatStructure>> dictCopyFromFormatStyle)
        {
            Dictionary<string, List<FormatStructure>> deepCopiedDict = new Dictionary<string, List<FormatStructure>>();

            foreach (KeyValuePair<string, List<FormatStructure>> entry in dictCopyFromFormatStyle)
            {
                List<FormatStructure> l = new List<FormatStructure>();
                foreach (FormatStructure fs in entry.Value)
                {
                    FormatStructure nfs = new FormatStructure();

                    CopyFormatStructure(fs, nfs);
                    l.Add(nfs);
                }
                deepCopiedDict.Add(entry.Key, l);
            }
            return deepCopiedDict;
        }

        /// <summary>
        /// Reads the horizontalAlignments section of the system configuration; if the section is
        /// absent an empty one is used and both the list and the map stay empty. Keys are
        /// uppercased translations and values are the codes stored in the INI; two elements with
        /// the same uppercased translation make Dictionary.Add throw ArgumentException.
        /// </summary>
        private void PopulateListOfAvailableHorizontalAlignments()
        {
            System.Configuration.Configuration configuration = V5.Shared.Configuration.ConfigurationSystem.GetSystemConfiguration();

            HorizontalAlignmentConfigurationSection cs = (HorizontalAlignmentConfigurationSection)configuration.GetSection("horizontalAlignments") ?? new HorizontalAlignmentConfigurationSection();

            foreach (ConfigurationElement element in cs.HorizontalAlignmentCode)
            {
                HorizontalAlignmentConfigurationElement HorAlignCode = (HorizontalAlignmentConfigurationElement)element;
                _AvailableHorAlignments.Add(HorAlignCode.Translation.ToUpper());
                _HorizontalAlignments.Add(HorAlignCode.Translation.ToUpper(), HorAlignCode.Value);
            }
        }

        /// <summary>
        /// Same construction as the horizontal table, from the textOrientations section;
        /// SelectedTextOrientation converts through the resulting map in both directions.
        /// </summary>
        private void PopulateAvailableTextOrientations()
        {
            System.Configuration.Configuration configuration = V5.Shared.Configuration.ConfigurationSystem.GetSystemConfiguration();

            TextOrientationConfigurationSection cs = (TextOrientationConfigurationSection)configuration.GetSection("textOrientations") ?? new TextOrientationConfigurationSection();

            foreach (ConfigurationElement element in cs.TextOrientationCode)
            {
                TextOrientationConfigurationElement TxtOrient = (TextOrientationConfigurationElement)element;
                _AvailableTextOrientations.Add(TxtOrient.Translation.ToUpper());
                _TextOrientations.Add(TxtOrient.Translation.ToUpper(), TxtOrient.Value);
            }
        }

        /// <summary>
        /// Same construction as the horizontal table, from the verticalAlignments section, feeding
        /// SelectedVerAlignment.
        /// </summary>
        private void PopulateListOfAvailableVerticalAlignments()
        {
            System.Configuration.Configuration configuration = V5.Shared.Configuration.ConfigurationSystem.GetSystemConfiguration();

            VerticalAlignmentConfigurationSection cs = (VerticalAlignmentConfigurationSection)configuration.GetSection("verticalAlignments") ?? new VerticalAlignmentConfigurationSection();

            foreach (ConfigurationElement element in cs.VerticalAlignmentCode)
            {
                VerticalAlignmentConfigurationElement VerAlignCode = (VerticalAlignmentConfigurationElement)element;
                _AvailableVerAlignments.Add(VerAlignCode.Translation.ToUpper());
                _VerticalAlignments.Add(VerAlignCode.Translation.ToUpper(), VerAlignCode.Value);
            }
        }

        /// <summary>
        /// Unlike the alignment tables, the display list keeps the translation's original case
        /// while BorderStyle.StyleDesc holds it uppercased, and the numeric code comes from the
        /// element's Id.
        /// </summary>
        private void PopulateListOfAvailablePatternStyles()
        {
            System.Configuration.Configuration configuration = V5.Shared.Configuration.ConfigurationSystem.GetSystemConfiguration();

            PatternStyleConfigurationSection cs = (PatternStyleConfigurationSection)configuration.GetSection("patternStyles") ?? new PatternStyleConfigurationSection();

            foreach (ConfigurationElement element in cs.PatternStyleCode)
            {
                PatternStyleConfigurationElement PatStyleCode = (PatternStyleConfigurationElement)element;
                _AvailablePatternStyles.Add(PatStyleCode.Translation);

                BorderStyle bs = new BorderStyle();
                // If Id is text that is not a number, Convert.ToInt32 throws FormatException and
                // the constructor fails.
                bs.StyleCode = Convert.ToInt32(PatStyleCode.Id);
                bs.StyleDesc = PatStyleCode.Translation.ToUpper();

                _patternStyleList.Add(bs);
            }
        }

        /// <summary>
        /// Built the same way as the pattern table, from the borderStylesCP section;
        /// BorderStyleList hands out these entries.
        /// </summary>
        private void PopulateListOfAvailableBorderStyles()
        {
            System.Configuration.Configuration configuration = V5.Shared.Configuration.ConfigurationSystem.GetSystemConfiguration();

            BorderStyleCPConfigurationSection cs = (BorderStyleCPConfigurationSection)configuration.GetSection("borderStylesCP") ?? new BorderStyleCPConfigurationSection();

            foreach (ConfigurationElement element in cs.BorderStyleCPCode)
            {
                BorderStyleCPConfigurationElement BorderStyleCode = (BorderStyleCPConfigurationElement)element;
                _AvailableBorderStyles.Add(BorderStyleCode.Translation);

                BorderStyle bs = new BorderStyle();
                bs.StyleCode = Convert.ToInt32(BorderStyleCode.Id);
                bs.StyleDesc = BorderStyleCode.Translation.ToUpper();

                _borderStyleList.Add(bs);
            }
        }

        // Create empty format styles
        private void CreateEmptyFormatStyles()
        {
            // Each new format gets the same 45 items in the same order, and ResetAllItems pairs
            // items by that order. A name listed twice in _AvailFormats is built only once because
            // of the ContainsKey check, and an existing entry is never replaced.
            List<FormatStructure> fs_List;

            foreach (string fmtCode in _AvailFormats)
            {
                fs_List = new List<FormatStructure>();

                if (!_modDictFormatsStyles.ContainsKey(fmtCode))
                {
                    FormatStructure fs = new FormatStructure();
                    // FormatName is the localised text for the language key, and it is the key for
                    // every later lookup, in dictFormatNameINI and in the First and FirstOrDefault
                    // searches over item lists.
                    fs.FormatName = LanguageManager.GetLanguageString("KeyVersionHeader");
                    // The suffix, leading comma included, is appended to the format name to form
                    // the INI section: "MyFormat" plus ",Version_Header" gives
                    // "MyFormat,Version_Header". Only the first format fills the map, since later
                    // formats find the name already present. If two language keys return the same
                    // text, the second item shares the first item's suffix.
                    if (!dictFormatNameINI.ContainsKey(fs.FormatName)) { dictFormatNameINI.Add(fs.FormatName, ",Version_Header"); }
                    fs_List.Add(fs);

                    FormatStructure fs_02 = new FormatStructure();
                    fs_02.FormatName = LanguageManager.GetLanguageString("KeyVersionHeaderChanged");
                    if (!dictFormatNameINI.ContainsKey(fs_02.FormatName)) { dictFormatNameINI.Add(fs_02.FormatName, ",Version_Header_Highlight"); }
                    fs_List.Add(fs_02);

                    FormatStructure fs_03 = new FormatStructure();
                    fs_03.FormatName = LanguageManager.GetLanguageString("KeyItemDescriptions");
                    if (!dictFormatNameINI.ContainsKey(fs_03.FormatName)) { dictFormatNameINI.Add(fs_03.FormatName, ",Item_Description"); }
                    fs_List.Add(fs_03);

                    FormatStructure fs_04 = new FormatStructure();
                    fs_04.FormatName = LanguageManager.GetLanguageString("KeyStandardData");
                    if (!dictFormatNameINI.ContainsKey(fs_04.FormatName)) { dictFormatNameINI.Add(fs_04.FormatName, ",Item_Current"); }
                    fs_List.Add(fs_04);

                    FormatStructure fs_05 = new FormatStructure();
                    fs_05.FormatName = LanguageManager.GetLanguageString("KeyStandardDataChanged");
                    if (!dictFormatNameINI.ContainsKey(fs_05.FormatName)) { dictFormatNameINI.Add(fs_05.FormatName, ",Item_Current_Highlight"); }
                    fs_List.Add(fs_05);

                    FormatStructure fs_06 = new FormatStructure();
                    fs_06.FormatName = LanguageManager.GetLanguageString("KeyVehicleBenchmark");
                    if (!dictFormatNameINI.ContainsKey(fs_06.FormatName)) { dictFormatNameINI.Add(fs_06.FormatName, ",Vehicle_Benchmark"); }
                    fs_List.Add(fs_06);

                    FormatStructure fs_07 = new FormatStructure();
                    fs_07.FormatName = LanguageManager.GetLanguageString("KeyVehicleBenchmarkChanged");
                    if (!dictFormatNameINI.ContainsKey(fs_07.FormatName)) { dictFormatNameINI.Add(fs_07.FormatName, ",Vehicle_Benchmark_Highlight"); }
                    fs_List.Add(fs_07);

                    FormatStructure fs_08 = new FormatStructure();
                    fs_08.FormatName = LanguageManager.GetLanguageString("KeyWorkbookGuideDescriptions");
                    if (!dictFormatNameINI.ContainsKey(fs_08.FormatName)) { dictFormatNameINI.Add(fs_08.FormatName, ",Vehicle_Primary"); }
                    fs_List.Add(fs_08);

                    FormatStructure fs_09 = new FormatStructure();
                    fs_09.FormatName = LanguageManager.GetLanguageString("KeyHistoricalVehicle");
                    if (!dictFormatNameINI.ContainsKey(fs_09.FormatName)) { dictFormatNameINI.Add(fs_09.FormatName, ",Vehicle_Historical"); }
                    fs_List.Add(fs_09);

                    FormatStructure fs_10 = new FormatStructure();
                    fs_10.FormatName = LanguageManager.GetLanguageString("KeyHistoricalVehicleChanged");
                    if (!dictFormatNameINI.ContainsKey(fs_10.FormatName)) { dictFormatNameINI.Add(fs_10.FormatName, ",Vehicle_Historical_Highlight"); }
                    fs_List.Add(fs_10);

                    FormatStructure fs_11 = new FormatStructure();
                    fs_11.FormatName = LanguageManager.GetLanguageString("KeyHistoricalItem");
                    if (!dictFormatNameINI.ContainsKey(fs_11.FormatName)) { dictFormatNameINI.Add(fs_11.FormatName, ",Item_Historical"); }
                    fs_List.Add(fs_11);

                    FormatStructure fs_12 = new FormatStructure();
                    fs_12.FormatName = LanguageManager.GetLanguageString("KeyHistoricalItemChanged");
                    if (!dictFormatNameINI.ContainsKey(fs_12.FormatName)) { dictFormatNameINI.Add(fs_12.FormatName, ",Item_Historical_Highlight"); }
                    fs_List.Add(fs_12);

                    FormatStructure fs_13 = new FormatStructure();
                    fs_13.FormatName = LanguageManager.GetLanguageString("KeyOptionNameCode");
                    if (!dictFormatNameINI.ContainsKey(fs_13.FormatName)) { dictFormatNameINI.Add(fs_13.FormatName, ",Option_Description"); }
                    fs_List.Add(fs_13);

                    FormatStructure fs_14 = new FormatStructure();
                    fs_14.FormatName = LanguageManager.GetLanguageString("KeyOptionPrices");
                    if (!dictFormatNameINI.ContainsKey(fs_14.FormatName)) { dictFormatNameINI.Add(fs_14.FormatName, ",Option_RowType"); }
                    fs_List.Add(fs_14);

                    FormatStructure fs_15 = new FormatStructure();
                    fs_15.FormatName = LanguageManager.GetLanguageString("KeyOptionData");
                    if (!dictFormatNameINI.ContainsKey(fs_15.FormatName)) { dictFormatNameINI.Add(fs_15.FormatName, ",Option_Contents"); }
                    fs_List.Add(fs_15);

                    FormatStructure fs_16 = new FormatStructure();
                    fs_16.FormatName = LanguageManager.GetLanguageString("KeyBuiltOptionNameCode");
                    if (!dictFormatNameINI.ContainsKey(fs_16.FormatName)) { dictFormatNameINI.Add(fs_16.FormatName, ",BuiltOpt_Desc"); }
                    fs_List.Add(fs_16);

                    FormatStructure fs_17 = new FormatStructure();
                    fs_17.FormatName = LanguageManager.GetLanguageString("KeyBuiltOptionData");
                    if (!dictFormatNameINI.ContainsKey(fs_17.FormatName)) { dictFormatNameINI.Add(fs_17.FormatName, ",BuiltOpt_Content"); }
                    fs_List.Add(fs_17);

                    FormatStructure fs_18 = new FormatStructure();
                    fs_18.FormatName = LanguageManager.GetLanguageString("KeyEditedStandardData");
                    if (!dictFormatNameINI.ContainsKey(fs_18.FormatName)) { dictFormatNameINI.Add(fs_18.FormatName, ",Edited_Data"); }
                    fs_List.Add(fs_18);

                    FormatStructure fs_19 = new FormatStructure();
                    fs_19.FormatName = LanguageManager.GetLanguageString("KeyEditedStandardDataChanged");
                    if (!dictFormatNameINI.ContainsKey(fs_19.FormatName)) { dictFormatNameINI.Add(fs_19.FormatName, ",Edited_Data_Highlight"); }
                    fs_List.Add(fs_19);

                    FormatStructure fs_20 = new FormatStructure();
                    fs_20.FormatName = LanguageManager.GetLanguageString("KeyEditedOptionData");
                    if (!dictFormatNameINI.ContainsKey(fs_20.FormatName)) { dictFormatNameINI.Add(fs_20.FormatName, ",Edited_Option"); }
                    fs_List.Add(fs_20);

                    FormatStructure fs_21 = new FormatStructure();
                    fs_21.FormatName = LanguageManager.GetLanguageString("KeyEditedOptionNameCode");
                    if (!dictFormatNameINI.ContainsKey(fs_21.FormatName)) { dictFormatNameINI.Add(fs_21.FormatName, ",Option_Edited_Desc"); }
                    fs_List.Add(fs_21);

                    FormatStructure fs_22 = new FormatStructure();
                    fs_22.FormatName = LanguageManager.GetLanguageString("KeyUserOptionDataNameCode");
                    if (!dictFormatNameINI.ContainsKey(fs_22.FormatName)) { dictFormatNameINI.Add(fs_22.FormatName, ",Option_Added_Desc"); }
                    fs_List.Add(fs_22);

                    FormatStructure fs_23 = new FormatStructure();
                    fs_23.FormatName = LanguageManager.GetLanguageString("KeyUserOptionData");
                    if (!dictFormatNameINI.ContainsKey(fs_23.FormatName)) { dictFormatNameINI.Add(fs_23.FormatName, ",Option_Added_Cont_Desc"); }
                    fs_List.Add(fs_23);

                    FormatStructure fs_24 = new FormatStructure();
                    fs_24.FormatName = LanguageManager.GetLanguageString("KeyOptionNameCodeChanged");
                    if (!dictFormatNameINI.ContainsKey(fs_24.FormatName)) { dictFormatNameINI.Add(fs_24.FormatName, ",Option_Description_Highlight"); }
                    fs_List.Add(fs_24);

                    FormatStructure fs_25 = new FormatStructure();
                    fs_25.FormatName = LanguageManager.GetLanguageString("KeyOptionDataChanged");
                    if (!dictFormatNameINI.ContainsKey(fs_25.FormatName)) { dictFormatNameINI.Add(fs_25.FormatName, ",Option_Contents_Highlight"); }
                    fs_List.Add(fs_25);

                    FormatStructure fs_26 = new FormatStructure();
                    fs_26.FormatName = LanguageManager.GetLanguageString("KeyPricesData");
                    if (!dictFormatNameINI.ContainsKey(fs_26.FormatName)) { dictFormatNameINI.Add(fs_26.FormatName, ",Prices_Data"); }
                    fs_List.Add(fs_26);

                    FormatStructure fs_27 = new FormatStructure();
                    fs_27.FormatName = LanguageManager.GetLanguageString("KeyPricesDataChanged");
                    if (!dictFormatNameINI.ContainsKey(fs_27.FormatName)) { dictFormatNameINI.Add(fs_27.FormatName, ",Prices_Data_Highlight"); }
                    fs_List.Add(fs_27);

                    FormatStructure fs_28 = new FormatStructure();
                    fs_28.FormatName = LanguageManager.GetLanguageString("KeyRealVolumesData");
                    if (!dictFormatNameINI.ContainsKey(fs_28.FormatName)) { dictFormatNameINI.Add(fs_28.FormatName, ",Volumes_Data"); }
                    fs_List.Add(fs_28);

                    FormatStructure fs_29 = new FormatStructure();
                    fs_29.FormatName = LanguageManager.GetLanguageString("KeyPreliminaryVolumesData");
                    if (!dictFormatNameINI.ContainsKey(fs_29.FormatName)) { dictFormatNameINI.Add(fs_29.FormatName, ",Preliminary_Data"); }
                    fs_List.Add(fs_29);

                    FormatStructure fs_30 = new FormatStructure();
                    fs_30.FormatName = LanguageManager.GetLanguageString("KeyEstimatedVolumesData");
                    if (!dictFormatNameINI.ContainsKey(fs_30.FormatName)) { dictFormatNameINI.Add(fs_30.FormatName, ",Estimated_Data"); }
                    fs_List.Add(fs_30);

                    FormatStructure fs_31 = new FormatStructure();
                    fs_31.FormatName = LanguageManager.GetLanguageString("KeyForecastVolumesData");
                    if (!dictFormatNameINI.ContainsKey(fs_31.FormatName)) { dictFormatNameINI.Add(fs_31.FormatName, ",Forecast_Data"); }
                    fs_List.Add(fs_31);

                    FormatStructure fs_32 = new FormatStructure();
                    fs_32.FormatName = LanguageManager.GetLanguageString("KeyCombinedVolumesData");
                    if (!dictFormatNameINI.ContainsKey(fs_32.FormatName)) { dictFormatNameINI.Add(fs_32.FormatName, ",CombinedVol_Data"); }
                    fs_List.Add(fs_32);

                    FormatStructure fs_33 = new FormatStructure();
                    fs_33.FormatName = LanguageManager.GetLanguageString("KeyIncentiveDescription");
                    if (!dictFormatNameINI.ContainsKey(fs_33.FormatName)) { dictFormatNameINI.Add(fs_33.FormatName, ",Incentive_Description"); }
                    fs_List.Add(fs_33);

                    FormatStructure fs_34 = new FormatStructure();
                    fs_34.FormatName = LanguageManager.GetLanguageString("KeyIncentiveDescriptionChanged");
                    if (!dictFormatNameINI.ContainsKey(fs_34.FormatName)) { dictFormatNameINI.Add(fs_34.FormatName, ",Incentive_Description_Highlight"); }
                    fs_List.Add(fs_34);

                    FormatStructure fs_35 = new FormatStructure();
                    fs_35.FormatName = LanguageManager.GetLanguageString("KeyIncentiveContents");
                    if (!dictFormatNameINI.ContainsKey(fs_35.FormatName)) { dictFormatNameINI.Add(fs_35.FormatName, ",Incentive_Contents"); }
                    fs_List.Add(fs_35);

                    FormatStructure fs_36 = new FormatStructure();
                    fs_36.FormatName = LanguageManager.GetLanguageString("KeyIncentiveContentsChanged");
                    if (!dictFormatNameINI.ContainsKey(fs_36.FormatName)) { dictFormatNameINI.Add(fs_36.FormatName, ",Incentive_Contents_Highlight"); }
                    fs_List.Add(fs_36);

                    FormatStructure fs_37 = new FormatStructure();
                    fs_37.FormatName = LanguageManager.GetLanguageString("KeyIncentiveEditedDescription");
                    if (!dictFormatNameINI.ContainsKey(fs_37.FormatName)) { dictFormatNameINI.Add(fs_37.FormatName, ",Incentive_Edited_Desc"); }
                    fs_List.Add(fs_37);

                    FormatStructure fs_38 = new FormatStructure();
                    fs_38.FormatName = LanguageManager.GetLanguageString("KeyIncentiveAddedDescription");
                    if (!dictFormatNameINI.ContainsKey(fs_38.FormatName)) { dictFormatNameINI.Add(fs_38.FormatName, ",Incentive_Added_Desc"); }
                    fs_List.Add(fs_38);

                    FormatStructure fs_39 = new FormatStructure();
                    fs_39.FormatName = LanguageManager.GetLanguageString("KeyIncentiveAddedContentDescription");
                    if (!dictFormatNameINI.ContainsKey(fs_39.FormatName)) { dictFormatNameINI.Add(fs_39.FormatName, ",Incentive_Added_Cont_Desc"); }
                    fs_List.Add(fs_39);

                    FormatStructure fs_40 = new FormatStructure();
                    fs_40.FormatName = LanguageManager.GetLanguageString("KeyIncentiveRefreshedDescription");
                    if (!dictFormatNameINI.ContainsKey(fs_40.FormatName)) { dictFormatNameINI.Add(fs_40.FormatName, ",Incentive_Refreshed_Desc"); }
                    fs_List.Add(fs_40);

                    FormatStructure fs_41 = new FormatStructure();
                    fs_41.FormatName = LanguageManager.GetLanguageString("KeyEditedIncentive");
                    if (!dictFormatNameINI.ContainsKey(fs_41.FormatName)) { dictFormatNameINI.Add(fs_41.FormatName, ",Edited_Incentive"); }
                    fs_List.Add(fs_41);

                    FormatStructure fs_42 = new FormatStructure();
                    fs_42.FormatName = LanguageManager.GetLanguageString("KeyVehicleNotCurrentFullSpec");
                    if (!dictFormatNameINI.ContainsKey(fs_42.FormatName)) { dictFormatNameINI.Add(fs_42.FormatName, ",Vehicle_Not_Current_Full_Specs"); }
                    fs_List.Add(fs_42);

                    FormatStructure fs_43 = new FormatStructure();
                    fs_43.FormatName = LanguageManager.GetLanguageString("KeyVehicleCurrentNotFullSpec");
                    if (!dictFormatNameINI.ContainsKey(fs_43.FormatName)) { dictFormatNameINI.Add(fs_43.FormatName, ",Vehicle_Current_Not_Full_Specs"); }
                    fs_List.Add(fs_43);

                    FormatStructure fs_44 = new FormatStructure();
                    fs_44.FormatName = LanguageManager.GetLanguageString("KeyWLTPTaxDataOk");
                    if (!dictFormatNameINI.ContainsKey(fs_44.FormatName)) { dictFormatNameINI.Add(fs_44.FormatName, ",WLTP_TAX_Ok"); }
                    fs_List.Add(fs_44);

                    FormatStructure fs_45 = new FormatStructure();
                    fs_45.FormatName = LanguageManager.GetLanguageString("KeyWLTPTaxDataOutOfDate");
                    if (!dictFormatNameINI.ContainsKey(fs_45.FormatName)) { dictFormatNameINI.Add(fs_45.FormatName, ",WLTP_TAX_Out_of_Date"); }
                    fs_List.Add(fs_45);

                    _modDictFormatsStyles.Add(fmtCode, fs_List);
                }
            }
        }

        // Get list of valid Formats from XLJATFMT.INI file
        private List<string> GetXLJATFMTStyles()
        {
            // A format exists only if a file has a section header ending in ",Version_Header]".
            // Example: "[MyFormat,Version_Header]" is 25 characters, and Substring(1, 25 - 17)
            // gives the 8 characters "MyFormat".
            List<string> lstStyles = new List<string>();
            try
            {
                // First read the system INI file
                if (File.Exists(XLJATFMTIni_system))
                {
                    string readString = string.Empty;

                    using (StreamReader sr = File.OpenText(XLJATFMTIni_system))
                    {
                        while ((readString = sr.ReadLine()) != null)
                        {
                            // The length test keeps the 16-character suffix comparison in range;
                            // "[,Version_Header]" is 17 long and yields an empty format name.
                            if (readString.Length > 16)
                            {
                                if (readString.Substring(0, 1) == "[" && readString.Substring(readString.Length - 16) == ",Version_Header]")
                                {
                                    string tmpStr = readString.Substring(1, readString.Length - 17);
                                    // System names are added without a duplicate check, so a name
                                    // repeated in the system file appears twice in the list;
                                    // CreateEmptyFormatStyles builds it once.
                                    lstStyles.Add(tmpStr);
                                }
                            }
                        }
                    }
                }

                // Second read the user INI file
                if (File.Exists(XLJATFMTIni))
                {
                    string readString = string.Empty;

                    using (StreamReader sr = File.OpenText(XLJATFMTIni))
                    {
                        while ((readString = sr.ReadLine()) != null)
                        {
                            if (readString.Length > 16)
                            {
                                if (readString.Substring(0, 1) == "[" && readString.Substring(readString.Length - 16) == ",Version_Header]")
                                {
                                    string tmpStr = readString.Substring(1, readString.Length - 17);
                                    // User names already taken from the system file are skipped,
                                    // so the list holds system names first, then new user names,
                                    // each in file order.
                                    if (!lstStyles.Contains(tmpStr)) { lstStyles.Add(tmpStr); }
                                }
                            }
                        }
                    }
                }

                return lstStyles;
            }
            catch (Exception ex)
            {
                // On any read error the method logs and returns null instead of a partial list, so
                // names read before the failure are not kept.
                Log.Error("Error Loading XLJATFMTStyles from XLJATFMT.INI file", ex);
                return null;
            }
        }

        /// <summary>
        /// The selectable item names come only from the Default format's list. Duplicate names are
        /// dropped, which happens only when two language keys return the same text.
        /// </summary>
        private void PopulateAvailableFormatItems()
        {
            _AvailableFormatItems.Clear();
            List<FormatStructure> lstFormatStyles = _modDictFormatsStyles["Default"];
            foreach (FormatStructure fs in lstFormatStyles)
            {
                string itemDesc = fs.FormatName;
                if (!_AvailableFormatItems.Contains(itemDesc)) { _AvailableFormatItems.Add(itemDesc); }
            }
        }

        /// <summary>
        /// Builds each section name from the format name plus the item's suffix: "MyFormat" and
        /// ",Item_Current" give "MyFormat,Item_Current". It then reads the Font, Alignment, Number,
        /// Pattern and Border keys into that item. One try covers the whole walk, so the first
        /// exception stops loading and leaves every later item with its constructed values.
        /// </summary>
        private void PopulateTheEntireFormatStructure()
        {
            try
            {
                foreach (KeyValuePair<string, List<FormatStructure>> kvp in _modDictFormatsStyles)
                {
                    foreach (FormatStructure fs in kvp.Value)
                    {
                        string src = kvp.Key;
                        // Every item built in CreateEmptyFormatStyles has its name registered in
                        // dictFormatNameINI, so this lookup finds a suffix for those items.
                        string srcFormatIni = dictFormatNameINI[fs.FormatName];
                        if (srcFormatIni != null || srcFormatIni.Length > 0)
                        {
                            src = src + srcFormatIni;
                            GetXLJATFMTSettings(src, "Font", fs.FormatName);
                            GetXLJATFMTSettings(src, "Alignment", fs.FormatName);
                            GetXLJATFMTSettings(src, "Number", fs.FormatName);
                            GetXLJATFMTSettings(src, "Pattern", fs.FormatName);
                            GetXLJATFMTSettings(src, "Border", fs.FormatName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error Loading Format Structure from XLJATFMT.INI file", ex);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Used both when reading, to choose the system or user source, and when saving, to skip
        /// system formats; the three reserved names are compared with the invariant culture.
        /// </summary>
        public bool IsSystemStyle(string section)
        {
            // Matching ignores case and accepts either the bare name or the name followed by a
            // section suffix. For example, "evvotia v5,Item_Current" counts as system.
            return section.StartsWith("Default,", StringComparison.InvariantCultureIgnoreCase) || section.Equals("Default", StringComparison.InvariantCultureIgnoreCase) ||
                   section.StartsWith("EVVOTIA,", StringComparison.InvariantCultureIgnoreCase) || section.Equals("EVVOTIA", StringComparison.InvariantCultureIgnoreCase) ||
                   section.StartsWith("EVVOTIA V5,", StringComparison.InvariantCultureIgnoreCase) || section.Equals("EVVOTIA V5", StringComparison.InvariantCultureIgnoreCase);
        }

        // Get XLJATFMT Settings from INI file
        private void GetXLJATFMTSettings(string section, string setting, string formatName)
        {
            // The format key is the part of the section before the first comma, so
            // "MyFormat,Item_Current" finds the "MyFormat" list, and a format name containing a
            // comma would select a different key. First throws InvalidOperationException when no
            // item carries formatName.
            FormatStructure fs = _modDictFormatsStyles[section.Split(',')[0]].First(xx => xx.FormatName == formatName);

            // System formats are read from the system source and all others from the user source.
            // A missing key yields "" and falls through to the empty-value branch below.
            string value = settings.Query<string>(IsSystemStyle(section) ? SourceSettings.System : SourceSettings.User, section, setting, null);

            if (!String.IsNullOrEmpty(value))
            {
                // Alignment expects 4 comma-separated parts, Border 2 and Font 5; any other count
                // sets every field of that setting to DEFAULT.
                string[] strArry = value.Split(',');
                switch (setting)
                {
                    case "Alignment":
                        if (value.Length == 0)
                        {
                            fs.AlignHorizontal = string.Empty;
                            fs.AlignWordWrap = string.Empty;
                            fs.AlignVertical = string.Empty;
                            fs.AlignTxtOrient = string.Empty;
                        }
                        else if (strArry.Length == 4)
                        {
                            // Example: "CENTER,TRUE,,DEFAULT" splits into four parts and sets
                            // AlignVertical to an empty string, while the other three keep their
                            // text.
                            fs.AlignHorizontal = (strArry[0].Length == 0) ? string.Empty : strArry[0];
                            fs.AlignWordWrap = (strArry[1].Length == 0) ? string.Empty : strArry[1];
                            fs.AlignVertical = (strArry[2].Length == 0) ? string.Empty : strArry[2];
                            fs.AlignTxtOrient = (strArry[3].Length == 0) ? string.Empty : strArry[3];
                        }
                        else
                        {
                            fs.AlignHorizontal = "DEFAULT";
                            fs.AlignWordWrap = "FALSE";
                            fs.AlignVertical = "BOTTOM";
                            fs.AlignTxtOrient = "DEFAULT";
                        }
                        break;
                    case "Number":
                        if (value.Length == 0)
                        {
                            fs.NumberFormat = string.Empty;
                        }
                        else
                        {
                            // The number format is kept whole, commas included, since it is not
                            // split into parts.
                            fs.NumberFormat = value;
                        }
                        break;
                    case "Border":
                        if (value.Length == 0)
                        {
                            fs.strBorderColour = string.Empty;
                            fs.strBorderStyle = string.Empty;
                        }
                        else if (strArry.Length == 2)
                        {
                            // Border is stored style first, colour second: "2,0" gives style "2"
                            // and colour "0".
                            fs.strBorderStyle = strArry[0];
                            fs.strBorderColour = strArry[1];
                        }
                        else
                        {
                            fs.strBorderStyle = "DEFAULT";
                            fs.strBorderColour = "DEFAULT";
                        }
                        break;
                    case "Font":
                        if (strArry.Length == 5)
                        {
                            // Empty font parts become the localised unused word rather than an
                            // empty string, but the colour part is kept as given, even when empty.
                            // Example: "Arial,,TRUE,,8" sets size and italic to the unused word.
                            fs.FontName = (strArry[0].Length == 0) ? unusedTranslation : strArry[0];
                            fs.FontSize = (strArry[1].Length == 0) ? unusedTranslation : strArry[1];
                            fs.FontBold = (strArry[2].Length == 0) ? unusedTranslation : strArry[2];
                            fs.FontItalic = (strArry[3].Length == 0) ? unusedTranslation : strArry[3];
                            fs.strFontColour = strArry[4];
                        }
                        else
                        {
                            fs.FontName = "DEFAULT";
                            fs.FontSize = "DEFAULT";
                            fs.FontBold = "DEFAULT";
                            fs.FontItalic = "DEFAULT";
                            fs.strFontColour = "DEFAULT";
                        }
                        break;
                    case "Pattern":
                        if (value.Length == 0)
                        {
                            fs.strPatternStyle = string.Empty;
                            fs.strPatternBackColour = string.Empty;
                            fs.strPatternForeColour = string.Empty;
                        }
                        else if (strArry.Length >= 1)
                        {
                            // Pattern tolerates fewer than three parts: "5,12" sets style "5",
                            // background "12" and an empty foreground, and parts after the third
                            // are ignored.
                            fs.strPatternStyle = strArry[0];
                            fs.strPatternBackColour = strArry.Length >= 2 ? strArry[1] : string.Empty;
                            fs.strPatternForeColour = strArry.Length >= 3 ? strArry[2] : string.Empty;
                        }
                        else
                        {
                            fs.strPatternStyle = "DEFAULT";
                            fs.strPatternBackColour = "DEFAULT";
                            fs.strPatternForeColour = "DEFAULT";
                        }
                        break;
                }
            }
            else
            {
                // With no stored value every field of the setting becomes an empty string, which
                // GetRawStyle later reads as 0 and GetTranslatedProperty shows as the default
                // word.
                switch (setting)
                {
                    case "Alignment":
                        fs.AlignHorizontal = string.Empty;
                        fs.AlignWordWrap = string.Empty;
                        fs.AlignVertical = string.Empty;
                        fs.AlignTxtOrient = string.Empty;
                        break;
                    case "Number":
                        fs.NumberFormat = string.Empty;
                        break;
                    case "Border":
                        fs.strBorderColour = string.Empty;
                        fs.strBorderStyle = string.Empty;
                        break;
                    case "Font":
                        fs.FontName = string.Empty;
                        fs.FontSize = string.Empty;
                        fs.FontBold = string.Empty;
                        fs.FontItalic = string.Empty;
                        fs.strFontColour = string.Empty;
                        break;
                    case "Pattern":
                        fs.strPatternStyle = string.Empty;
                        fs.strPatternBackColour = string.Empty;
                        fs.strPatternForeColour = string.Empty;
                        break;
                }
            }
        }

        // Save the entire Format Structure
        // Manipulate entire Format Structure and parse to other method
        private void SaveTheEntireFormatStructureToINI()
        {
            try
            {
                // Deletions run first, so removed sections leave the user file before surviving
                // formats are written. DeleteXLJATFMTINIDeletedFormats catches its own exceptions,
                // so a failed deletion sets formatSaveFailed but writing still proceeds.
                if (_deletedFormats.Count > 0)
                {
                    DeleteXLJATFMTINIDeletedFormats();
                }

                // Every item of every non-system format is written, edited or not, with five Set
                // calls per item.
                foreach (KeyValuePair<string, List<FormatStructure>> kvp in _modDictFormatsStyles)
                {
                    foreach (FormatStructure fs in kvp.Value)
                    {
                        string src = kvp.Key;
                        // System formats such as "Default" and "EVVOTIA" are never written to the
                        // user file. Edits to them last only for this session.
                        if (!IsSystemStyle(src))
                        {
                            string srcFormatIni = dictFormatNameINI[fs.FormatName];
                            if (srcFormatIni != null || srcFormatIni.Length > 0)
                            {
                                src = src + srcFormatIni;
                                SaveXLJATFMTSettings(src, "Font", fs.FormatName);
                                SaveXLJATFMTSettings(src, "Alignment", fs.FormatName);
                                SaveXLJATFMTSettings(src, "Number", fs.FormatName);
                                SaveXLJATFMTSettings(src, "Pattern", fs.FormatName);
                                SaveXLJATFMTSettings(src, "Border", fs.FormatName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error Saving Format Structure to XLJATFMT.INI file", ex);
                // SaveSettings reads this flag after the call; an exception here stops writing of
                // all remaining items.
                formatSaveFailed = true;
            }
        }

        /// <summary>
        /// Rewrites the user file once for each deleted name, dropping that format's sections, and
        /// skips names also found in _AddedFormats. Example for "Old": the header
        /// "[Old,Item_Current]" has "[Old" before its first comma, four characters long, and
        /// Substring(1, 4) equals "Old,". That turns skip on, and every following line is dropped
        /// until the next header turns it off.
        /// </summary>
        private void DeleteXLJATFMTINIDeletedFormats()
        {
            try
            {
                bool skip = false;
                List<string> lstLinesBuffer = new List<string>();
                foreach (string fs in _deletedFormats)
                {
                    if (!_AddedFormats.Contains(fs))
                    {
                        if (File.Exists(XLJATFMTIni))
                        {
                            string readString = string.Empty;
                            lstLinesBuffer.Clear();

                            using (StreamReader sr = File.OpenText(XLJATFMTIni))
                            {
                                while ((readString = sr.ReadLine()) != null)
                                {
                                    // Lines of two characters or fewer, such as blank lines,
                                    // bypass the header and name tests and are kept unless they
                                    // sit inside a dropped section.
                                    if (readString.Length > 2)
                                    {
                                        // Any header resets skip before the name test, so only
                                        // sections whose own header matches are dropped.
                                        if (readString.Substring(0, 1) == "[" && readString.Substring(readString.Length - 1) == "]")
                                        {
                                            skip = false;
                                        }

                                        if (!skip)
                                        {
                                            if (readString.Length > fs.Length + 1)
                                            {
                                                // Requiring the text before the first comma to be
                                                // exactly one character longer than the name stops a
                                                // longer name such as "Older" from matching "Old".
                                                if (readString.Split(',')[0].Length == fs.Length + 1)
                                                {
                                                    if ((readString.Substring(1, fs.Length + 1)) != (fs + ","))
                                                    {
                                                        lstLinesBuffer.Add(readString);
                                                    }
                                                    else
                                                    {
                                                        skip = true;
                                                    }
                                                }
                                                else
                                                {
                                                    lstLinesBuffer.Add(readString);
                                                }
                                            }
                                            else
                                            {
                                                lstLinesBuffer.Add(readString);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (!skip)
                                        {
                                            lstLinesBuffer.Add(readString);
                                        }
                                    }
                                }
                            }

                            FileInfo file = new FileInfo(XLJATFMTIni);
                            // FileMode.Truncate empties the existing file before the kept lines
                            // are written back; the reader has already closed and the whole
                            // content sits in lstLinesBuffer.
                            using (StreamWriter tw = new StreamWriter(file.Open(FileMode.Truncate)))
                            {
                                foreach (string line in lstLinesBuffer)
                                {
                                    tw.WriteLine(line);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error Deleting Format Structure from XLJATFMT.INI file", ex);
                formatSaveFailed = true;
            }
        }

        // Parse values to manipulate
        private void SaveXLJATFMTSettings(string section, string setting, string formatName)
        {
            // The value is rebuilt from the item's string fields, not its int fields, in the same
            // layouts GetXLJATFMTSettings parses. Alignment and Font are written only when all
            // four leading parts are present and none is "UNUSED"; otherwise value stays empty and
            // the key is set to null.
            string value = string.Empty;
            // Same lookup as in GetXLJATFMTSettings: the format key before the first comma, then
            // the first item with this name.
            FormatStructure fs = _modDictFormatsStyles[section.Split(',')[0]].First(xx => xx.FormatName == formatName);

            switch (setting)
            {
                case "Alignment":
                    if (!String.IsNullOrEmpty(fs.AlignHorizontal) && (fs.AlignHorizontal != "UNUSED") &&
                            !String.IsNullOrEmpty(fs.AlignWordWrap) && (fs.AlignWordWrap != "UNUSED") &&
                            !String.IsNullOrEmpty(fs.AlignVertical) && (fs.AlignVertical != "UNUSED") &&
                            !String.IsNullOrEmpty(fs.AlignTxtOrient) && (fs.AlignTxtOrient != "UNUSED"))
                    {
                        value = fs.AlignHorizontal + "," + fs.AlignWordWrap + "," + fs.AlignVertical + "," + fs.AlignTxtOrient;
                    }
                    break;
                case "Number":
                    value = fs.NumberFormat;
                    break;
                case "Border":
                    if (!String.IsNullOrEmpty(fs.strBorderStyle))
                    {
                        // Written even when the colour is empty: style "2" and colour "" give
                        // "2,".
                        value = fs.strBorderStyle + "," + fs.strBorderColour;
                    }
                    break;
                case "Font":
                    if (!String.IsNullOrEmpty(fs.FontName) && (fs.FontName != "UNUSED") &&
                            !String.IsNullOrEmpty(fs.FontSize) && (fs.FontSize != "UNUSED") &&
                            !String.IsNullOrEmpty(fs.FontBold) && (fs.FontBold != "UNUSED") &&
                            !String.IsNullOrEmpty(fs.FontItalic) && (fs.FontItalic != "UNUSED"))
                    {
                        // The colour part is appended unchecked, so it may be empty or DEFAULT.
                        value = fs.FontName + "," + fs.FontSize + "," + fs.FontBold + "," + fs.FontItalic + "," + fs.strFontColour;
                    }
                    break;
                case "Pattern":
                    if (!String.IsNullOrEmpty(fs.strPatternStyle))
                    {
                        value = fs.strPatternStyle + "," + fs.strPatternBackColour + "," + fs.strPatternForeColour;
                        // Only one trailing comma is removed: "5,12," becomes "5,12", while "5,,"
                        // becomes "5,".
                        if (value.Length > 0 && value.Substring(value.Length - 1) == ",") { value = value.Substring(0, value.Length - 1); }
                    }
                    break;
            }

            // Three outcomes: an empty value is passed as null, a value with any non-comma text is
            // stored as is, and a value made only of commas, such as "," from a Number format, is
            // stored as an empty string.
            if (string.IsNullOrEmpty(value))
            {
                settings.Set<string>(SourceSettings.User, section, setting, null);
            }
            else if (value.Replace(",", string.Empty).Length > 0)
            {
                settings.Set(SourceSettings.User, section, setting, value);
            }
            else
            {
                value = string.Empty;
                settings.Set(SourceSettings.User, section, setting, value);
            }
        }

        #endregion

        #region Properties

        // The Available Valid formats from XLJATFMT.INI
        public List<string> AvailableFormats
        {
            get
            {
                // Returns the live list, so changes by AddNewFormat and DeleteExistingFormat show
                // through without another read.
                return this._AvailFormats;
            }
        }

        public string NewSelectedFormat
        {
            get
            {
                // Reports the pending name while one is set and the current format otherwise.
                return (newFormatCode != null && newFormatCode.Length > 0) ? newFormatCode : this._SelectedFormat;
            }
            set
            {
                this.newFormatCode = value;
            }
        }

        // The selected Format
        private string _SelectedFormat;
        public string SelectedFormat
        {
            get
            {
                return _SelectedFormat;
            }
            // A null assignment is ignored. Any other value must be a key of _modDictFormatsStyles
            // with at least one item, or the indexer or [0] throws. Each selector is then assigned
            // from the first item's own values, which writes them back through the setters: an
            // empty word wrap comes back as DEFAULT, and an alignment code with no entry in the
            // configured map comes back as null.
            set
            {
                if (value != null)
                {
                    // copyFromFormat changes only when the selection moves to a different format.
                    if (_SelectedFormat != value) { copyFromFormat = value; }
                    _SelectedFormat = value;
                    // selectedDefaultStyle follows every selection, so SaveSettings stores the
                    // last selected format as the default.
                    selectedDefaultStyle = _SelectedFormat;
                    lstSelectedFormatStyle = _modDictFormatsStyles[_SelectedFormat];

                    FormatStructure formatStruct = lstSelectedFormatStyle[0];

                    if (formatStruct != null)
                    {
                        // This assignment already runs the SelectedFormatItem setter, which
                        // performs the same round of selector assignments as the lines that
                        // follow.
                        SelectedFormatItem = formatStruct.FormatName;
                        SelectedHorAlignment = HorizontalAlignments.FirstOrDefault(x => x.Value == formatStruct.AlignHorizontal).Key;
                        SelectedVerAlignment= VerticalAlignments.FirstOrDefault(x => x.Value == formatStruct.AlignVertical).Key;
                        SelectedWordWrap = GetTranslatedProperty(formatStruct.AlignWordWrap);
                        SelectedTextOrientation = TextOrientations.FirstOrDefault(x => x.Value == formatStruct.AlignTxtOrient).Key;
                        SelectedPatternStyle = GetRawStyle(formatStruct.strPatternStyle, formatStruct.PatternStyle);
                        SelectedFontName = formatStruct.FontName;
                        SelectedFontSize = formatStruct.FontSize;
                        SelectedBoldStyle = GetTranslatedProperty(formatStruct.FontBold);
                        SelectedItalicStyle = GetTranslatedProperty(formatStruct.FontItalic);
                        SelectedBorderStyle = GetRawStyle(formatStruct.strBorderStyle, formatStruct.BorderStyle);
                        FontColour = formatStruct.FontColour;
                        BorderColour = formatStruct.BorderColour;
                        BackgroundColour = formatStruct.PatternBackColour;
                        ForegroundColour = formatStruct.PatternForeColour;
                    }
                }
            }
        }

        // The Available Default StyleItems - This List is always Derived from System Defaults, 
        // if no User requirements are defined in XLJATFMT.INI file
        private List<string> _AvailableFormatItems;
        public List<string> AvailableFormatItems
        {
            get
            {
                return this._AvailableFormatItems;
            }
            set
            {
                this._AvailableFormatItems = value;
            }
        }

        // The selected Format Item
        private string _SelectedFormatItem;
        public string SelectedFormatItem
        {
            get
            {
                return _SelectedFormatItem;
            }
            set
            {
                // The name is stored even when no item matches. In that case no values are pushed,
                // and every per-item getter and setter below throws NullReferenceException, since
                // they dereference FirstOrDefault without a null check.
                _SelectedFormatItem = value;

                FormatStructure formatStruct = lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem);
                if (formatStruct != null)
                {
                    // Each selector is read from the item and written straight back through its
                    // setter, which stores the value in the form the display lists can represent.
                    // For example, strPatternStyle "" gives SelectedPatternStyle 0, and the setter
                    // then stores "UNUSED" and 0.
                    SelectedHorAlignment = HorizontalAlignments.FirstOrDefault(x => x.Value == formatStruct.AlignHorizontal).Key;
                    SelectedVerAlignment = VerticalAlignments.FirstOrDefault(x => x.Value == formatStruct.AlignVertical).Key;
                    SelectedWordWrap = GetTranslatedProperty(formatStruct.AlignWordWrap);
                    SelectedTextOrientation = TextOrientations.FirstOrDefault(x => x.Value == formatStruct.AlignTxtOrient).Key;
                    SelectedPatternStyle = GetRawStyle(formatStruct.strPatternStyle, formatStruct.PatternStyle);
                    SelectedFontName = formatStruct.FontName;
                    SelectedFontSize = formatStruct.FontSize;
                    SelectedBoldStyle = GetTranslatedProperty(formatStruct.FontBold);
                    SelectedItalicStyle = GetTranslatedProperty(formatStruct.FontItalic);
                    SelectedBorderStyle = GetRawStyle(formatStruct.strBorderStyle, formatStruct.BorderStyle);
                    FontColour = formatStruct.FontColour;
                    ForegroundColour = formatStruct.PatternForeColour;
                    BackgroundColour = formatStruct.PatternBackColour;
                    BorderColour = formatStruct.BorderColour;
                }
            }
        }

        // The available Horizontal Alignment codes obtained from the EVVOTIAAppConfig.config file 
        // as the available and valid Horizontal Alignment codes
        private List<string> _AvailableHorAlignments;
        public List<string> AvailableHorAlignments
        {
            get
            {
                return this._AvailableHorAlignments;
            }
            set
            {
                this._AvailableHorAlignments = value;
            }
        }

        // The available Horizontal Alignment codes obtained from the EVVOTIAAppConfig.config file 
        // as the available and valid Horizontal Alignment codes and values
        private Dictionary<string, string> _HorizontalAlignments;
        public Dictionary<string, string> HorizontalAlignments
        {
            get
            {
                return this._HorizontalAlignments;
            }
            set
            {
                this._HorizontalAlignments = value;
            }
        }

        // The selected Horizontal Alignment
        public string SelectedHorAlignment
        {
            get
            {
                // Maps the item's stored code back to its display key; a code with no entry gives
                // null, because FirstOrDefault returns a default pair whose Key is null.
                return HorizontalAlignments.FirstOrDefault(x => x.Value == lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).AlignHorizontal).Key;
            }
            set
            {
                // The reverse mapping: a display key not in the map stores null as the code, and
                // SaveXLJATFMTSettings then writes the whole Alignment key as null.
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).AlignHorizontal = HorizontalAlignments.FirstOrDefault(x => x.Key == value).Value;
            }
        }

        // The available Vertical Alignment codes obtained from the EVVOTIAAppConfig.config file 
        // as the available and valid Vertical Alignment codes
        private List<string> _AvailableVerAlignments;
        public List<string> AvailableVerAlignments
        {
            get
            {
                return this._AvailableVerAlignments;
            }
            set
            {
                this._AvailableVerAlignments = value;
            }
        }

        // The available Vertical Alignment codes obtained from the EVVOTIAAppConfig.config file 
        // as the available and valid Vertical Alignment codes and values
        private Dictionary<string, string> _VerticalAlignments;
        public Dictionary<string, string> VerticalAlignments
        {
            get
            {
                return this._VerticalAlignments;
            }
            set
            {
                this._VerticalAlignments = value;
            }
        }

        // The selected Vertical Alignment
        public string SelectedVerAlignment
        {
            get
            {
                // Same two-way mapping as SelectedHorAlignment, against the vertical map.
                return VerticalAlignments.FirstOrDefault(x => x.Value == lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).AlignVertical).Key;
            }
            set
            {
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).AlignVertical = VerticalAlignments.FirstOrDefault(x => x.Key == value).Value;
            }
        }

        // The available Word Wrap values
        private List<string> _AvailableWordWraps;
        public List<string> AvailableWordWraps
        {
            get
            {
                return this._AvailableWordWraps;
            }
            set
            {
                this._AvailableWordWraps = value;
            }
        }

        // The selected Word Wrap
        public string SelectedWordWrap
        {
            get
            {
                // Only raw TRUE and FALSE show as themselves; empty, UNUSED or any other raw text
                // shows as the default word.
                return GetTranslatedProperty(lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).AlignWordWrap);
            }
            set
            {
                // GetRawProperty does not recognise the unused word from AvailableWordWraps, so
                // choosing it stores DEFAULT.
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).AlignWordWrap = GetRawProperty(value);
            }
        }

        // The available Text Orientation codes obtained from the EVVOTIAAppConfig.config file 
        // as the available and valid Text Orientation codes
        private List<string> _AvailableTextOrientations;
        public List<string> AvailableTextOrientations
        {
            get
            {
                return this._AvailableTextOrientations;
            }
            set
            {
                this._AvailableTextOrientations = value;
            }
        }

        // The available Text Orientation codes obtained from the EVVOTIAAppConfig.config file 
        // as the available and valid Text Orientation codes and values
        private Dictionary<string, string> _TextOrientations;
        public Dictionary<string, string> TextOrientations
        {
            get
            {
                return this._TextOrientations;
            }
            set
            {
                this._TextOrientations = value;
            }
        }

        // The selected Text Orientation
        public string SelectedTextOrientation
        {
            get
            {
                // Same two-way mapping as SelectedHorAlignment, against the text orientation map.
                return TextOrientations.FirstOrDefault(x => x.Value == lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).AlignTxtOrient).Key;
            }
            set
            {
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).AlignTxtOrient = TextOrientations.FirstOrDefault(x => x.Key == value).Value;
            }
        }

        // The available Pattern Strings obtained from the EVVOTIAAppConfig.config file
        // as the available and valid Pattern Style strings
        private List<string> _AvailablePatternStyles;
        public List<string> AvailablePatternStyles
        {
            get
            {
                return this._AvailablePatternStyles;
            }
            set
            {
                this._AvailablePatternStyles = value;
            }
        }

        // The selected Pattern Style
        public int SelectedPatternStyle
        {
            get
            {
                // Returns the int PatternStyle as FormatStructure holds it; the string form is
                // written only by the setter.
                return lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).PatternStyle;
            }
            set
            {
                // Where value = 0 or 1 it is treated as an INT, consequently
                // This string value has to be set here where value = 0 or 1
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).strPatternStyle = GetTranslatedStyle(value);
                // The string and the int must change together: saving reads only strPatternStyle,
                // while the getter reads only PatternStyle. Example: 7 stores "7" and 7.
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).PatternStyle = value;
            }
        }

        // Pattern Styles List
        public BorderStyle[] PatternStyleList
        {
            get
            {
                // ToArray hands out a new array on each call, so changes to the returned array do
                // not reach the list.
                return this._patternStyleList.ToArray();
            }
        }

        // The available Fonts - In this case the list will always contain All the available Fonts installed
        // on this computer platform. However, the item selected will be treated as a Font String and could be
        // the default derived from the System settings
        private List<string> _AvailableFontNames;
        public List<string> AvailableFontNames
        {
            get
            {
                return this._AvailableFontNames;
            }
            set
            {
                this._AvailableFontNames = value;
            }
        }

        // The selected Font Name
        public string SelectedFontName
        {
            get
            {
                // Font name and size pass through untranslated, so picking the localised default
                // word from the list stores that word itself.
                return lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).FontName;
            }
            set
            {
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).FontName = value;
            }
        }

        // The available Font Sizes - In this case the list will always contain valid available Font Sizes
        private List<string> _AvailableFontSizes;
        public List<string> AvailableFontSizes
        {
            get
            {
                return this._AvailableFontSizes;
            }
            set
            {
                this._AvailableFontSizes = value;
            }
        }

        // The selected Font Size
        public string SelectedFontSize
        {
            get
            {
                return lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).FontSize;
            }
            set
            {
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).FontSize = value;
            }
        }

        // The available Bold Font Styles - In this case the list will always contain valid available Font Styles
        private List<string> _AvailableBoldStyles;
        public List<string> AvailableBoldStyles
        {
            get
            {
                return this._AvailableBoldStyles;
            }
            set
            {
                this._AvailableBoldStyles = value;
            }
        }

        // The selected Bold Font Style
        public string SelectedBoldStyle
        {
            get
            {
                // Bold and italic use the same TRUE, FALSE and default-word conversion as word
                // wrap.
                return GetTranslatedProperty(lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).FontBold);
            }
            set
            {
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).FontBold = GetRawProperty(value);
            }
        }

        // The available Italic Font Styles - In this case the list will always contain valid available Font Styles
        private List<string> _AvailableItalicStyles;
        public List<string> AvailableItalicStyles
        {
            get
            {
                return this._AvailableItalicStyles;
            }
            set
            {
                this._AvailableItalicStyles = value;
            }
        }

        // The selected Italic Font Style
        public string SelectedItalicStyle
        {
            get
            {
                return GetTranslatedProperty(lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).FontItalic);
            }
            set
            {
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).FontItalic = GetRawProperty(value);
            }
        }

        // The available Border Styles - This list will reflect the rows of border styles strings
        private List<string> _AvailableBorderStyles;
        public List<string> AvailableBorderStyles
        {
            get
            {
                return this._AvailableBorderStyles;
            }
            set
            {
                this._AvailableBorderStyles = value;
            }
        }

        // The selected border style
        public int SelectedBorderStyle
        {
            get
            {
                return lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).BorderStyle;
            }
            set
            {
                // Where value = 0 or 1 it is treated as an INT, consequently
                // This string value has to be set here where value = 0 or 1
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).strBorderStyle = GetTranslatedStyle(value);
                // As with the pattern style, the saved string and the int read back are set
                // together; 0 becomes "UNUSED" and 1 becomes "DEFAULT".
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).BorderStyle = value;
            }
        }

        // Border Styles List
        public BorderStyle[] BorderStyleList
        {
            get
            {
                return this._borderStyleList.ToArray();
            }
        }

        // Colours are assumed to be INTS - and as such do not require 
        // translation from Raw Format to Trans Format as Translated Strings
        // Where value = 0 or 1 it is treated as an INT, consequently
        // This string value has to be set here where value = 0 or 1
        public int ForegroundColour
        {
            get
            {
                return lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).PatternForeColour;
            }
            set
            {
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).PatternForeColour = value;
                // The string written on save comes from GetTranslatedColour, so colour 0 is saved
                // as DEFAULT and 255 as "255".
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).strPatternForeColour = GetTranslatedColour((int)value);
            }
        }

        // Colours are assumed to be INTS - and as such do not require 
        // translation from Raw Format to Trans Format as Translated Strings
        // Where value = 0 or 1 it is treated as an INT, consequently
        // This string value has to be set here where value = 0 or 1
        public int BackgroundColour
        {
            get
            {
                return lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).PatternBackColour;
            }
            set
            {
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).PatternBackColour = value;
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).strPatternBackColour = GetTranslatedColour((int)value);
            }
        }

        // Colours are assumed to be INTS - and as such do not require 
        // translation from Raw Format to Trans Format as Translated Strings
        // Where value = 0 or 1 it is treated as an INT, consequently
        // This string value has to be set here where value = 0 or 1
        public int FontColour
        {
            get
            {
                return lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).FontColour;
            }
            set
            {
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).FontColour = value;
                // The font colour string is only saved when name, size, bold and italic are all
                // set, since Font is otherwise written as null.
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).strFontColour = GetTranslatedColour((int)value);
            }
        }

        // Colours are assumed to be INTS - and as such do not require 
        // translation from Raw Format to Trans Format as Translated Strings
        // Where value = 0 or 1 it is treated as an INT, consequently
        // This string value has to be set here where value = 0 or 1
        public int BorderColour
        {
            get
            {
                return lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).BorderColour;
            }
            set
            {
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).BorderColour = value;
                // A border colour set here is not saved while strBorderStyle is empty, because
                // SaveXLJATFMTSettings then writes the Border key as null.
                lstSelectedFormatStyle.FirstOrDefault(fs => fs.FormatName == _SelectedFormatItem).strBorderColour = GetTranslatedColour((int)value);
            }
        }

        #endregion

        #region Translate or Change Properties from/to Raw and Translated Values/Strings

        /// <summary>
        /// Case-sensitive: only the exact strings TRUE and FALSE are recognised, so "true" shows as
        /// the default word.
        /// </summary>
        private string GetTranslatedProperty(string property)
        {
            switch (property)
            {
                case "TRUE":
                    return trueTranslation;
                case "FALSE":
                    return falseTranslation;
                default:
                    return defaultTranslation;
            }
        }

        /// <summary>
        /// Inverse of GetTranslatedProperty for the two known words; anything else, null and the
        /// unused word included, becomes DEFAULT.
        /// </summary>
        private string GetRawProperty(string property)
        {
            if (property == trueTranslation) { return "TRUE"; }
            else if (property == falseTranslation) { return "FALSE"; }
            else { return "DEFAULT"; }
        }

        /// <summary>
        /// Example: 0 gives "UNUSED", 1 gives "DEFAULT", and 12 gives "12"; GetRawStyle reverses
        /// the first two cases.
        /// </summary>
        private string GetTranslatedStyle(int style)
        {
            if (style == 0) { return "UNUSED"; }
            else if (style == 1) { return "DEFAULT"; }
            else { return style.ToString(); }
        }

        /// <summary>
        /// Example: "" or null gives 0, "DEFAULT" gives 1, and any other text returns styleValue,
        /// the item's int field, without parsing the text.
        /// </summary>
        private int GetRawStyle(string style, int styleValue)
        {
            if (string.IsNullOrEmpty(style)) { return 0; }
            else if (style == "DEFAULT") { return 1; }
            else { return styleValue; }
        }

        /// <summary>
        /// Unlike GetTranslatedStyle there is no UNUSED case: 0 maps to DEFAULT and every other
        /// number to its decimal text, negatives included.
        /// </summary>
        private string GetTranslatedColour(int colour)
        {
            return (colour == 0) ? "DEFAULT" : colour.ToString();
        }

        #endregion

        /// <summary>
        /// Copies the items of the currently selected format under the pending name from
        /// NewSelectedFormat, which must be set first, since a null name reaches Dictionary.Add and
        /// throws ArgumentNullException. If the name is already listed, the copy is discarded and
        /// the existing format is selected.
        /// </summary>
        public void AddNewFormat()
        {
            List<FormatStructure> copyFormat = new List<FormatStructure>();
            foreach (FormatStructure fs in lstSelectedFormatStyle)
            {
                FormatStructure formatStructure = new FormatStructure();
                CopyFormatStructure(fs, formatStructure);
                copyFormat.Add(formatStructure);   
            }

            if (!this._AvailFormats.Contains(newFormatCode))
            {
                this._modDictFormatsStyles.Add(newFormatCode, copyFormat);
                this._AvailFormats.Add(newFormatCode);
                // Recording the name here makes DeleteXLJATFMTINIDeletedFormats leave the user
                // file untouched if this name is later deleted.
                this._AddedFormats.Add(newFormatCode);
            }

            SelectedFormat = newFormatCode;
            // Clearing the pending name makes NewSelectedFormat report the current format again.
            newFormatCode = string.Empty;
        }

        /// <summary>
        /// Copies field by field into an existing object, so callers keep the destination
        /// reference; resets depend on this, since lstSelectedFormatStyle points at the destination
        /// items.
        /// </summary>
        private void CopyFormatStructure(FormatStructure srcFormat, FormatStructure destFormat)
        {
            destFormat.FormatName = srcFormat.FormatName;
            destFormat.AlignHorizontal = srcFormat.AlignHorizontal;
            destFormat.AlignVertical = srcFormat.AlignVertical;
            destFormat.AlignWordWrap = srcFormat.AlignWordWrap;
            destFormat.AlignTxtOrient = srcFormat.AlignTxtOrient;
            destFormat.NumberFormat = srcFormat.NumberFormat;
            destFormat.PatternStyle = srcFormat.PatternStyle;
            destFormat.FontName = srcFormat.FontName;
            destFormat.FontSize = srcFormat.FontSize;
            destFormat.FontBold = srcFormat.FontBold;
            destFormat.FontItalic = srcFormat.FontItalic;
            destFormat.BorderStyle = srcFormat.BorderStyle;
            destFormat.FontColour = srcFormat.FontColour;
            destFormat.BorderColour = srcFormat.BorderColour;
            destFormat.PatternBackColour = srcFormat.PatternBackColour;
            destFormat.PatternForeColour = srcFormat.PatternForeColour;
            destFormat.strBorderColour = srcFormat.strBorderColour;
            destFormat.strBorderStyle = srcFormat.strBorderStyle;
            destFormat.strFontColour = srcFormat.strFontColour;
            destFormat.strPatternBackColour = srcFormat.strPatternBackColour;
            destFormat.strPatternForeColour = srcFormat.strPatternForeColour;
            destFormat.strPatternStyle = srcFormat.strPatternStyle;
        }

        /// <summary>
        /// The name is queued for removal from the user file only if it was in AvailableFormats,
        /// but it leaves the working dictionary in every case. The first remaining key in
        /// dictionary order becomes selected; if none remains, lstSelectedFormatStyle still refers
        /// to the removed list.
        /// </summary>
        public void DeleteExistingFormat()
        {
            if (this._AvailFormats.Contains(this.SelectedFormat)) { this._AvailFormats.Remove(this.SelectedFormat); this._deletedFormats.Add(this.SelectedFormat); }
            this._modDictFormatsStyles.Remove(this.SelectedFormat);

            if (this._modDictFormatsStyles.Count > 0) { this.SelectedFormat = this._modDictFormatsStyles.ElementAt(0).Key; }
        }

        /// <summary>
        /// Restores only the selected item. A format present at load is restored from the baseline,
        /// while a format added later takes the current values of the Default format's matching
        /// item, edits included. Nothing is copied unless both items exist. Selector getters read
        /// the item directly, so they reflect the reset without reassignment.
        /// </summary>
        public void ResetItem()
        {
            if (_oldDictFormatsStyles.Keys.Contains(_SelectedFormat))
            {
                if (_oldDictFormatsStyles[_SelectedFormat].FirstOrDefault(src => src.FormatName == _SelectedFormatItem) != null)
                {
                    if (_modDictFormatsStyles[_SelectedFormat].FirstOrDefault(src => src.FormatName == _SelectedFormatItem) != null)
                    {
                        CopyFormatStructure(_oldDictFormatsStyles[_SelectedFormat].FirstOrDefault(src => src.FormatName == _SelectedFormatItem),
                                            _modDictFormatsStyles[_SelectedFormat].FirstOrDefault(src => src.FormatName == _SelectedFormatItem));
                    }
                }
            }
            else
            {
                if (_modDictFormatsStyles["Default"].FirstOrDefault(src => src.FormatName == _SelectedFormatItem) != null)
                {
                    if (_modDictFormatsStyles[_SelectedFormat].FirstOrDefault(src => src.FormatName == _SelectedFormatItem) != null)
                    {
                        CopyFormatStructure(_modDictFormatsStyles["Default"].FirstOrDefault(src => src.FormatName == _SelectedFormatItem),
                                    _modDictFormatsStyles[_SelectedFormat].FirstOrDefault(src => src.FormatName == _SelectedFormatItem));
                    }
                }
            }
        }

        /// <summary>
        /// Pairs items by position, which holds because every list is built in
        /// CreateEmptyFormatStyles order and copies keep that order. The loop length comes from the
        /// working list, so the source must have at least as many items.
        /// </summary>
        public void ResetAllItems()
        {
            if (_oldDictFormatsStyles.Keys.Contains(_SelectedFormat))
            {
                int len = _modDictFormatsStyles[_SelectedFormat].Count();
                for (int x = 0; x < len; x++)
                {
                    this.CopyFormatStructure(_oldDictFormatsStyles[_SelectedFormat][x], _modDictFormatsStyles[_SelectedFormat][x]);
                }
            }
            else
            {
                int len = _modDictFormatsStyles["Default"].Count();
                for (int x = 0; x < len; x++)
                {
                    this.CopyFormatStructure(_modDictFormatsStyles["Default"][x], _modDictFormatsStyles[_SelectedFormat][x]);
                }
            }
        }

        #region ISettingsBase Members

        /// <summary>
        /// Stores the default format name before writing the formats; choosing Default stores an
        /// empty string, so the next LoadSettings falls back to the system value. An exception from
        /// this first Set is not caught here, while failures in deleting or writing sections make
        /// the method return false.
        /// </summary>
        public bool SaveSettings()
        {
            settings.Set(SourceSettings.User, "Formats", "Default", selectedDefaultStyle == "Default" ? string.Empty : selectedDefaultStyle);

            // Reset before writing so that a failure from an earlier save does not carry over into
            // this result.
            formatSaveFailed = false;
            this.SaveTheEntireFormatStructureToINI();

            return !formatSaveFailed;
        }

        /// <summary>
        /// Resolves the default format in three steps: the user value, then the system value with
        /// Default as its fallback, then Default if that is empty too. Example: user "" and system
        /// "" give "Default". Always returns true.
        /// </summary>
        public bool LoadSettings()
        {
            defaultStyle = settings.Query<string>(SourceSettings.User, "Formats", "Default", string.Empty);

            if (defaultStyle.Length == 0)
            {
                defaultStyle = settings.Query<string>(SourceSettings.System, "Formats", "Default", "Default");
            }
            if (defaultStyle.Length == 0)
            {
                defaultStyle = "Default";
            }

            return true;
        }

        #endregion
    }
}
