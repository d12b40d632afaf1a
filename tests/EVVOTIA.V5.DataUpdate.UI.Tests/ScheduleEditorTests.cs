/*
 * Drives ScheduleEditorViewModel as its page would: it sets fields, picks a tab and runs
 * SaveScheduleCommand. It then parses the saved start and end cron strings with
 * EVVOTIACronExpression and compares the days, months and times. Save captures the result through
 * the AddSchedule callback, so the command has to call that callback before Execute returns.
 * Otherwise Save returns null and the parse calls that follow receive a null expression.
 */
using System.Linq;
using EVVOTIA.V5.DataUpdate.UI.Helper;
using EVVOTIA.V5.DataUpdate.UI.ViewModel;
using Xunit;

namespace EVVOTIA.V5.DataUpdate.UI.Tests
{
    /// <summary>
    /// A schedule written by the schedule editor, read back as the editor that edits it reads it
    /// (through EVVOTIACronExpression; its parse also names a WPF message box, so it is not run here).
    /// </summary>
    public class ScheduleEditorTests
    {
        /// <summary>
        /// Replacing AddSchedule before executing means the last schedule the command hands out is
        /// the one returned.
        /// </summary>
        private static ScheduleViewModel Save(ScheduleEditorViewModel editor)
        {
            ScheduleViewModel saved = null;
            editor.AddSchedule = s => saved = s;
            editor.SaveScheduleCommand.Execute(null);
            return saved;
        }

        [Fact]
        public void WeeklyScheduleOnMondayReadsBackAsWritten()
        {
            var editor = new ScheduleEditorViewModel("UK") { WeeklyHourStart = 20, WeeklyMinuteStart = 30, WeeklyHourEnd = 23, WeeklyMinuteEnd = 15 };
            // In these tests, tab index 1 goes with the Weekly fields, 0 with the Daily fields and
            // 2 with the Monthly fields.
            editor.CurrentScheduleTab = 1;
            editor.WeeklyStart_Monday = true;
            editor.WeeklyEnd_Monday = true;
            ScheduleViewModel saved = Save(editor);

            var start = new EVVOTIACronExpression(saved.CronExpressionStart);
            var end = new EVVOTIACronExpression(saved.CronExpressionEnd);
            Assert.Equal(new[] { EVVOTIACronExpression.Monday }, start.DaysOfWeek.ToArray());
            Assert.Equal(new[] { EVVOTIACronExpression.Monday }, end.DaysOfWeek.ToArray());
            // Each time field must parse back to exactly one value, here 20:30 for the start and
            // 23:15 for the end; Single throws if a field holds several values.
            Assert.Equal(new[] { 20, 30, 23, 15 }, new[] { start.Hours.Single(), start.Minutes.Single(), end.Hours.Single(), end.Minutes.Single() });
            Assert.Equal(13, start.Months.Count);
        }
    
        [Fact]
        public void DailyAndMonthlySchedulesReadBackAsWritten()
        {
            // Every 7 days from the first of the month, till every working day.
            var editor = new ScheduleEditorViewModel("UK") { DailyHourStart = 6, DailyEveryNDaysStart = 7, DailyEveryNDays_StartIsChecked = true, DailyEveryWeekDay_EndIsChecked = true };
            // Both None flags are switched off explicitly so that the chosen start and end options
            // are the ones in effect.
            editor.DailyNone_StartIsChecked = false;
            editor.DailyNone_EndIsChecked = false;
            editor.CurrentScheduleTab = 0;
            ScheduleViewModel daily = Save(editor);
            // Every 7 days from the first gives 1, 8, 15, 22 and 29, each 7 more than the one
            // before, with 36 falling past any month's end.
            Assert.Equal(new[] { 1, 8, 15, 22, 29 }, new EVVOTIACronExpression(daily.CronExpressionStart).DaysOfMonth.ToArray());
            // Every working day reads back as weekday numbers 2 to 6, Monday to Friday.
            Assert.Equal(new[] { 2, 3, 4, 5, 6 }, new EVVOTIACronExpression(daily.CronExpressionEnd).DaysOfWeek.ToArray());

            // The third Monday of every second month.
            editor = new ScheduleEditorViewModel("UK") { MonthlyTheXYOfEveryZMonth_StartIsChecked = true, MonthlyTheXYOfEveryZMonth_EndIsChecked = true };
            editor.MonthlyNone_StartIsChecked = false;
            editor.MonthlyNone_EndIsChecked = false;
            // X is the ordinal, Y the weekday and Z the month interval. Y = 2 reads back as
            // EVVOTIACronExpression.Monday.
            editor.MonthlyTheX_Start = editor.MonthlyTheX_End = 3;
            editor.MonthlyDayY_Start = editor.MonthlyDayY_End = 2;
            editor.MonthlyEveryZMonth_Start = editor.MonthlyEveryZMonth_End = 2;
            editor.CurrentScheduleTab = 2;
            var monthly = new EVVOTIACronExpression(Save(editor).CronExpressionStart);
            // Every second month starting from January gives the odd months 1 to 11.
            Assert.Equal(new[] { 1, 3, 5, 7, 9, 11 }, monthly.Months.ToArray());
            Assert.Equal(new[] { EVVOTIACronExpression.Monday }, monthly.DaysOfWeek.ToArray());
            // NthdayOfWeek carries the ordinal "third" from MonthlyTheX.
            Assert.Equal(3, monthly.NthdayOfWeek);
        }
    }
}
