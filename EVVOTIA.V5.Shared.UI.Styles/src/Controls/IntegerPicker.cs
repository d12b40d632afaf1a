/*
 * Shows a text box two-way bound to Value, and coerces every Value set, from the box or a binding,
 * into the Minimum to Maximum range, which defaults to 0 to int.MaxValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// A box for a whole number (Value) kept between Minimum and Maximum.
    /// </summary>
    public class IntegerPicker : ContentControl
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(IntegerPicker), new PropertyMetadata(0));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(IntegerPicker), new PropertyMetadata(int.MaxValue));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(IntegerPicker),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceValue));

        public IntegerPicker()
        {
            var box = new TextBox { MinWidth = 40 };
            // The text converts to int through the binding; with no UpdateSourceTrigger the text
            // box's default applies, so Value updates when the box loses focus, and text that is
            // not a number leaves Value unchanged.
            box.SetBinding(TextBox.TextProperty, new Binding("Value") { Source = this, Mode = BindingMode.TwoWay });
            Content = box;
        }

        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var picker = (IntegerPicker)d;
            // Clamps into range, e.g. with Minimum 1 and Maximum 10, 15 becomes 10 and -3 becomes
            // 1.
            return Math.Max(picker.Minimum, Math.Min(picker.Maximum, (int)value));
        }
    }
}
