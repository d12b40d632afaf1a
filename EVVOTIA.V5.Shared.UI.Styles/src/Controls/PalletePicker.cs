/*
 * Fills the combo box with 56 swatches, one per Excel palette index, and keeps ColourIndex and
 * SelectedIndex in step, so that index n is item n-1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using EVVOTIA.V5.Shared.UI.Styles.Configuration;

namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// The colour picker of the output styles: the colours of Excel's palette, the one chosen
    /// given by its colour index (ColourIndex, 1 to 56).
    /// </summary>
    public class PalletePicker : ComboBox
    {
        private const int PaletteSize = 56;

        public static readonly DependencyProperty ColourIndexProperty =
            DependencyProperty.Register("ColourIndex", typeof(int), typeof(PalletePicker),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColourIndexChanged));

        public PalletePicker()
        {
            for (var index = 1; index <= PaletteSize; index++)
            {
                var colour = (Color)ColorConverter.ConvertFromString(ExcelColourPalette.Get.ColourFromIndex(index));
                Items.Add(new Rectangle { Width = 40, Height = 12, Fill = new SolidColorBrush(colour) });
            }
            // Starts with nothing selected, matching the default ColourIndex of 0, for which no
            // change callback runs.
            SelectedIndex = -1;
            SelectionChanged += (sender, e) =>
            {
                // Clearing the selection leaves ColourIndex as it was; setting SelectedIndex from
                // OnColourIndexChanged comes back here with the same value, so no further change
                // follows.
                if (SelectedIndex >= 0)
                {
                    ColourIndex = SelectedIndex + 1;
                }
            };
        }

        public int ColourIndex
        {
            get => (int)GetValue(ColourIndexProperty);
            set => SetValue(ColourIndexProperty, value);
        }

        private static void OnColourIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var index = (int)e.NewValue;
            ((PalletePicker)d).SelectedIndex = index >= 1 && index <= PaletteSize ? index - 1 : -1;
        }
    }
}
