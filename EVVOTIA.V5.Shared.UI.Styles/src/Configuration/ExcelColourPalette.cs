namespace EVVOTIA.V5.Shared.UI.Styles.Configuration
{
    /// <summary>
    /// Excel's default palette of 56 colours, by colour index (1 to 56).
    /// </summary>
    public class ExcelColourPalette
    {
        private static readonly string[] Colours =
        {
            "#000000", "#FFFFFF", "#FF0000", "#00FF00", "#0000FF", "#FFFF00", "#FF00FF", "#00FFFF",
            "#800000", "#008000", "#000080", "#808000", "#800080", "#008080", "#C0C0C0", "#808080",
            "#9999FF", "#993366", "#FFFFCC", "#CCFFFF", "#660066", "#FF8080", "#0066CC", "#CCCCFF",
            "#000080", "#FF00FF", "#FFFF00", "#00FFFF", "#800080", "#800000", "#008080", "#0000FF",
            "#00CCFF", "#CCFFFF", "#CCFFCC", "#FFFF99", "#99CCFF", "#FF99CC", "#CC99FF", "#FFCC99",
            "#3366FF", "#33CCCC", "#99CC00", "#FFCC00", "#FF9900", "#FF6600", "#666699", "#969696",
            "#003366", "#339966", "#003300", "#333300", "#993300", "#993366", "#333399", "#333333"
        };

        public static ExcelColourPalette Get { get; } = new ExcelColourPalette();

        /// <summary>
        /// The colour of the index as "#RRGGBB"; black for an index outside the palette.
        /// </summary>
        public string ColourFromIndex(int index)
        {
            return index >= 1 && index <= Colours.Length ? Colours[index - 1] : Colours[0];
        }
    }
}
