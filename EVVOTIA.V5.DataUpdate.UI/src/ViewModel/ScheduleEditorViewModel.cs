/*
 * Edits one schedule as a pair of Quartz cron expressions, a start and an end, through three tabs
 * (daily, weekly, monthly) whose fields all feed the same two expression strings. Each option
 * setter stores its value, raises the change notification and rebuilds the expressions for its
 * tab. The build methods first clear the tab's error, turn saving off and blank the preview. They
 * return early with a message when the tab is not filled in. Otherwise they build each side with
 * CronScheduleBuilder, adjust it through the Common helpers, and show a readable preview made from
 * ExpressionDescriptor. The edit constructor works the other way, parsing stored expressions back
 * into the backing fields; saving either hands a new ScheduleViewModel to the AddSchedule delegate
 * or updates the schedule given for editing.
 */
using CronExpressionDescriptor;

using EVVOTIA.V5.DataUpdate.UI.Enums;
using EVVOTIA.V5.DataUpdate.UI.Helper;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;

using Quartz;
using Quartz.Impl.Triggers;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace EVVOTIA.V5.DataUpdate.UI.ViewModel
{
    /// <summary>
    /// ViewModel to handle ScheduleEditorControl
    /// </summary>
    public class ScheduleEditorViewModel : ViewBaseModel<ScheduleEditorViewModel>
    {
        #region Members
        /// <summary>
        /// Callback that receives the new ScheduleViewModel when a schedule is saved in an editor
        /// made with the dbCode constructor. SaveSchedule only calls it when no schedule was passed
        /// in for editing, and cancelling sets it to null, so a save after a cancel adds nothing.
        /// </summary>
        public ScheduleViewModel.ScheduleDelegate AddSchedule;
        /// <summary>
        /// Database code from the new-schedule constructor, handed on to the ScheduleViewModel
        /// built on save. The edit constructor leaves it null, since saving then updates the
        /// existing schedule instead.
        /// </summary>
        private string _dbCode;

        #region Tab
        /// <summary>
        /// Backing field for the tab index. The parse methods write it directly for daily and
        /// weekly expressions, which changes the tab without running a rebuild.
        /// </summary>
        private int _currentScheduleTab;
        #endregion

        #region Addition / List
        /// <summary>
        /// Starts true, but every build sets it false before validating. It becomes true again only
        /// after both expressions were built and described without an early return.
        /// </summary>
        private bool _canSaveSchedule = true;

        /// <summary>
        /// Readable text for the current pair of expressions; SaveSchedule stores exactly this text
        /// with the schedule.
        /// </summary>
        private string _schedulePreview;
        /// <summary>
        /// Schedule being edited, or null when creating a new one; SaveSchedule chooses between
        /// update and add by testing this field.
        /// </summary>
        private ScheduleViewModel _schedule;
        #endregion

        #region Daily

        #region Start
        /// <summary>
        /// Daily start time. It reaches Quartz unchecked, and Quartz throws for an hour outside 0
        /// to 23 or a minute outside 0 to 59; the build shows the select-dates message when that
        /// happens.
        /// </summary>
        private int _dailyHourStart;
        private int _dailyMinuteStart;
        #endregion

        #region End
        private int _dailyHourEnd;
        private int _dailyMinuteEnd;
        #endregion

        #region Cron expression verification
        /// <summary>
        /// Day intervals for the every-N-days option on each side. When both sides use that option,
        /// the end interval must not be smaller than the start one, or the build stops with the
        /// greater-than message.
        /// </summary>
        private int _dailyEveryNDaysStart;
        private int _dailyEveryNDaysEnd;
        #endregion

        #region Bool
        /// <summary>
        /// Daily option chosen for each side. Past the None check, the build only tests the
        /// every-N-days flag, so any side without it is built as Monday to Friday.
        /// </summary>
        private bool _dailyEveryNDays_StartIsChecked;
        private bool _dailyEveryWeekDay_StartIsChecked;

        private bool _dailyEveryNDays_EndIsChecked;
        private bool _dailyEveryWeekDay_EndIsChecked;

        /// <summary>
        /// Both sides start on None, so a fresh editor shows the not-defined preview and cannot
        /// save until an option other than None is picked on each side.
        /// </summary>
        private bool _dailyNone_StartIsChecked = true;
        private bool _dailyNone_EndIsChecked = true;
        #endregion

        #region Error message
        /// <summary>
        /// Last daily build error, bound for display; cleared at the start of each daily build.
        /// </summary>
        private string _dailyErrorMessage;
        #endregion

        #region Reset
        /// <summary>
        /// Cached command, created on the first read of ResetDailyCommand and reused afterwards.
        /// </summary>
        private DelegateCommand _resetDaily;
        #endregion
        #endregion

        #region Weekly
        #region Start
        /// <summary>
        /// Weekly start time, passed to Quartz with the selected start days; out-of-range values
        /// make Quartz throw.
        /// </summary>
        private int _weeklyHourStart;
        private int _weeklyMinuteStart;
        #endregion

        #region End
        private int _weeklyHourEnd;
        private int _weeklyMinuteEnd;
        #endregion

        #region Bool
        /// <summary>
        /// Start days. The weekly build adds each set day to a list in Monday-to-Sunday order and
        /// passes that list both to Quartz and to CustomizeWeeklyCronExpression.
        /// </summary>
        private bool _weeklyStart_Monday;
        private bool _weeklyStart_Tuesday;
        private bool _weeklyStart_Wednesday;
        private bool _weeklyStart_Thursday;
        private bool _weeklyStart_Friday;
        private bool _weeklyStart_Saturday;
        private bool _weeklyStart_Sunday;

        /// <summary>
        /// End days, handled like the start days. The weekly build returns early only when all
        /// fourteen day flags are false, so one side can still reach Quartz with no day selected.
        /// </summary>
        private bool _weeklyEnd_Monday;
        private bool _weeklyEnd_Tuesday;
        private bool _weeklyEnd_Wednesday;
        private bool _weeklyEnd_Thursday;
        private bool _weeklyEnd_Friday;
        private bool _weeklyEnd_Saturday;
        private bool _weeklyEnd_Sunday;
        #endregion

        #region Error message
        /// <summary>
        /// Last weekly build error, cleared at the start of each weekly build.
        /// </summary>
        private string _weeklyErrorMessage;
        #endregion

        #region Reset
        /// <summary>
        /// Cached command, created on the first read of ResetWeeklyCommand.
        /// </summary>
        private DelegateCommand _resetWeekly;
        #endregion
        #endregion

        #region Monthly

        #region Start
        /// <summary>
        /// Monthly start time, used by both monthly options of the start side.
        /// </summary>
        private int _monthlyHourStart;
        private int _monthlyMinuteStart;
        #endregion

        #region End
        /// <summary>
        /// Monthly end time, used by both monthly options of the end side.
        /// </summary>
        private int _monthlyHourEnd;
        private int _monthlyMinuteEnd;
        #endregion

        #region Cron expression verification
        /// <summary>
        /// Day of month and month interval for the start side's day-X option. The day goes to
        /// MonthlyOnDayAndHourAndMinute, which throws for a day outside 1 to 31, and the interval
        /// goes to CustomizeMonthlyCronExpression.
        /// </summary>
        private int _monthlyDayX_Start;
        private int _monthlyEveryXMonth_Start;
        /// <summary>
        /// Ordinal X, weekday index Y and month interval Z for the start side's Nth-weekday option;
        /// Y reaches the helper reduced by one.
        /// </summary>
        private int _monthlyTheX_Start;
        private int _monthlyDayY_Start;
        private int _monthlyEveryZMonth_Start;

        /// <summary>
        /// The same five values for the end side, used by the end half of the monthly build.
        /// </summary>
        private int _monthlyDayX_End;
        private int _monthlyEveryXMonth_End;
        private int _monthlyTheX_End;
        private int _monthlyDayY_End;
        private int _monthlyEveryZMonth_End;
        #endregion

        #region Bool
        /// <summary>
        /// Monthly option chosen for the start side. The build tests only the day-X flag, so the
        /// Nth-weekday branch is taken whenever day-X is off and None is not set.
        /// </summary>
        private bool _monthlyDayXOfEveryXMonth_StartIsChecked;
        private bool _monthlyTheXYOfEveryZMonth_StartIsChecked;

        /// <summary>
        /// Monthly option flags for the end side, read the same way as the start side's flags.
        /// </summary>
        private bool _monthlyDayXOfEveryXMonth_EndIsChecked;
        private bool _monthlyTheXYOfEveryZMonth_EndIsChecked;

        /// <summary>
        /// Both monthly sides start on None, so the monthly tab shows the not-defined preview until
        /// an option is chosen on each side.
        /// </summary>
        private bool _monthlyNone_StartIsChecked = true;
        private bool _monthlyNone_EndIsChecked = true;
        #endregion

        #region Error message
        /// <summary>
        /// Last monthly build error. Unlike the daily and weekly tabs, most monthly failures show
        /// the exception's own message here.
        /// </summary>
        private string _monthlyErrorMessage;
        #endregion

        #region Reset
        /// <summary>
        /// Cached command, created on the first read of ResetMonthlyCommand.
        /// </summary>
        private DelegateCommand _resetMonthly;
        #endregion
        #endregion

        #region Cron expressions
        /// <summary>
        /// Created lazily by SaveScheduleCommand and wrapping SaveSchedule.
        /// </summary>
        private DelegateCommand _saveScheduleCommand;

        /// <summary>
        /// These two expressions are shared by all three tabs, and each build overwrites them from
        /// the tab it handles. A build that stops after its start half can leave a new start
        /// expression next to the previous end one, so the pair is consistent only while
        /// CanSaveSchedule is true.
        /// </summary>
        private string _startCronExpression;
        private string _endCronExpression;

        /// <summary>
        /// Value of a cron field set to '?' (no specific value)
        /// </summary>
        private const int NoSpecificValue = 98;
        #endregion

        #region Resources
        /// <summary>
        /// Static fields, read once when the type is first used, so these two messages stay in the
        /// language that was active at that moment.
        /// </summary>
        private static string _SelectDatesMessage = LanguageManager.GetLanguageString("KeySelectOneDates");
        private static string _ScheduleNotDefinedMessage = LanguageManager.GetLanguageString("KeyScheduleNotDefined");
        #endregion
        #endregion

        #region Properties

        /// <summary>
        /// Index of the displayed tab
        /// </summary>
        public int CurrentScheduleTab
        {
            // Index 0 is daily, 1 is weekly, and any other value is monthly.
            get => _currentScheduleTab;
            set
            {
                _currentScheduleTab = value;

                // The notification is raised before the rebuild, so the view sees the new tab
                // before the preview for it changes.
                NotifyPropertyChanged("CurrentScheduleTab");

                // Switching tab rebuilds from that tab's own fields, which replaces the shared
                // expressions and the preview with those of the tab now shown.
                switch (value)
                {
                    case 0: BuildCronExpression_Daily(); break;
                    case 1: BuildCronExpression_Weekly(); break;
                    default: BuildCronExpression_Monthly(); break;
                }
            }
        }

        #region Daily

        #region Start
        /// <summary>
        /// Schedule Start Hour
        /// </summary>
        public int DailyHourStart
        {
            get => _dailyHourStart;
            set
            {
                _dailyHourStart = value;

                NotifyPropertyChanged("DailyHourStart");

                // Rebuilding after the store means the build reads the new value. Every option
                // setter below keeps this same order of store, notify, rebuild.
                BuildCronExpression_Daily();
            }
        }

        /// <summary>
        /// Schedule Start Minutes
        /// </summary>
        public int DailyMinuteStart
        {
            get => _dailyMinuteStart;
            set
            {
                _dailyMinuteStart = value;

                NotifyPropertyChanged("DailyMinuteStart");

                // Each time-field change triggers a full daily build, so a temporarily
                // out-of-range value shows the select-dates message until it is corrected.
                BuildCronExpression_Daily();
            }
        }
        #endregion

        #region End
        /// <summary>
        /// Schedule Ending Hour
        /// </summary>
        public int DailyHourEnd
        {
            get => _dailyHourEnd;
            set
            {
                _dailyHourEnd = value;

                NotifyPropertyChanged("DailyHourEnd");

                // The end time is validated only when the end side gets past the None check and
                // the interval comparison.
                BuildCronExpression_Daily();
            }
        }

        /// <summary>
        /// Schedule Ending Minutes
        /// </summary>
        public int DailyMinuteEnd
        {
            get => _dailyMinuteEnd;
            set
            {
                _dailyMinuteEnd = value;

                NotifyPropertyChanged("DailyMinuteEnd");

                BuildCronExpression_Daily();
            }
        }
        #endregion

        /// <summary>
        /// Schedule START [EVERY (nDays) il ya JOURS]
        /// </summary>
        public int DailyEveryNDaysStart
        {
            get => _dailyEveryNDaysStart;
            set
            {
                _dailyEveryNDaysStart = value;

                NotifyPropertyChanged("DailyEveryNDaysStart");

                // A positive interval also selects its option. The flag is written to the field
                // and notified here, without going through its setter, so only the single rebuild
                // below runs. Zero leaves the flag as it is, and the other start options' flags
                // are not changed here.
                if (!_dailyEveryNDays_StartIsChecked && value > 0)
                {
                    _dailyEveryNDays_StartIsChecked = true;

                    NotifyPropertyChanged("DailyEveryNDays_StartIsChecked");
                }

                BuildCronExpression_Daily();
            }
        }

        /// <summary>
        /// Schedule End [EVERY (nDays) il ya JOURS]
        /// </summary>
        public int DailyEveryNDaysEnd
        {
            get => _dailyEveryNDaysEnd;
            set
            {
                _dailyEveryNDaysEnd = value;

                NotifyPropertyChanged("DailyEveryNDaysEnd");

                // Same auto-select for the end side; for example, entering 7 sets the every-N-days
                // end flag if it was off, then the rebuild compares 7 with the start interval when
                // both sides use this option.
                if (!_dailyEveryNDays_EndIsChecked && value > 0)
                {
                    _dailyEveryNDays_EndIsChecked = true;

                    NotifyPropertyChanged("DailyEveryNDays_EndIsChecked");
                }

                BuildCronExpression_Daily();
            }
        }

        #region Checked
        /// <summary>
        /// Schedule START [AUCUN]
        /// </summary>
        public bool DailyNone_StartIsChecked
        {
            get => _dailyNone_StartIsChecked;
            set
            {
                _dailyNone_StartIsChecked = value;

                NotifyPropertyChanged("DailyNone_StartIsChecked");

                // None on either side makes the daily build stop at its first check and show the
                // not-defined preview.
                BuildCronExpression_Daily();
            }
        }

        /// <summary>
        /// Schedule START [EVERY (nDays) il ya JOURS]
        /// </summary>
        public bool DailyEveryNDays_StartIsChecked
        {
            get => _dailyEveryNDays_StartIsChecked;
            set
            {
                _dailyEveryNDays_StartIsChecked = value;

                NotifyPropertyChanged("DailyEveryNDays_StartIsChecked");

                // Turning this flag off sends the start side to the Monday-to-Friday branch on the
                // next build, unless None is set.
                BuildCronExpression_Daily();
            }
        }

        /// <summary>
        /// Schedule START [JOURNEE EN SEMAINE]
        /// </summary>
        public bool DailyEveryWeekDay_StartIsChecked
        {
            get => _dailyEveryWeekDay_StartIsChecked;
            set
            {
                _dailyEveryWeekDay_StartIsChecked = value;

                NotifyPropertyChanged("DailyEveryWeekDay_StartIsChecked");

                // The build never reads this flag itself. What decides the start side is that the
                // every-N-days flag is off, which selects the Monday-to-Friday branch.
                BuildCronExpression_Daily();
            }
        }

        /// <summary>
        /// Schedule END [AUCUN]
        /// </summary>
        public bool DailyNone_EndIsChecked
        {
            get => _dailyNone_EndIsChecked;
            set
            {
                _dailyNone_EndIsChecked = value;

                NotifyPropertyChanged("DailyNone_EndIsChecked");

                // None on the end side blocks the daily build just as None on the start side does.
                BuildCronExpression_Daily();
            }
        }

        /// <summary>
        /// Schedule END [EVERY (nDays) il ya JOURS]
        /// </summary>
        public bool DailyEveryNDays_EndIsChecked
        {
            get => _dailyEveryNDays_EndIsChecked;
            set
            {
                _dailyEveryNDays_EndIsChecked = value;

                NotifyPropertyChanged("DailyEveryNDays_EndIsChecked");

                // This flag also enables the interval comparison, which runs only when both
                // every-N-days flags are on.
                BuildCronExpression_Daily();
            }
        }

        /// <summary>
        /// Schedule END [JOURNEE EN SEMAINE]
        /// </summary>
        public bool DailyEveryWeekDay_EndIsChecked
        {
            get => _dailyEveryWeekDay_EndIsChecked;
            set
            {
                _dailyEveryWeekDay_EndIsChecked = value;

                NotifyPropertyChanged("DailyEveryWeekDay_EndIsChecked");

                // As on the start side, the build does not read this flag; the end is built as
                // Monday to Friday whenever its every-N-days flag is off.
                BuildCronExpression_Daily();
            }
        }
        #endregion

        #region Error Message
        /// <summary>
        /// Cron expression error detected during verification
        /// </summary>
        public string DailyErrorMessage
        {
            get => _dailyErrorMessage;
            set
            {
                _dailyErrorMessage = value;

                // The daily build clears this value at its start and sets it on each failing
                // return, so it describes only the most recent daily build.
                NotifyPropertyChanged("DailyErrorMessage");
            }
        }
        #endregion

        #region Reset
        /// <summary>
        /// Reset Daily Schedule Tab
        /// </summary>
        public DelegateCommand ResetDailyCommand
        {
            get
            {
                // The command is created once and cached in the field. The lambda ignores its
                // parameter.
                return this._resetDaily ??
                    (this._resetDaily = new DelegateCommand(e =>
                    {
                        ResetDaily();
                    }));
            }
        }
        #endregion
        #endregion

        #region Weekly

        #region Start
        /// <summary>
        /// Schedule Start Hour
        /// </summary>
        public int WeeklyHourStart
        {
            get => _weeklyHourStart;
            set
            {
                _weeklyHourStart = value;

                NotifyPropertyChanged("WeeklyHourStart");

                // Each weekly setter rebuilds both the start and the end expressions, not only the
                // side it belongs to.
                BuildCronExpression_Weekly();
            }
        }

        /// <summary>
        /// Schedule Start Minutes
        /// </summary>
        public int WeeklyMinuteStart
        {
            get => _weeklyMinuteStart;
            set
            {
                _weeklyMinuteStart = value;

                NotifyPropertyChanged("WeeklyMinuteStart");

                BuildCronExpression_Weekly();
            }
        }
        #endregion

        #region End
        /// <summary>
        /// Schedule Ending Hour
        /// </summary>
        public int WeeklyHourEnd
        {
            get => _weeklyHourEnd;
            set
            {
                _weeklyHourEnd = value;

                NotifyPropertyChanged("WeeklyHourEnd");

                BuildCronExpression_Weekly();
            }
        }

        /// <summary>
        /// Schedule Ending Minutes
        /// </summary>
        public int WeeklyMinuteEnd
        {
            get => _weeklyMinuteEnd;
            set
            {
                _weeklyMinuteEnd = value;

                NotifyPropertyChanged("WeeklyMinuteEnd");

                BuildCronExpression_Weekly();
            }
        }
        #endregion

        #region Checked
        /// <summary>
        /// Schedule Start [EVERY MONDAY - LUNDI]
        /// </summary>
        public bool WeeklyStart_Monday
        {
            get => _weeklyStart_Monday;
            set
            {
                _weeklyStart_Monday = value;

                NotifyPropertyChanged("WeeklyStart_Monday");

                // Ticking or unticking one day re-evaluates both day lists, so an error on the
                // other side can appear or vanish because of this change.
                BuildCronExpression_Weekly();
            }
        }

        /// <summary>
        /// Schedule Start [EVERY TUESDAY - MARDI]
        /// </summary>
        public bool WeeklyStart_Tuesday
        {
            get => _weeklyStart_Tuesday;
            set
            {
                _weeklyStart_Tuesday = value;

                NotifyPropertyChanged("WeeklyStart_Tuesday");

                BuildCronExpression_Weekly();
            }
        }

        /// <summary>
        /// Schedule Start [EVERY WEDNESDAY - MERCREDI]
        /// </summary>
        public bool WeeklyStart_Wednesday
        {
            get => _weeklyStart_Wednesday;
            set
            {
                _weeklyStart_Wednesday = value;

                NotifyPropertyChanged("WeeklyStart_Wednesday");

                BuildCronExpression_Weekly();
            }
        }

        /// <summary>
        /// Schedule Start [EVERY THURSDAY - JEUDI]
        /// </summary>
        public bool WeeklyStart_Thursday
        {
            get => _weeklyStart_Thursday;
            set
            {
                _weeklyStart_Thursday = value;

                NotifyPropertyChanged("WeeklyStart_Thursday");

                BuildCronExpression_Weekly();
            }
        }

        /// <summary>
        /// Schedule Start [EVERY FRIDAY - VENDREDI]
        /// </summary>
        public bool WeeklyStart_Friday
        {
            get => _weeklyStart_Friday;
            set
            {
                _weeklyStart_Friday = value;

                NotifyPropertyChanged("WeeklyStart_Friday");

                BuildCronExpression_Weekly();
            }
        }

        /// <summary>
        /// Schedule Start [EVERY SATURDAY - SAMEDI]
        /// </summary>
        public bool WeeklyStart_Saturday
        {
            get => _weeklyStart_Saturday;
            set
            {
                _weeklyStart_Saturday = value;

                NotifyPropertyChanged("WeeklyStart_Saturday");

                BuildCronExpression_Weekly();
            }
        }

        /// <summary>
        /// Schedule Start [EVERY SUNDAY - DIMANCHE]
        /// </summary>
        public bool WeeklyStart_Sunday
        {
            get => _weeklyStart_Sunday;
            set
            {
                _weeklyStart_Sunday = value;

                NotifyPropertyChanged("WeeklyStart_Sunday");

                BuildCronExpression_Weekly();
            }
        }

        /// <summary>
        /// Schedule End [EVERY MONDAY - LUNDI]
        /// </summary>
        public bool WeeklyEnd_Monday
        {
            get => _weeklyEnd_Monday;
            set
            {
                _weeklyEnd_Monday = value;

                NotifyPropertyChanged("WeeklyEnd_Monday");

                // End-day setters follow the same pattern as the start-day setters and also
                // rebuild the whole weekly pair.
                BuildCronExpression_Weekly();
            }
        }

        /// <summary>
        /// Schedule End [EVERY TUESDAY - MARDI]
        /// </summary>
        public bool WeeklyEnd_Tuesday
        {
            get => _weeklyEnd_Tuesday;
            set
            {
                _weeklyEnd_Tuesday = value;

                NotifyPropertyChanged("WeeklyEnd_Tuesday");

                BuildCronExpression_Weekly();
            }
        }

        /// <summary>
        /// Schedule End [EVERY WEDNESDAY - MERCREDI]
        /// </summary>
        public bool WeeklyEnd_Wednesday
        {
            get => _weeklyEnd_Wednesday;
            set
            {
                _weeklyEnd_Wednesday = value;

                NotifyPropertyChanged("WeeklyEnd_Wednesday");

                BuildCronExpression_Weekly();
            }
        }

        /// <summary>
        /// Schedule End [EVERY THURSDAY - JEUDI]
        /// </summary>
        public bool WeeklyEnd_Thursday
        {
            get => _weeklyEnd_Thursday;
            set
            {
                _weeklyEnd_Thursday = value;

                NotifyPropertyChanged("WeeklyEnd_Thursday");

                BuildCronExpression_Weekly();
            }
        }

        /// <summary>
        /// Schedule End [EVERY FRIDAY - VENDREDI]
        /// </summary>
        public bool WeeklyEnd_Friday
        {
            get => _weeklyEnd_Friday;
            set
            {
                _weeklyEnd_Friday = value;

                NotifyPropertyChanged("WeeklyEnd_Friday");

                BuildCronExpression_Weekly();
            }
        }

        /// <summary>
        /// Schedule End [EVERY SATURDAY - SAMEDI]
        /// </summary>
        public bool WeeklyEnd_Saturday
        {
            get => _weeklyEnd_Saturday;
            set
            {
                _weeklyEnd_Saturday = value;

                NotifyPropertyChanged("WeeklyEnd_Saturday");

                BuildCronExpression_Weekly();
            }
        }

        /// <summary>
        /// Schedule End [EVERY SUNDAY - DIMANCHE]
        /// </summary>
        public bool WeeklyEnd_Sunday
        {
            get => _weeklyEnd_Sunday;
            set
            {
                _weeklyEnd_Sunday = value;

                NotifyPropertyChanged("WeeklyEnd_Sunday");

                BuildCronExpression_Weekly();
            }
        }
        #endregion

        #region Error Message
        /// <summary>
        /// Cron expression error detected during verification
        /// </summary>
        public string WeeklyErrorMessage
        {
            get => _weeklyErrorMessage;
            set
            {
                _weeklyErrorMessage = value;

                // The weekly build clears this value first, and failures set it to the
                // select-dates message.
                NotifyPropertyChanged("WeeklyErrorMessage");
            }
        }
        #endregion

        #region Reset
        /// <summary>
        /// Reset Weekly Schedule Tab
        /// </summary>
        public DelegateCommand ResetWeeklyCommand
        {
            get
            {
                // The command is created once and cached in the field. The lambda ignores its
                // parameter.
                return this._resetWeekly ??
                    (this._resetWeekly = new DelegateCommand(e =>
                    {
                        ResetWeekly();
                    }));
            }
        }
        #endregion
        #endregion

        #region Monthly

        #region Start
        /// <summary>
        /// Schedule Start Hour
        /// </summary>
        public int MonthlyHourStart
        {
            get => _monthlyHourStart;
            set
            {
                _monthlyHourStart = value;

                NotifyPropertyChanged("MonthlyHourStart");

                // Monthly time setters rebuild both monthly sides from the current option values.
                BuildCronExpression_Monthly();
            }
        }

        /// <summary>
        /// Schedule Start Minutes
        /// </summary>
        public int MonthlyMinuteStart
        {
            get => _monthlyMinuteStart;
            set
            {
                _monthlyMinuteStart = value;

                NotifyPropertyChanged("MonthlyMinuteStart");

                BuildCronExpression_Monthly();
            }
        }
        #endregion

        #region End
        /// <summary>
        /// Schedule Ending Hour
        /// </summary>
        public int MonthlyHourEnd
        {
            get => _monthlyHourEnd;
            set
            {
                _monthlyHourEnd = value;

                NotifyPropertyChanged("MonthlyHourEnd");

                BuildCronExpression_Monthly();
            }
        }

        /// <summary>
        /// Schedule Ending Minutes
        /// </summary>
        public int MonthlyMinuteEnd
        {
            get => _monthlyMinuteEnd;
            set
            {
                _monthlyMinuteEnd = value;

                NotifyPropertyChanged("MonthlyMinuteEnd");

                BuildCronExpression_Monthly();
            }
        }
        #endregion

        /// <summary>
        /// Schedule START [JOUR (nDays) DE CHAQUE (nMonths) MOIS]
        /// </summary>
        public int MonthlyDayX_Start
        {
            get => _monthlyDayX_Start;
            set
            {
                _monthlyDayX_Start = value;

                NotifyPropertyChanged("MonthlyDayX_Start");

                // A positive day also selects the day-X option through the field, so the rebuild
                // below already sees it. For example, entering 15 while the Nth-weekday option is
                // on sets the day-X flag as well, and the build then uses day-X, because it tests
                // that flag first.
                if (!_monthlyDayXOfEveryXMonth_StartIsChecked && value > 0)
                {
                    _monthlyDayXOfEveryXMonth_StartIsChecked = true;

                    NotifyPropertyChanged("MonthlyDayXOfEveryXMonth_StartIsChecked");
                }

                BuildCronExpression_Monthly();
            }
        }

        /// <summary>
        /// Schedule START [Jour (nDays) DE CHAQUE (nMonths) MOIS]
        /// </summary>
        public int MonthlyEveryXMonth_Start
        {
            get => _monthlyEveryXMonth_Start;
            set
            {
                _monthlyEveryXMonth_Start = value;

                NotifyPropertyChanged("MonthlyEveryXMonth_Start");

                // The month interval shares the day-X flag, so a positive value in either of the
                // two fields selects that option.
                if (!_monthlyDayXOfEveryXMonth_StartIsChecked && value > 0)
                {
                    _monthlyDayXOfEveryXMonth_StartIsChecked = true;

                    NotifyPropertyChanged("MonthlyDayXOfEveryXMonth_StartIsChecked");
                }

                BuildCronExpression_Monthly();
            }
        }

        /// <summary>
        /// Schedule START [LE [TH (nMonth)] [DAY (nDays) DE CHAQUE (nMonths) MOIS]
        /// </summary>
        public int MonthlyTheX_Start
        {
            get => _monthlyTheX_Start;
            set
            {
                _monthlyTheX_Start = value;

                NotifyPropertyChanged("MonthlyTheX_Start");

                // Any positive X, Y or Z value selects the Nth-weekday option. The option takes
                // effect in the build only while the day-X flag is off, since that flag is tested
                // first.
                if (!_monthlyTheXYOfEveryZMonth_StartIsChecked && value > 0)
                {
                    _monthlyTheXYOfEveryZMonth_StartIsChecked = true;

                    NotifyPropertyChanged("MonthlyTheXYOfEveryZMonth_StartIsChecked");
                }

                BuildCronExpression_Monthly();
            }
        }

        /// <summary>
        /// Schedule START [LE [TH (nMonth)] [DAY (nDays) DE CHAQUE (nMonths) MOIS]
        /// </summary>
        public int MonthlyDayY_Start
        {
            get => _monthlyDayY_Start;
            set
            {
                _monthlyDayY_Start = value;

                NotifyPropertyChanged("MonthlyDayY_Start");

                // Y is the weekday index, which the build lowers by one before handing it to the
                // helper. Zero leaves the option flag unchanged.
                if (!_monthlyTheXYOfEveryZMonth_StartIsChecked && value > 0)
                {
                    _monthlyTheXYOfEveryZMonth_StartIsChecked = true;

                    NotifyPropertyChanged("MonthlyTheXYOfEveryZMonth_StartIsChecked");
                }

                BuildCronExpression_Monthly();
            }
        }

        /// <summary>
        /// Schedule START [LE [TH (nMonth)] [DAY (nDays) DE CHAQUE (nMonths) MOIS]
        /// </summary>
        public int MonthlyEveryZMonth_Start
        {
            get => _monthlyEveryZMonth_Start;
            set
            {
                _monthlyEveryZMonth_Start = value;

                NotifyPropertyChanged("MonthlyEveryZMonth_Start");

                // Z is the month interval given to the helper in the Nth-weekday branch.
                if (!_monthlyTheXYOfEveryZMonth_StartIsChecked && value > 0)
                {
                    _monthlyTheXYOfEveryZMonth_StartIsChecked = true;

                    NotifyPropertyChanged("MonthlyTheXYOfEveryZMonth_StartIsChecked");
                }

                BuildCronExpression_Monthly();
            }
        }

        /// <summary>
        /// Schedule End [Jour (nDays) DE CHAQUE (nMonths) MOIS]
        /// </summary>
        public int MonthlyDayX_End
        {
            get => _monthlyDayX_End;
            set
            {
                _monthlyDayX_End = value;

                NotifyPropertyChanged("MonthlyDayX_End");

                // End-side values select their options in the same way as the start-side ones,
                // through the field and with one notification.
                if (!_monthlyDayXOfEveryXMonth_EndIsChecked && value > 0)
                {
                    _monthlyDayXOfEveryXMonth_EndIsChecked = true;

                    NotifyPropertyChanged("MonthlyDayXOfEveryXMonth_EndIsChecked");
                }

                BuildCronExpression_Monthly();
            }
        }

        /// <summary>
        /// Schedule End [Jour (nDays) DE CHAQUE (nMonths) MOIS]
        /// </summary>
        public int MonthlyEveryXMonth_End
        {
            get => _monthlyEveryXMonth_End;
            set
            {
                _monthlyEveryXMonth_End = value;

                NotifyPropertyChanged("MonthlyEveryXMonth_End");

                if (!_monthlyDayXOfEveryXMonth_EndIsChecked && value > 0)
                {
                    _monthlyDayXOfEveryXMonth_EndIsChecked = true;

                    NotifyPropertyChanged("MonthlyDayXOfEveryXMonth_EndIsChecked");
                }

                BuildCronExpression_Monthly();
            }
        }

        /// <summary>
        /// Schedule End [LE [TH (nMonth)] [DAY (nDays) DE CHAQUE (nMonths) MOIS]
        /// </summary>
        public int MonthlyTheX_End
        {
            get => _monthlyTheX_End;
            set
            {
                _monthlyTheX_End = value;

                NotifyPropertyChanged("MonthlyTheX_End");

                // Positive X, Y or Z on the end side selects the end's Nth-weekday option, which
                // the build still ignores while the end's day-X flag is on.
                if (!_monthlyTheXYOfEveryZMonth_EndIsChecked && value > 0)
                {
                    _monthlyTheXYOfEveryZMonth_EndIsChecked = true;

                    NotifyPropertyChanged("MonthlyTheXYOfEveryZMonth_EndIsChecked");
                }

                BuildCronExpression_Monthly();
            }
        }

        /// <summary>
        /// Schedule End [LE [TH (nMonth)] [DAY (nDays) DE CHAQUE (nMonths) MOIS]
        /// </summary>
        public int MonthlyDayY_End
        {
            get => _monthlyDayY_End;
            set
            {
                _monthlyDayY_End = value;

                NotifyPropertyChanged("MonthlyDayY_End");

                if (!_monthlyTheXYOfEveryZMonth_EndIsChecked && value > 0)
                {
                    _monthlyTheXYOfEveryZMonth_EndIsChecked = true;

                    NotifyPropertyChanged("MonthlyTheXYOfEveryZMonth_EndIsChecked");
                }

                BuildCronExpression_Monthly();
            }
        }

        /// <summary>
        /// Schedule End [LE [TH (nMonth)] [DAY (nDays) DE CHAQUE (nMonths) MOIS]
        /// </summary>
        public int MonthlyEveryZMonth_End
        {
            get => _monthlyEveryZMonth_End;
            set
            {
                _monthlyEveryZMonth_End = value;

                NotifyPropertyChanged("MonthlyEveryZMonth_End");

                if (!_monthlyTheXYOfEveryZMonth_EndIsChecked && value > 0)
                {
                    _monthlyTheXYOfEveryZMonth_EndIsChecked = true;

                    NotifyPropertyChanged("MonthlyTheXYOfEveryZMonth_EndIsChecked");
                }

                BuildCronExpression_Monthly();
            }
        }

        #region Checked
        /// <summary>
        /// Schedule START [AUCUN]
        /// </summary>
        public bool MonthlyNone_StartIsChecked
        {
            get => _monthlyNone_StartIsChecked;
            set
            {
                _monthlyNone_StartIsChecked = value;

                NotifyPropertyChanged("MonthlyNone_StartIsChecked");

                // None on either side makes the monthly build stop at once with the not-defined
                // preview.
                BuildCronExpression_Monthly();
            }
        }

        /// <summary>
        /// Schedule START [JOUR X DE CHAQUE Y MOIS]
        /// </summary>
        public bool MonthlyDayXOfEveryXMonth_StartIsChecked
        {
            get => _monthlyDayXOfEveryXMonth_StartIsChecked;
            set
            {
                _monthlyDayXOfEveryXMonth_StartIsChecked = value;

                NotifyPropertyChanged("MonthlyDayXOfEveryXMonth_StartIsChecked");

                // This is the only monthly start flag that the build reads after the None check.
                BuildCronExpression_Monthly();
            }
        }

        /// <summary>
        /// Schedule START [LE [TH X] [DAY Y DE CHAQUE Z MOIS]
        /// </summary>
        public bool MonthlyTheXYOfEveryZMonth_StartIsChecked
        {
            get => _monthlyTheXYOfEveryZMonth_StartIsChecked;
            set
            {
                _monthlyTheXYOfEveryZMonth_StartIsChecked = value;

                NotifyPropertyChanged("MonthlyTheXYOfEveryZMonth_StartIsChecked");

                // The build never reads this flag. A start side past the None check without the
                // day-X flag is built as Nth weekday regardless of this value.
                BuildCronExpression_Monthly();
            }
        }

        /// <summary>
        /// Schedule END [AUCUN]
        /// </summary>
        public bool MonthlyNone_EndIsChecked
        {
            get => _monthlyNone_EndIsChecked;
            set
            {
                _monthlyNone_EndIsChecked = value;

                NotifyPropertyChanged("MonthlyNone_EndIsChecked");

                // None on the end side stops the monthly build just as None on the start side
                // does.
                BuildCronExpression_Monthly();
            }
        }

        /// <summary>
        /// Schedule END [JOUR X DE CHAQUE Y MOIS]
        /// </summary>
        public bool MonthlyDayXOfEveryXMonth_EndIsChecked
        {
            get => _monthlyDayXOfEveryXMonth_EndIsChecked;
            set
            {
                _monthlyDayXOfEveryXMonth_EndIsChecked = value;

                NotifyPropertyChanged("MonthlyDayXOfEveryXMonth_EndIsChecked");

                BuildCronExpression_Monthly();
            }
        }

        /// <summary>
        /// Schedule END [LE [TH X] [DAY Y DE CHAQUE Z MOIS]
        /// </summary>
        public bool MonthlyTheXYOfEveryZMonth_EndIsChecked
        {
            get => _monthlyTheXYOfEveryZMonth_EndIsChecked;
            set
            {
                _monthlyTheXYOfEveryZMonth_EndIsChecked = value;

                NotifyPropertyChanged("MonthlyTheXYOfEveryZMonth_EndIsChecked");

                // As on the start side, the build decides by the day-X flag alone.
                BuildCronExpression_Monthly();
            }
        }
        #endregion

        #region Error Message
        /// <summary>
        /// Cron expression error detected during verification
        /// </summary>
        public string MonthlyErrorMessage
        {
            get => _monthlyErrorMessage;
            set
            {
                _monthlyErrorMessage = value;

                // The monthly build clears this value first. Most failures put the exception's own
                // message here.
                NotifyPropertyChanged("MonthlyErrorMessage");
            }
        }
        #endregion

        #region Reset
        /// <summary>
        /// Reset Monthly Schedule Tab
        /// </summary>
        public DelegateCommand ResetMonthlyCommand
        {
            get
            {
                // The command is created once and cached in the field. The lambda ignores its
                // parameter.
                return this._resetMonthly ??
                    (this._resetMonthly = new DelegateCommand(e =>
                    {
                        ResetMonthly();
                    }));
            }
        }
        #endregion
        #endregion

        #region Cron Expressions
        /// <summary>
        /// Activate / Deactivate Save button
        /// </summary>
        public bool CanSaveSchedule
        {
            get => _canSaveSchedule;
            set
            {
                _canSaveSchedule = value;

                // The change is notified so that a bound control can follow it. SaveSchedule reads
                // only the preview and the two expressions.
                NotifyPropertyChanged("CanSaveSchedule");
            }
        }


        /// <summary>
        /// Human Readable schedule expression
        /// </summary>
        public string SchedulePreview
        {
            get => _schedulePreview;
            set
            {
                _schedulePreview = value;

                // Whatever the last build or the edit constructor left here is the text that
                // SaveSchedule stores with the schedule.
                NotifyPropertyChanged("SchedulePreview");
            }
        }

        /// <summary>
        /// Save the schedule
        /// </summary>
        public DelegateCommand SaveScheduleCommand
        {
            get
            {
                // SaveSchedule is passed as the command's action directly, and the command is
                // created on the first read.
                return this._saveScheduleCommand ??
                    (this._saveScheduleCommand = new DelegateCommand(SaveSchedule));
            }
        }
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for a New ScheduleViewModel
        /// </summary>
        public ScheduleEditorViewModel(string dbCode)
        {
            _dbCode = dbCode;

            // Building the daily tab at once turns saving off and shows the not-defined preview,
            // because both daily None flags start true.
            BuildCronExpression_Daily();
        }


        /// <summary>
        /// Constructor for a Modification ScheduleViewModel
        /// </summary>
        public ScheduleEditorViewModel(ScheduleViewModel schedule)
        {
            // The schedule passed in is marked for update and linked to its own hash code before
            // any parsing, so these changes stay on it even if parsing then fails.
            schedule.CUD = ScheduleCUD.UPDATE;
            schedule.LinkedHashCode = schedule.SelfHashCode;

            // The expressions are copied first, because the parse methods read them from these
            // fields.
            _startCronExpression = schedule.CronExpressionStart;
            _endCronExpression = schedule.CronExpressionEnd;
            _schedule = schedule;

            InitializeSchedule();

            // Parsing a monthly expression switches the tab through CurrentScheduleTab, whose
            // rebuild rewrites the preview. The stored schedule text is therefore put back only
            // after parsing.
            SchedulePreview = _schedule.ScheduleText;
        }
        #endregion

        #region Methods Override
        protected override void ExecuteCancelCommand(object parameter)
        {
            // Clearing the delegate first leaves SaveSchedule with nothing to call for a new
            // schedule once the editor has been cancelled.
            AddSchedule = null;
            base.ExecuteCancelCommand(parameter);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Initialize the values 
        /// </summary>
        private void InitializeSchedule()
        {
            try
            {
                // The start is parsed before the end. An exception in either is shown in a message
                // box and stops parsing at that point, leaving any fields already set in place.
                Parse_StartCronExpression();
                Parse_EndCronExpression();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reset the values of the Daily tab
        /// </summary>
        private void ResetDaily()
        {
            // The None flags are set first, so each setter call below rebuilds only as far as the
            // None check. The chained assignment runs right to left and ends with
            // DailyEveryNDaysStart; zero does not auto-select any option.
            DailyNone_StartIsChecked = DailyNone_EndIsChecked = true;

            DailyEveryNDaysStart = DailyEveryNDaysEnd
                = DailyHourStart = DailyHourEnd = DailyMinuteStart = DailyMinuteEnd = 0;

            // One more build runs on the fully reset state; it stops at the None check with the
            // not-defined preview and saving off.
            BuildCronExpression_Daily();
        }

        /// <summary>
        /// Reset the values of the Weekly tab
        /// </summary>
        private void ResetWeekly()
        {
            // Each assignment in the chain rebuilds, so intermediate builds may briefly set an
            // error or a preview. Once every day is false, the weekly build returns at its
            // all-days check.
            WeeklyStart_Monday = WeeklyStart_Tuesday = WeeklyStart_Wednesday = WeeklyStart_Thursday =
                WeeklyStart_Friday = WeeklyStart_Saturday = WeeklyStart_Sunday =
                WeeklyEnd_Monday = WeeklyEnd_Tuesday = WeeklyEnd_Wednesday = WeeklyEnd_Thursday =
                WeeklyEnd_Friday = WeeklyEnd_Saturday = WeeklyEnd_Sunday = false;

            // The times are reset after the days, so these rebuilds all stop at the all-days
            // check.
            WeeklyHourStart = WeeklyHourEnd = WeeklyMinuteStart = WeeklyMinuteEnd = 0;

            // The final build shows the not-defined preview and leaves saving off.
            BuildCronExpression_Weekly();
        }

        /// <summary>
        /// Reset the values of the Monthly tab
        /// </summary>
        private void ResetMonthly()
        {
            // The None flags go first, so each of the many setter calls below stops at the None
            // check instead of calling Quartz with zero values.
            MonthlyNone_StartIsChecked = MonthlyNone_EndIsChecked = true;

            MonthlyDayX_Start = MonthlyEveryXMonth_Start = MonthlyTheX_Start =
                MonthlyDayY_Start = MonthlyEveryZMonth_Start =
                MonthlyDayX_End = MonthlyEveryXMonth_End = MonthlyTheX_End =
                MonthlyDayY_End = MonthlyEveryZMonth_End =
                MonthlyHourStart = MonthlyHourEnd = MonthlyMinuteStart = MonthlyMinuteEnd = 0;

            // The final build ends at the None check like the intermediate ones.
            BuildCronExpression_Monthly();
        }

        /// <summary>
        /// Generate the Daily Cron Expressions
        /// </summary>
        private void BuildCronExpression_Daily()
        {
            // Error, saving and preview are reset before anything else, so every return below
            // leaves saving disabled; only the last line turns it back on.
            DailyErrorMessage = string.Empty;
            CanSaveSchedule = false;
            SchedulePreview = string.Empty;

            // Either side on None ends the build here, and the shared expressions keep whatever an
            // earlier build left in them.
            if (_dailyNone_StartIsChecked || _dailyNone_EndIsChecked)
            {
                SchedulePreview = _ScheduleNotDefinedMessage;
                return;
            }

            /// [OPTION END] EVERY (nDays) DAYS ==> Start DaysNumber > End DaysNumber
            if (_dailyEveryNDays_StartIsChecked && _dailyEveryNDays_EndIsChecked && _dailyEveryNDaysEnd < _dailyEveryNDaysStart)
            {
                // Example: a start every 7 days and an end every 3 days gives 3 < 7 and this
                // message, with the end value first in the format; equal intervals pass. The check
                // runs only when both sides use the every-N-days option.
                DailyErrorMessage = string.Format(LanguageManager.GetLanguageString("KeyDateGreaterThan"),
                    _dailyEveryNDaysEnd.ToString(), _dailyEveryNDaysStart.ToString());
                return;
            }

            // One trigger variable is reused for both sides, and each CronExpressionString is read
            // right after its Build.
            CronTriggerImpl dailyCronExpressionCts = null;

            // Monday to Friday, used for either side whose every-N-days option is off.
            DayOfWeek[] weekdays = new DayOfWeek[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday };

            #region Start Schedule
            if (_dailyEveryNDays_StartIsChecked)
            {
                /// Build CRON expression START with first option ==> DAILY - EVERY (nDays) days at {HH:MM}
                /// 
                /// Ex: 20:30 ==> summay = '30 20 1/1 * ?'
                /// 
                try
                {
                    // Quartz throws for an hour or minute out of range; the exception text is
                    // replaced by the generic select-dates message.
                    dailyCronExpressionCts = CronScheduleBuilder.DailyAtHourAndMinute(_dailyHourStart, _dailyMinuteStart).Build() as CronTriggerImpl;
                }
                catch (Exception)
                {
                    DailyErrorMessage = _SelectDatesMessage;
                    return;
                }
                _startCronExpression = dailyCronExpressionCts.CronExpressionString;

                try
                {
                    // The helper applies the day interval to the expression, and any exception it
                    // raises is shown with its own message.
                    _startCronExpression = Common.CustomizeDailyCronExpression(_startCronExpression, _dailyEveryNDaysStart);
                }
                catch (Exception ex)
                {
                    DailyErrorMessage = ex.Message;
                    return;
                }
            }
            else
            {
                /// Build CRON expression START with second option ==> DAILY - EVERY WEEKDAY 
                /// 
                /// Ex: 20:30 ==> summay = '30 20 ? * 2,3,4,5,6'
                /// 
                try
                {
                    // This branch is reached when the start side is past the None check without
                    // every-N-days, whatever the weekday flag holds.
                    dailyCronExpressionCts = CronScheduleBuilder.AtHourAndMinuteOnGivenDaysOfWeek(_dailyHourStart, _dailyMinuteStart, weekdays).Build() as CronTriggerImpl;
                }
                catch (Exception)
                {
                    DailyErrorMessage = _SelectDatesMessage;
                    return;
                }
                // Unlike the interval call, this helper call has no try block, so an exception
                // from it propagates to whichever setter triggered the build.
                _startCronExpression = Common.CustomizeDailyCronExpression(dailyCronExpressionCts.CronExpressionString);
            }
            #endregion

            #region End Schedule
            // The end side reads its flag through the property, which returns the same field the
            // start side reads directly for its own flag.
            if (DailyEveryNDays_EndIsChecked)
            {
                /// Build CRON expression END with first option ==> DAILY - EVERY (nDays) days at {HH:MM}
                /// 
                /// Ex: 8:00 ==> summay = '00 08 */7 * ?'
                /// 
                try
                {
                    // The end time is validated by Quartz in the same way as the start time.
                    dailyCronExpressionCts = CronScheduleBuilder.DailyAtHourAndMinute(_dailyHourEnd, _dailyMinuteEnd).Build() as CronTriggerImpl;
                }
                catch (Exception)
                {
                    DailyErrorMessage = _SelectDatesMessage;
                    return;
                }
                _endCronExpression = dailyCronExpressionCts.CronExpressionString;

                try
                {
                    // The end interval is applied by the same helper used for the start side.
                    _endCronExpression = Common.CustomizeDailyCronExpression(_endCronExpression, _dailyEveryNDaysEnd);
                }
                catch (Exception ex)
                {
                    DailyErrorMessage = ex.Message;
                    return;
                }
            }
            else
            {
                /// Build CRON expression END with second option ==> DAILY - EVERY WEEKDAY 
                /// 
                /// Ex: 20:30 ==> summay = '30 20 ? * 2,3,4,5,6'
                /// 
                try
                {
                    // The end side uses the same Monday-to-Friday array as the start side.
                    dailyCronExpressionCts = CronScheduleBuilder.AtHourAndMinuteOnGivenDaysOfWeek(_dailyHourEnd, _dailyMinuteEnd, weekdays).Build() as CronTriggerImpl;
                }
                catch (Exception)
                {
                    DailyErrorMessage = _SelectDatesMessage;
                    return;
                }
                _endCronExpression = Common.CustomizeDailyCronExpression(dailyCronExpressionCts.CronExpressionString);
            }
            #endregion

            // Each expression is described separately by ExpressionDescriptor, and the helper
            // combines the two descriptions into the preview text.
            SchedulePreview = Common.HumanReadableText(ExpressionDescriptor.GetDescription(_startCronExpression),
                ExpressionDescriptor.GetDescription(_endCronExpression));

            // This line is reached only when both sides were built without an early return.
            CanSaveSchedule = true;
        }

        /// <summary>
        /// Generate the Weekly Cron Expressions
        /// </summary>
        private void BuildCronExpression_Weekly()
        {
            WeeklyErrorMessage = string.Empty;
            CanSaveSchedule = false;
            SchedulePreview = string.Empty;

            // The build returns early only when no day is set on either side. If just one side has
            // days, the other side reaches Quartz with an empty list, which Quartz rejects, so the
            // select-dates message is shown.
            if (!WeeklyStart_Monday && !WeeklyStart_Tuesday && !WeeklyStart_Wednesday && !WeeklyStart_Thursday
                && !WeeklyStart_Friday && !WeeklyStart_Saturday && !WeeklyStart_Sunday
                && !WeeklyEnd_Monday && !WeeklyEnd_Tuesday && !WeeklyEnd_Wednesday && !WeeklyEnd_Thursday
                && !WeeklyEnd_Friday && !WeeklyEnd_Saturday && !WeeklyEnd_Sunday)
            {
                SchedulePreview = _ScheduleNotDefinedMessage;
                return;
            }

            CronTriggerImpl weeklyCronExpressionCts = null;

            // One list is filled for the start, copied to an array, then cleared and refilled for
            // the end.
            List<DayOfWeek> weekdays = new List<DayOfWeek>();

            #region Start Schedule
            /// Build CRON expression START
            /// 
            /// Ex: Days ==> MON,TUE,WED | 17:20 ==> summary = 20 17 ? * 2,3,4
            /// 
            if (WeeklyStart_Monday) { weekdays.Add(EVVOTIACronExpression.DayOfWeek_Monday); }
            if (WeeklyStart_Tuesday) { weekdays.Add(EVVOTIACronExpression.DayOfWeek_Tuesday); }
            if (WeeklyStart_Wednesday) { weekdays.Add(EVVOTIACronExpression.DayOfWeek_Wednesday); }
            if (WeeklyStart_Thursday) { weekdays.Add(EVVOTIACronExpression.DayOfWeek_Thursday); }
            if (WeeklyStart_Friday) { weekdays.Add(EVVOTIACronExpression.DayOfWeek_Friday); }
            if (WeeklyStart_Saturday) { weekdays.Add(EVVOTIACronExpression.DayOfWeek_Saturday); }
            if (WeeklyStart_Sunday) { weekdays.Add(EVVOTIACronExpression.DayOfWeek_Sunday); }
            // Days are added in Monday-to-Sunday order, whatever order they were ticked in.
            DayOfWeek[] dayCycle = weekdays.ToArray();

            try
            {
                // Quartz throws for an empty day array or an out-of-range time; either case
                // becomes the select-dates message.
                weeklyCronExpressionCts = CronScheduleBuilder.AtHourAndMinuteOnGivenDaysOfWeek(_weeklyHourStart, _weeklyMinuteStart, dayCycle).Build() as CronTriggerImpl;
            }
            catch (Exception)
            {
                WeeklyErrorMessage = _SelectDatesMessage;
                return;
            }
            // The same day array goes to Quartz and to the helper. This call has no try block
            // around it.
            _startCronExpression = Common.CustomizeWeeklyCronExpression(weeklyCronExpressionCts.CronExpressionString, dayCycle);
            #endregion

            #region End Schedule
            /// Build CRON expression END
            /// 
            /// Ex: Days ==> MON,TUE,WED | 17:20 ==> summary = 20 17 ? * 2,3,4
            /// 
            weekdays.Clear();
            // The list was cleared just above, so the end days start from empty and share nothing
            // with the start days.
            if (WeeklyEnd_Monday) { weekdays.Add(EVVOTIACronExpression.DayOfWeek_Monday); }
            if (WeeklyEnd_Tuesday) { weekdays.Add(EVVOTIACronExpression.DayOfWeek_Tuesday); }
            if (WeeklyEnd_Wednesday) { weekdays.Add(EVVOTIACronExpression.DayOfWeek_Wednesday); }
            if (WeeklyEnd_Thursday) { weekdays.Add(EVVOTIACronExpression.DayOfWeek_Thursday); }
            if (WeeklyEnd_Friday) { weekdays.Add(EVVOTIACronExpression.DayOfWeek_Friday); }
            if (WeeklyEnd_Saturday) { weekdays.Add(EVVOTIACronExpression.DayOfWeek_Saturday); }
            if (WeeklyEnd_Sunday) { weekdays.Add(EVVOTIACronExpression.DayOfWeek_Sunday); }
            dayCycle = weekdays.ToArray();

            try
            {
                // The end time and days are validated exactly as the start ones are.
                weeklyCronExpressionCts = CronScheduleBuilder.AtHourAndMinuteOnGivenDaysOfWeek(_weeklyHourEnd, _weeklyMinuteEnd, dayCycle).Build() as CronTriggerImpl;
            }
            catch (Exception)
            {
                WeeklyErrorMessage = _SelectDatesMessage;
                return;
            }
            // The end expression is customised with the end-side array, which replaced the start
            // array in dayCycle.
            _endCronExpression = Common.CustomizeWeeklyCronExpression(weeklyCronExpressionCts.CronExpressionString, dayCycle);
            #endregion

            // The preview combines the two descriptions in the same way as the daily build.
            SchedulePreview = Common.HumanReadableText(ExpressionDescriptor.GetDescription(_startCronExpression),
                ExpressionDescriptor.GetDescription(_endCronExpression));

            // Saving is enabled only after both weekly expressions were built.
            CanSaveSchedule = true;
        }

        /// <summary>
        /// Generate the Monthly Cron Expressions
        /// </summary>
        private void BuildCronExpression_Monthly()
        {
            // The same reset as the other builds, so any early return leaves saving off.
            MonthlyErrorMessage = string.Empty;
            CanSaveSchedule = false;
            SchedulePreview = string.Empty;

            // Either monthly side on None stops the build with the not-defined preview.
            if (_monthlyNone_StartIsChecked || _monthlyNone_EndIsChecked)
            {
                SchedulePreview = _ScheduleNotDefinedMessage;
                return;
            }

            // One trigger variable is reused for both sides.
            CronTriggerImpl monthlyCronExpressionCts = null;

            #region Start Schedule
            if (MonthlyDayXOfEveryXMonth_StartIsChecked)
            {
                /// Build CRON expression START with first option ==> MonthlyOnDayAndHourAndMinute(days * months)
                /// 
                /// Ex: 1 mai 14:25 --> DayOfMonth => 1 | Months => 5
                ///     summary = '25 14 1 */5 ?'
                /// 
                try
                {
                    // Quartz throws for a day outside 1 to 31 or an invalid time; unlike the daily
                    // and weekly builds, its own message is shown here.
                    monthlyCronExpressionCts = CronScheduleBuilder.MonthlyOnDayAndHourAndMinute(_monthlyDayX_Start,
                        _monthlyHourStart, _monthlyMinuteStart).Build() as CronTriggerImpl;
                }
                catch (Exception ex)
                {
                    MonthlyErrorMessage = ex.Message;
                    return;
                }
                try
                {
                    // The helper applies the month interval to the Quartz expression, and its
                    // exception message is shown on failure.
                    _startCronExpression = Common.CustomizeMonthlyCronExpression(monthlyCronExpressionCts.CronExpressionString, _monthlyEveryXMonth_Start);
                }
                catch (Exception ex)
                {
                    MonthlyErrorMessage = ex.Message;
                    return;
                }
            }
            else
            {
                /// Build CRON expression START with second option ==> MonthlyOnDayAndHourAndMinute(Nth days of the month)
                /// 
                /// Ex: Nth days==> 1 Nth month==> 5 | 14:25 ==> 25 14 1/1 ? 5L
                try
                {
                    // A fixed day of 1 is used here, since the ordinal and weekday are handed to
                    // the helper below.
                    monthlyCronExpressionCts = CronScheduleBuilder.MonthlyOnDayAndHourAndMinute(1,
                        _monthlyHourStart, _monthlyMinuteStart).Build() as CronTriggerImpl;
                }
                catch (Exception ex)
                {
                    MonthlyErrorMessage = ex.Message;
                    return;
                }
                try
                {
                    // The weekday is passed minus one, as a DayOfWeek (Sunday 0), which the helper
                    // writes plus one. A _monthlyDayY_Start of 0 gives -1, which the helper refuses.
                    _startCronExpression = Common.CustomizeMonthlyCronExpression(monthlyCronExpressionCts.CronExpressionString,
                        _monthlyEveryZMonth_Start, _monthlyTheX_Start, (_monthlyDayY_Start - 1));
                }
                catch (Exception ex)
                {
                    MonthlyErrorMessage = ex.Message;
                    return;
                }
            }
            #endregion

            #region End Schedule
            // The end side is chosen by its own day-X flag and is independent of the option chosen
            // for the start.
            if (MonthlyDayXOfEveryXMonth_EndIsChecked)
            {
                /// Build CRON expression END with first option ==> MonthlyOnDayAndHourAndMinute(days * months)
                /// 
                /// Ex: 1 mai 14:25 --> DayOfMonth => 1 | Months => 5
                ///     summary = '25 14 1 */5 ?'
                /// 
                try
                {
                    // The end day and time are validated by Quartz as on the start side.
                    monthlyCronExpressionCts = CronScheduleBuilder.MonthlyOnDayAndHourAndMinute(_monthlyDayX_End,
                        _monthlyHourEnd, _monthlyMinuteEnd).Build() as CronTriggerImpl;
                }
                catch (Exception ex)
                {
                    MonthlyErrorMessage = ex.Message;
                    return;
                }
                try
                {
                    // The end month interval is applied by the same helper overload used for the
                    // start side.
                    _endCronExpression = Common.CustomizeMonthlyCronExpression(monthlyCronExpressionCts.CronExpressionString, _monthlyEveryXMonth_End);
                }
                catch (Exception ex)
                {
                    MonthlyErrorMessage = ex.Message;
                    return;
                }
            }
            else
            {
                /// Build CRON expression END with second option ==> MonthlyOnDayAndHourAndMinute(Nth days of the month)
                /// 
                /// Ex: Nth days==> 1 Nth month==> 5 | 14:25 ==> 25 14 1/1 ? 5L
                try
                {
                    // A fixed day of 1 again, with the end's time.
                    monthlyCronExpressionCts = CronScheduleBuilder.MonthlyOnDayAndHourAndMinute(1,
                        _monthlyHourEnd, _monthlyMinuteEnd).Build() as CronTriggerImpl;
                }
                catch (Exception ex)
                {
                    MonthlyErrorMessage = ex.Message;
                    return;
                }
                try
                {
                    // The weekday is lowered by one as on the start side, here with the end-side
                    // values.
                    _endCronExpression = Common.CustomizeMonthlyCronExpression(monthlyCronExpressionCts.CronExpressionString,
                        _monthlyEveryZMonth_End, _monthlyTheX_End, (_monthlyDayY_End - 1));
                }
                catch (Exception ex)
                {
                    MonthlyErrorMessage = ex.Message;
                    return;
                }
            }
            #endregion

            // Both descriptions are combined into the preview only after both monthly expressions
            // exist.
            SchedulePreview = Common.HumanReadableText(ExpressionDescriptor.GetDescription(_startCronExpression),
                ExpressionDescriptor.GetDescription(_endCronExpression));

            // Saving is enabled only when both monthly sides built without error.
            CanSaveSchedule = true;
        }

        /// <summary>
        /// Read the start expression of the schedule and update the display
        /// </summary>
        private void Parse_StartCronExpression()
        {
            // EVVOTIACronExpression parses the stored start expression, and its field sets are
            // read below by position.
            EVVOTIACronExpression cron = new EVVOTIACronExpression(_startCronExpression);

            // Only the first hour and minute are used, so each expression is read as firing at one
            // time of day.
            int hour = cron.Hours.ElementAt(0);
            int minute = cron.Minutes.ElementAt(0);

            // A months set with fewer than 13 entries is treated as monthly; any other count goes
            // on to the daily and weekly checks.
            if (cron.Months.Count() < 13) /// Monthly
            {
                // Setting the tab through the property runs a monthly build before the fields
                // below are set. With the monthly None flags still at their defaults, that build
                // stops at the None check.
                CurrentScheduleTab = 2;

                _monthlyHourStart = hour;
                _monthlyMinuteStart = minute;

                // A day-of-month value equal to NoSpecificValue marks the Nth-weekday form; any
                // other value is read as the day-X form.
                if (NoSpecificValue == cron.DaysOfMonth.ElementAt(0)) /// Ex: LE TH 1 DE CHAQUE 1 MOIS
                {
                    // Flags and values are written to the fields directly, so no notification or
                    // rebuild runs for them.
                    _monthlyTheXYOfEveryZMonth_StartIsChecked = true;

                    // The weekday's cron number (Sunday 1) is the index of its item in the combo
                    // box. The builder passes _monthlyDayY_Start - 1, the DayOfWeek the helper
                    // writes back plus one. For example, a stored weekday of 2 shows as 2 (Monday).
                    _monthlyTheX_Start = cron.NthdayOfWeek;
                    _monthlyDayY_Start = cron.DaysOfWeek.First();

                    // A single month gives an interval of 12. Otherwise the interval is the gap
                    // between the first two months; for example, months 1, 4, 7, 10 give 3.
                    if (cron.Months.Count() == 1) { _monthlyEveryZMonth_Start = 12; }
                    else { _monthlyEveryZMonth_Start = cron.Months.ElementAt(1) - cron.Months.ElementAt(0); }
                }
                else
                {
                    _monthlyDayXOfEveryXMonth_StartIsChecked = true;

                    // The day-X value is the first day of month in the parsed set.
                    _monthlyDayX_Start = cron.DaysOfMonth.First();

                    // The same month-interval rule applies to the day-X form.
                    if (cron.Months.Count() == 1) { _monthlyEveryXMonth_Start = 12; }
                    else { _monthlyEveryXMonth_Start = cron.Months.ElementAt(1) - cron.Months.ElementAt(0); }
                }
            }
            else /// Daily or Weekly
            {
                // A day-of-week value equal to NoSpecificValue marks the every-N-days daily form.
                if (NoSpecificValue == cron.DaysOfWeek.ElementAt(0)) /// Daily one every days
                {
                    _currentScheduleTab = 0;

                    _dailyHourStart = hour;
                    _dailyMinuteStart = minute;

                    _dailyEveryNDays_StartIsChecked = true;
                    // The interval is the gap between the first two days of month; for example,
                    // days 1, 8, 15 give 7. Fewer than two entries makes ElementAt throw, which
                    // InitializeSchedule reports.
                    _dailyEveryNDaysStart = cron.DaysOfMonth.ElementAt(1) - cron.DaysOfMonth.ElementAt(0);
                }
                else /// Daily working days or Weekly
                {
                    // If neither day field holds NoSpecificValue, no tab field is set for the
                    // start side.
                    if (NoSpecificValue == cron.DaysOfMonth.ElementAt(0)) /// Weekly
                    {
                        // A '-' anywhere in the stored text is taken as the weekday-range form of
                        // the daily tab; a list of days without it belongs to the weekly tab.
                        if (_startCronExpression.Contains('-')) /// Daily working days
                        {
                            _currentScheduleTab = 0;

                            _dailyHourStart = hour;
                            _dailyMinuteStart = minute;

                            _dailyEveryWeekDay_StartIsChecked = true;
                        }
                        else
                        {
                            _currentScheduleTab = 1;

                            _weeklyHourStart = hour;
                            _weeklyMinuteStart = minute;

                            // Each weekly checkbox is on when its day value is in the parsed
                            // day-of-week set. These checks use the Monday-to-Sunday values of
                            // EVVOTIACronExpression, not the DayOfWeek_ values used when building.
                            _weeklyStart_Monday = cron.DaysOfWeek.Contains(EVVOTIACronExpression.Monday);
                            _weeklyStart_Tuesday = cron.DaysOfWeek.Contains(EVVOTIACronExpression.Tuesday);
                            _weeklyStart_Wednesday = cron.DaysOfWeek.Contains(EVVOTIACronExpression.Wednesday);
                            _weeklyStart_Thursday = cron.DaysOfWeek.Contains(EVVOTIACronExpression.Thursday);
                            _weeklyStart_Friday = cron.DaysOfWeek.Contains(EVVOTIACronExpression.Friday);
                            _weeklyStart_Saturday = cron.DaysOfWeek.Contains(EVVOTIACronExpression.Saturday);
                            _weeklyStart_Sunday = cron.DaysOfWeek.Contains(EVVOTIACronExpression.Sunday);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read the end expression of the schedule and update the display
        /// </summary>
        private void Parse_EndCronExpression()
        {
            // Mirrors the start parse for the end expression, writing the end-side fields.
            EVVOTIACronExpression cron = new EVVOTIACronExpression(_endCronExpression);

            int hour = cron.Hours.ElementAt(0);
            int minute = cron.Minutes.ElementAt(0);

            if (cron.Months.Count() < 13) /// Monthly
            {
                // Setting the tab again runs another monthly build, which still stops at the None
                // check.
                CurrentScheduleTab = 2;

                _monthlyHourEnd = hour;
                _monthlyMinuteEnd = minute;

                if (NoSpecificValue == cron.DaysOfMonth.ElementAt(0)) /// Ex: LE TH 1 DE CHAQUE 1 MOIS
                {
                    // Written directly, like the start side, so the parse causes no notification
                    // or rebuild.
                    _monthlyTheXYOfEveryZMonth_EndIsChecked = true;

                    // The stored weekday is the combo box index, paired with _monthlyDayY_End - 1
                    // in the monthly build.
                    _monthlyTheX_End = cron.NthdayOfWeek;
                    _monthlyDayY_End = cron.DaysOfWeek.First();

                    // A single month gives 12, otherwise the gap between the first two months.
                    if (cron.Months.Count() == 1) { _monthlyEveryZMonth_End = 12; }
                    else { _monthlyEveryZMonth_End = cron.Months.ElementAt(1) - cron.Months.ElementAt(0); }
                }
                else
                {
                    _monthlyDayXOfEveryXMonth_EndIsChecked = true;

                    _monthlyDayX_End = cron.DaysOfMonth.First();

                    if (cron.Months.Count() == 1) { _monthlyEveryXMonth_End = 12; }
                    else { _monthlyEveryXMonth_End = cron.Months.ElementAt(1) - cron.Months.ElementAt(0); }
                }
            }
            else /// Daily or Weekly
            {
                if (NoSpecificValue == cron.DaysOfWeek.ElementAt(0)) /// Daily one every days
                {
                    _currentScheduleTab = 0;

                    _dailyHourEnd = hour;
                    _dailyMinuteEnd = minute;

                    _dailyEveryNDays_EndIsChecked = true;
                    // The gap between the first two days of month becomes the end interval, and
                    // fewer than two entries throws.
                    _dailyEveryNDaysEnd = cron.DaysOfMonth.ElementAt(1) - cron.DaysOfMonth.ElementAt(0);
                }
                else /// Daily working days or Weekly
                {
                    if (NoSpecificValue == cron.DaysOfMonth.ElementAt(0)) /// Weekly
                    {
                        // The '-' test decides between the daily weekday-range form and the weekly
                        // form for the end side as well.
                        if (_endCronExpression.Contains('-')) /// Daily working days
                        {
                            _currentScheduleTab = 0;

                            _dailyHourEnd = hour;
                            _dailyMinuteEnd = minute;

                            _dailyEveryWeekDay_EndIsChecked = true;
                        }
                        else
                        {
                            _currentScheduleTab = 1;

                            _weeklyHourEnd = hour;
                            _weeklyMinuteEnd = minute;

                            // End checkboxes follow membership in the parsed day-of-week set,
                            // using the same constants as the start side.
                            _weeklyEnd_Monday = cron.DaysOfWeek.Contains(EVVOTIACronExpression.Monday);
                            _weeklyEnd_Tuesday = cron.DaysOfWeek.Contains(EVVOTIACronExpression.Tuesday);
                            _weeklyEnd_Wednesday = cron.DaysOfWeek.Contains(EVVOTIACronExpression.Wednesday);
                            _weeklyEnd_Thursday = cron.DaysOfWeek.Contains(EVVOTIACronExpression.Thursday);
                            _weeklyEnd_Friday = cron.DaysOfWeek.Contains(EVVOTIACronExpression.Friday);
                            _weeklyEnd_Saturday = cron.DaysOfWeek.Contains(EVVOTIACronExpression.Saturday);
                            _weeklyEnd_Sunday = cron.DaysOfWeek.Contains(EVVOTIACronExpression.Sunday);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Save the schedule
        /// </summary>
        private void SaveSchedule(object data)
        {
            // With no schedule under edit, a new one is built from the current preview and
            // expressions, but only when AddSchedule is set; otherwise nothing happens.
            if (_schedule == null)
            {
                if (AddSchedule != null)
                {
                    AddSchedule(new ScheduleViewModel(SchedulePreview, _startCronExpression, _endCronExpression, _dbCode));
                }
            }
            else
            {
                // When editing, the existing ScheduleViewModel is updated in place with the same
                // three values. The CUD state and link set in the constructor stay on it.
                _schedule.Update(SchedulePreview, _startCronExpression, _endCronExpression);
            }
        }
        #endregion
    }
}
