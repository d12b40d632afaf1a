/*
 * Exposes each dialog text as a static read-only property whose getter looks its key up in
 * LanguageManager on every read, so the value follows the table most recently loaded by
 * SetLanguage. Each key string equals its property name, and the table's dictionary compares keys
 * exactly, so an entry must match the spelling and case; a key the table lacks comes back as the
 * key itself and appears on screen as such.
 */
namespace EVVOTIA.V5.Shared.UI.Languages
{
    /// <summary>
    /// The dialog texts that XAML reads through x:Static, from the language table.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Since x:Static reads a property once when the XAML loads, a view already open keeps its
        /// text after SetLanguage; only views loaded afterwards show the new language.
        /// </summary>
        public static string BUTTON_Alignment => LanguageManager.GetLanguageString("BUTTON_Alignment");

        /// <summary>
        /// Nothing here caches a text: BUTTON_Cancel and BUTTON_OK are each looked up again, one
        /// dictionary lookup, on every read.
        /// </summary>
        public static string BUTTON_Cancel => LanguageManager.GetLanguageString("BUTTON_Cancel");

        public static string BUTTON_Edit => LanguageManager.GetLanguageString("BUTTON_Edit");

        public static string BUTTON_Miscellaneous => LanguageManager.GetLanguageString("BUTTON_Miscellaneous");

        public static string BUTTON_OK => LanguageManager.GetLanguageString("BUTTON_OK");

        public static string BUTTON_Output_Options => LanguageManager.GetLanguageString("BUTTON_Output_Options");

        public static string BUTTON_UserDefinedItems => LanguageManager.GetLanguageString("BUTTON_UserDefinedItems");

        public static string CHECKBOX_BenchmarkAsComparison => LanguageManager.GetLanguageString("CHECKBOX_BenchmarkAsComparison");

        public static string CHECKBOX_Discounts => LanguageManager.GetLanguageString("CHECKBOX_Discounts");

        /// <summary>
        /// The GRID_COLUMN keys are all in upper case; since the table's keys are compared exactly,
        /// the table must hold them in upper case as well.
        /// </summary>
        public static string GRID_COLUMN_OPTIONAL_EQUIPMENT_DISCOUNT => LanguageManager.GetLanguageString("GRID_COLUMN_OPTIONAL_EQUIPMENT_DISCOUNT");

        public static string GRID_COLUMN_OPTION_CODE => LanguageManager.GetLanguageString("GRID_COLUMN_OPTION_CODE");

        public static string GRID_COLUMN_OPTION_CODE_DESC => LanguageManager.GetLanguageString("GRID_COLUMN_OPTION_CODE_DESC");

        public static string RADIOBUTTON_Ascending => LanguageManager.GetLanguageString("RADIOBUTTON_Ascending");

        public static string RADIOBUTTON_CentreAllResults => LanguageManager.GetLanguageString("RADIOBUTTON_CentreAllResults");

        public static string RADIOBUTTON_CentreSpecificationsAndAds => LanguageManager.GetLanguageString("RADIOBUTTON_CentreSpecificationsAndAds");

        public static string RADIOBUTTON_Descending => LanguageManager.GetLanguageString("RADIOBUTTON_Descending");

        public static string RADIOBUTTON_IndexNo => LanguageManager.GetLanguageString("RADIOBUTTON_IndexNo");

        /// <summary>
        /// IndexStartAt100 and IndexStartsAt0 differ in more than the number (Start and Starts);
        /// each key has to appear in the table exactly as written here.
        /// </summary>
        public static string RADIOBUTTON_IndexStartAt100 => LanguageManager.GetLanguageString("RADIOBUTTON_IndexStartAt100");

        public static string RADIOBUTTON_IndexStartsAt0 => LanguageManager.GetLanguageString("RADIOBUTTON_IndexStartsAt0");

        public static string RADIOBUTTON_NoBackgroundColours => LanguageManager.GetLanguageString("RADIOBUTTON_NoBackgroundColours");

        public static string RADIOBUTTON_Price => LanguageManager.GetLanguageString("RADIOBUTTON_Price");

        public static string RADIOBUTTON_RespeatedOptionCodesCheckbox => LanguageManager.GetLanguageString("RADIOBUTTON_RespeatedOptionCodesCheckbox");

        public static string RADIOBUTTON_ShowFixedFieldsFirst => LanguageManager.GetLanguageString("RADIOBUTTON_ShowFixedFieldsFirst");

        public static string RADIOBUTTON_ShowLocations => LanguageManager.GetLanguageString("RADIOBUTTON_ShowLocations");

        public static string RADIOBUTTON_ShowOptionCodes => LanguageManager.GetLanguageString("RADIOBUTTON_ShowOptionCodes");

        public static string RADIOBUTTON_VolumeWeighting => LanguageManager.GetLanguageString("RADIOBUTTON_VolumeWeighting");

        public static string RADIOBUTTON_Volumes => LanguageManager.GetLanguageString("RADIOBUTTON_Volumes");

        public static string STRING_Compare => LanguageManager.GetLanguageString("STRING_Compare");

        /// <summary>
        /// RADIOBUTTON_Descending and STRING_Descending are separate keys, so the radio button and
        /// the plain label can carry different texts for the same word.
        /// </summary>
        public static string STRING_Descending => LanguageManager.GetLanguageString("STRING_Descending");

        public static string STRING_IndexCalculation => LanguageManager.GetLanguageString("STRING_IndexCalculation");

        public static string STRING_SortCompetitorsBy => LanguageManager.GetLanguageString("STRING_SortCompetitorsBy");

        public static string STRING_Sorting => LanguageManager.GetLanguageString("STRING_Sorting");

        /// <summary>
        /// This key gives a window title; when the table lacks it, the title shows the key
        /// STRING_SummarisedAdditive_EditDiscountsWindow_Title itself.
        /// </summary>
        public static string STRING_SummarisedAdditive_EditDiscountsWindow_Title => LanguageManager.GetLanguageString("STRING_SummarisedAdditive_EditDiscountsWindow_Title");

        /// <summary>
        /// The STRING_TOOLTIP keys are looked up like any other text, so a tooltip whose key is
        /// missing shows the key name when hovered.
        /// </summary>
        public static string STRING_TOOLTIP_Ascending => LanguageManager.GetLanguageString("STRING_TOOLTIP_Ascending");

        public static string STRING_TOOLTIP_Discounts => LanguageManager.GetLanguageString("STRING_TOOLTIP_Discounts");

        public static string STRING_TOOLTIP_Edit_Discounts => LanguageManager.GetLanguageString("STRING_TOOLTIP_Edit_Discounts");

        public static string STRING_TOOLTIP_SortCompetitorsBy => LanguageManager.GetLanguageString("STRING_TOOLTIP_SortCompetitorsBy");

        /// <summary>
        /// TAB_OutputOptions and BUTTON_Output_Options are distinct keys, each needing its own
        /// entry in the table even if the texts match.
        /// </summary>
        public static string TAB_AnalysisParameters => LanguageManager.GetLanguageString("TAB_AnalysisParameters");

        public static string TAB_OutputOptions => LanguageManager.GetLanguageString("TAB_OutputOptions");
    }
}
