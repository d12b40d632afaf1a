/*
 * Contract for the styles page model. A format is chosen through SelectedFormat, and
 * AvailableFormats is the only list without a setter. Most attributes pair an Available string
 * list with a Selected string. Border and pattern styles instead are selected as ints, beside both
 * a string list and a read-only BorderStyle array, and the four colours are held as ints.
 * AddNewFormat, DeleteExistingFormat, ResetItem and ResetAllItems take no arguments and return
 * nothing.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using System.Collections.Generic;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// The output styles: formats and their fonts, alignments, borders and colours.
    /// </summary>
    public interface IStylesSettings : ISettingsBase
    {
        void AddNewFormat();
        List<string> AvailableBoldStyles { get; set; }
        List<string> AvailableBorderStyles { get; set; }
        List<string> AvailableFontNames { get; set; }
        List<string> AvailableFontSizes { get; set; }
        List<string> AvailableFormatItems { get; set; }
        List<string> AvailableFormats { get; }
        List<string> AvailableHorAlignments { get; set; }
        List<string> AvailableItalicStyles { get; set; }
        List<string> AvailablePatternStyles { get; set; }
        List<string> AvailableTextOrientations { get; set; }
        List<string> AvailableVerAlignments { get; set; }
        List<string> AvailableWordWraps { get; set; }
        int BackgroundColour { get; set; }
        int BorderColour { get; set; }
        BorderStyle[] BorderStyleList { get; }
        void DeleteExistingFormat();
        int FontColour { get; set; }
        int ForegroundColour { get; set; }
        /// <summary>
        /// These dictionaries of strings sit apart from the AvailableHorAlignments and
        /// AvailableVerAlignments lists.
        /// </summary>
        Dictionary<string, string> HorizontalAlignments { get; set; }
        /// <summary>
        /// This is the only member here that takes an argument, a string, and returns a result.
        /// </summary>
        bool IsSystemStyle(string section);
        string NewSelectedFormat { get; set; }
        BorderStyle[] PatternStyleList { get; }
        void ResetAllItems();
        void ResetItem();
        string SelectedBoldStyle { get; set; }
        int SelectedBorderStyle { get; set; }
        string SelectedFontName { get; set; }
        string SelectedFontSize { get; set; }
        string SelectedFormat { get; set; }
        string SelectedFormatItem { get; set; }
        string SelectedHorAlignment { get; set; }
        string SelectedItalicStyle { get; set; }
        int SelectedPatternStyle { get; set; }
        string SelectedTextOrientation { get; set; }
        string SelectedVerAlignment { get; set; }
        string SelectedWordWrap { get; set; }
        Dictionary<string, string> VerticalAlignments { get; set; }
    }
}
