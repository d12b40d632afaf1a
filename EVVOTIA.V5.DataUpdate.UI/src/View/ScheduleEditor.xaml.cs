/*
 * Builds the schedule editor's radio-button labels when the window is constructed. Each label
 * joins a localized sentence with XAML fragment strings that describe inline pickers bound to
 * schedule fields. The daily and monthly options come in Start and End twins that differ only in
 * the property names their bindings point to. All six setters write to radio buttons declared in
 * the markup, so they run after InitializeComponent.
 */
using EVVOTIA.V5.DataUpdate.UI.Helper;
using System.Windows;

namespace EVVOTIA.V5.DataUpdate.UI.View
{
    /// <summary>
    /// Interaction logic for ScheduleEditor.xaml
    /// </summary>
    public partial class ScheduleEditor
    {
        public ScheduleEditor()
        {
            // Must run first: the named radio buttons the setters write to are only assigned
            // inside InitializeComponent, so calling a setter earlier would dereference null.
            InitializeComponent();

            // Start and End variants are built in pairs; each pair uses the same language key and
            // markup with different binding paths.
            Set_DailyEveryNDays_StartRadioButtonContent();
            Set_DailyEveryNDays_EndRadioButtonContent();

            Set_MonthlyDayXOfEveryXMonth_StartRadioButtonContent();
            Set_MonthlyTheXYOfEveryZMonth_StartRadioButtonContent();

            Set_MonthlyDayXOfEveryXMonth_EndRadioButtonContent();
            Set_MonthlyTheXYOfEveryZMonth_EndRadioButtonContent();
        }

        /// <summary>
        /// Save (whose command then hands the schedule over) and Cancel close the editor.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Set_DailyEveryNDays_StartRadioButtonContent()
        {
            // The binding path is plain text, so the compiler does not check it; renaming
            // DailyEveryNDaysStart on the view model requires editing this string. PropertyChanged
            // pushes every picker change to the source at once, not on focus loss.
            var day = @"<Styles:IntegerPicker Minimum='0' Maximum='30' Value='{Binding DailyEveryNDaysStart, Mode=TwoWay, UpdateSourceTrigger=PropertyChanged}' />";
            // The third argument is always null in this class; only the localized sentence and the
            // fragment list vary.
            DailyEveryNDays_StartRadioButton.Content = Helper.Language.FormatTextWithControls(EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyEveryXDay"), new System.Collections.Generic.List<string> { day }, null);
        }

        private void Set_DailyEveryNDays_EndRadioButtonContent()
        {
            // Same 0–30 picker as the start variant, bound to DailyEveryNDaysEnd instead.
            var day = @"<Styles:IntegerPicker Minimum='0' Maximum='30' Value='{Binding DailyEveryNDaysEnd, Mode=TwoWay, UpdateSourceTrigger=PropertyChanged}' />";
            DailyEveryNDays_EndRadioButton.Content = Helper.Language.FormatTextWithControls(EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyEveryXDay"), new System.Collections.Generic.List<string> { day }, null);
        }

        private void Set_MonthlyDayXOfEveryXMonth_StartRadioButtonContent()
        {
            // Day picker allows 0–30 and the month-interval picker 0–12; the list passes the day
            // fragment before the month fragment.
            var day01 = @"<Styles:IntegerPicker Minimum='0' Maximum='30' Value='{Binding MonthlyDayX_Start, Mode=TwoWay, UpdateSourceTrigger=PropertyChanged}' />";
            var day02 = @"<Styles:IntegerPicker Minimum='0' Maximum='12' Value='{Binding MonthlyEveryXMonth_Start, Mode=TwoWay, UpdateSourceTrigger=PropertyChanged}' />";
            MonthlyDayXOfEveryXMonth_StartRadioButton.Content = Helper.Language.FormatTextWithControls(EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyDayXOfEveryXMonth"), new System.Collections.Generic.List<string> { day01, day02 }, null);
        }

        private void Set_MonthlyTheXYOfEveryZMonth_StartRadioButtonContent()
        {
            // SelectedIndex maps positions to ordinals: index 0 is the blank item, 1 is first and
            // 4 is fourth, so a bound value of 2 shows second. This binding, unlike the pickers,
            // sets no Mode or UpdateSourceTrigger.
            var day01 = @"<ComboBox SelectedIndex='{Binding MonthlyTheX_Start}' Margin='0,0,10,0' Height='24' MinWidth='90' FontFamily='{DynamicResource TBDataUpdateDocHeaderFontFamily}' FontSize='{DynamicResource TBDataUpdateContentFontSize}' VerticalContentAlignment='Center'>
                        <ComboBoxItem Content='' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeyUdvstdFirst}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeySecond}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeyThird}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeyFourth}' Style='{DynamicResource DUScheduleEditor}' />
                    </ComboBox>";
            // Index 0 is blank and 1 through 7 run Sunday to Saturday, so a bound value of 3 shows
            // Tuesday; this is System.DayOfWeek plus one, since DayOfWeek numbers Sunday as 0.
            var day02 = @"<ComboBox SelectedIndex='{Binding MonthlyDayY_Start}' Margin='0,0,10,0' Height='24' MinWidth='90' FontFamily='{DynamicResource TBDataUpdateDocHeaderFontFamily}' FontSize='{DynamicResource TBDataUpdateContentFontSize}' VerticalContentAlignment='Center'>
                        <ComboBoxItem Content='' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeySunday}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeyMonday}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeyTuesday}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeyWednesday}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeyThursday}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeyFriday}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeySaturday}' Style='{DynamicResource DUScheduleEditor}' /> </ComboBox>";
            // The month interval is limited to 0–12, as in the day-of-month option.
            var day03 = @"<Styles:IntegerPicker Minimum='0' Maximum='12' Value='{Binding MonthlyEveryZMonth_Start, Mode=TwoWay, UpdateSourceTrigger=PropertyChanged}' />";
            // Fragments are passed as ordinal, weekday, month interval, in that order.
            MonthlyTheXYOfEveryZMonth_StartRadioButton.Content = Helper.Language.FormatTextWithControls(EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyTheXYOfEveryZMonth"), new System.Collections.Generic.List<string> { day01, day02, day03 }, null);
        }

        private void Set_MonthlyDayXOfEveryXMonth_EndRadioButtonContent()
        {
            // Mirrors the start variant, binding to MonthlyDayX_End with the same 0–30 limit.
            var day01 = @"<Styles:IntegerPicker Minimum='0' Maximum='30' Value='{Binding MonthlyDayX_End, Mode=TwoWay, UpdateSourceTrigger=PropertyChanged}' />";
            // Month interval for the end schedule, again 0–12.
            var day02 = @"<Styles:IntegerPicker Minimum='0' Maximum='12' Value='{Binding MonthlyEveryXMonth_End, Mode=TwoWay, UpdateSourceTrigger=PropertyChanged}' />";
            // Uses the same KeyDayXOfEveryXMonth sentence as the start radio button.
            MonthlyDayXOfEveryXMonth_EndRadioButton.Content = Helper.Language.FormatTextWithControls(EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyDayXOfEveryXMonth"), new System.Collections.Generic.List<string> { day01, day02 }, null);
        }

        private void Set_MonthlyTheXYOfEveryZMonth_EndRadioButtonContent()
        {
            // Same five items as the start ordinal box, so index semantics match: 0 blank, 1 first
            // through 4 fourth.
            var day01 = @"<ComboBox SelectedIndex='{Binding MonthlyTheX_End}' Margin='0,0,10,0' Height='24' MinWidth='90' FontFamily='{DynamicResource TBDataUpdateDocHeaderFontFamily}' FontSize='{DynamicResource TBDataUpdateContentFontSize}' VerticalContentAlignment='Center'>
                        <ComboBoxItem Content='' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeyUdvstdFirst}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeySecond}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeyThird}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeyFourth}' Style='{DynamicResource DUScheduleEditor}' />
                    </ComboBox>";
            // Same eight weekday items as the start box, so 1 is Sunday and 7 is Saturday; only
            // the binding path MonthlyDayY_End differs.
            var day02 = @"<ComboBox SelectedIndex='{Binding MonthlyDayY_End}' Margin='0,0,10,0' Height='24' MinWidth='90' FontFamily='{DynamicResource TBDataUpdateDocHeaderFontFamily}' FontSize='{DynamicResource TBDataUpdateContentFontSize}' VerticalContentAlignment='Center'>
                        <ComboBoxItem Content='' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeySunday}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeyMonday}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeyTuesday}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeyWednesday}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeyThursday}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeyFriday}' Style='{DynamicResource DUScheduleEditor}' />
                        <ComboBoxItem Content='{DynamicResource KeySaturday}' Style='{DynamicResource DUScheduleEditor}' />
                    </ComboBox>";
            // End-side month interval, 0–12, bound to MonthlyEveryZMonth_End.
            var day03 = @"<Styles:IntegerPicker Minimum='0' Maximum='12' Value='{Binding MonthlyEveryZMonth_End, Mode=TwoWay, UpdateSourceTrigger=PropertyChanged}' />";
            // Same key and fragment order as the start variant, so both radio buttons read alike
            // and differ only in what their controls edit.
            MonthlyTheXYOfEveryZMonth_EndRadioButton.Content = Helper.Language.FormatTextWithControls(EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyTheXYOfEveryZMonth"), new System.Collections.Generic.List<string> { day01, day02, day03 }, null);
        }

    }
}
