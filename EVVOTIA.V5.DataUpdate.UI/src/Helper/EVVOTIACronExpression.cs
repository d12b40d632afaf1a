using Quartz;
using System;
using System.Collections.Generic;

namespace EVVOTIA.V5.DataUpdate.UI.Helper
{
    /// <summary>
    /// This class extends CronExpression to extends the visibility of 
    /// its privat members to a more permissive level.
    /// </summary>
    public class EVVOTIACronExpression : CronExpression
    {
        /// <summary>
        /// Define the week days.
        /// </summary>
        public static readonly int Sunday = 1;
        /// <summary>
        /// Numbering follows cron, where Sunday is 1 and Saturday is 7, unlike System.DayOfWeek
        /// where Sunday is 0.
        /// </summary>
        public static readonly int Monday = 2;
        public static readonly int Tuesday = 3;
        public static readonly int Wednesday = 4;
        public static readonly int Thursday = 5;
        public static readonly int Friday = 6;
        public static readonly int Saturday = 7;

        /// <summary>
        /// Define the System.DayOfWeek equivalent.
        /// </summary>
        public static readonly DayOfWeek DayOfWeek_Monday = System.DayOfWeek.Monday;
        /// <summary>
        /// Each field carries the System.DayOfWeek value of its name; the cron builder writes it
        /// plus one, the number the constants above give the same day.
        /// </summary>
        public static readonly DayOfWeek DayOfWeek_Tuesday = System.DayOfWeek.Tuesday;
        public static readonly DayOfWeek DayOfWeek_Wednesday = System.DayOfWeek.Wednesday;
        public static readonly DayOfWeek DayOfWeek_Thursday = System.DayOfWeek.Thursday;
        public static readonly DayOfWeek DayOfWeek_Friday = System.DayOfWeek.Friday;
        public static readonly DayOfWeek DayOfWeek_Saturday = System.DayOfWeek.Saturday;
        public static readonly DayOfWeek DayOfWeek_Sunday = System.DayOfWeek.Sunday;

        /// <summary>
        /// Gets the set of days of month.
        /// </summary>
        /// <value>The set of days of month.</value>
        public SortedSet<int> DaysOfMonth { get { return daysOfMonth; } }

        /// <summary>
        /// Gets the set of days of week.
        /// </summary>
        /// <value>The set of the days of week.</value>
        public SortedSet<int> DaysOfWeek { get { return daysOfWeek; } }

        /// <summary>
        /// Gets the set of the hours.
        /// </summary>
        /// <value>The set of the hours.</value>
        public SortedSet<int> Hours { get { return hours; } }

        /// <summary>
        /// Gets the set of the minutes.
        /// </summary>
        /// <value>The set of the minutes.</value>
        public SortedSet<int> Minutes { get { return minutes; } }

        /// <summary>
        /// Gets the set of the months.
        /// </summary>
        /// <value>The set of the months.</value>
        public SortedSet<int> Months { get { return months; } }

        /// <summary>
        /// Gets the nthday of week.
        /// </summary>
        /// <value>The nthday of week.</value>
        public int NthdayOfWeek { get { return nthdayOfWeek; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="EVVOTIACronExpression"/> class.
        /// </summary>
        /// <param name="_cronExpression">The cron expression.</param>
        public EVVOTIACronExpression(String _cronExpression) : base(_cronExpression) { }
    }
}
