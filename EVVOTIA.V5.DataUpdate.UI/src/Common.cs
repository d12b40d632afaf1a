using System;
using System.Linq;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.DataUpdate.UI
{
    /// <summary>
    /// Turns the cron expressions Quartz's schedule builder gives (seconds, minutes, hours,
    /// day-of-month, month, day-of-week) into the daily, weekly and monthly forms the schedule
    /// editor reads back, and puts a schedule's start and end descriptions in one sentence.
    /// </summary>
    public static class Common
    {
        private const int DayOfMonthField = 3;
        private const int MonthField = 4;
        private const int DayOfWeekField = 5;

        /// <summary>
        /// The start and end descriptions of a schedule in one sentence.
        /// </summary>
        public static string HumanReadableText(string startDescription, string endDescription)
        {
            return string.Format("Start: {0}; End: {1}", startDescription, endDescription);
        }

        /// <summary>
        /// Every N days from the first of the month: "0 30 20 ? * *" with 7 gives "0 30 20 1/7 * ?".
        /// </summary>
        public static string CustomizeDailyCronExpression(string cronExpression, int everyNDays)
        {
            Check(everyNDays >= 1);
            return Replace(cronExpression, "1/" + everyNDays, "*", "?");
        }

        /// <summary>
        /// The working days as a range: "0 30 20 ? * 2,3,4,5,6" gives "0 30 20 ? * 2-6".
        /// </summary>
        public static string CustomizeDailyCronExpression(string cronExpression)
        {
            var days = cronExpression.Split(' ')[DayOfWeekField].Split(',').Select(int.Parse).ToList();
            return Replace(cronExpression, "?", "*", days.Min() + "-" + days.Max());
        }

        /// <summary>
        /// The days checked, in cron's numbering (Sunday 1): Monday and Wednesday give "2,4".
        /// </summary>
        public static string CustomizeWeeklyCronExpression(string cronExpression, DayOfWeek[] days)
        {
            Check(days != null && days.Length > 0);
            return Replace(cronExpression, "?", "*", string.Join(",", days.Select(d => (int)d + 1).Distinct().OrderBy(d => d)));
        }

        /// <summary>
        /// Day X of every N months from January: "0 25 14 1 * ?" with 5 gives "0 25 14 1 1/5 ?".
        /// </summary>
        public static string CustomizeMonthlyCronExpression(string cronExpression, int everyNMonths)
        {
            Check(everyNMonths >= 1 && everyNMonths <= 12);
            string[] fields = cronExpression.Split(' ');
            return Replace(cronExpression, fields[DayOfMonthField], "1/" + everyNMonths, "?");
        }

        /// <summary>
        /// The Xth weekday of every N months: 2 months, the third, Monday (DayOfWeek.Monday) give
        /// "0 25 14 ? 1/2 2#3".
        /// </summary>
        public static string CustomizeMonthlyCronExpression(string cronExpression, int everyNMonths, int nth, int dayOfWeek)
        {
            Check(everyNMonths >= 1 && everyNMonths <= 12 && nth >= 1 && nth <= 5 && dayOfWeek >= (int)DayOfWeek.Sunday && dayOfWeek <= (int)DayOfWeek.Saturday);
            return Replace(cronExpression, "?", "1/" + everyNMonths, (dayOfWeek + 1) + "#" + nth);
        }

        private static string Replace(string cronExpression, string dayOfMonth, string month, string dayOfWeek)
        {
            string[] fields = cronExpression.Split(' ');
            fields[DayOfMonthField] = dayOfMonth;
            fields[MonthField] = month;
            fields[DayOfWeekField] = dayOfWeek;
            return string.Join(" ", fields);
        }

        /// <summary>
        /// A value the editor cannot schedule; the editor shows the message.
        /// </summary>
        private static void Check(bool valid)
        {
            if (!valid)
            {
                throw new ArgumentException(LanguageManager.GetLanguageString("KeySelectOneDates"));
            }
        }
    }
}
