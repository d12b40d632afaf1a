/*
 * Represents one schedule entry for binding in the UI: display text, start and end cron
 * expressions and a database code. Clicking opens a schedule editor window bound to this instance.
 * Deleting hands the instance to a delegate that the owner supplies. The hash-code properties and
 * CUD are stored values that other code sets and reads. No method here uses them.
 */
using EVVOTIA.V5.DataUpdate.UI.Enums;
using EVVOTIA.V5.DataUpdate.UI.Helper;
using EVVOTIA.V5.DataUpdate.UI.Interface;
using EVVOTIA.V5.Shared.UI.Styles;
using System.Windows;

namespace EVVOTIA.V5.DataUpdate.UI.ViewModel
{
    public class ScheduleViewModel : EVVOTIA.V5.Shared.UI.BaseVM.ViewModel.ObservableObject
    {
        /// <summary>
        /// The owner assigns this handler. Delete passes this instance to it, and if no handler is
        /// assigned the delete command does nothing.
        /// </summary>
        public ScheduleDelegate DeleteSchedule;
        public delegate void ScheduleDelegate(ScheduleViewModel schedule);

        /// <summary>
        /// Start and End read and write these same fields, so setting a field or its property
        /// changes the same value. Unlike ScheduleText, changing either raises no property-changed
        /// notification.
        /// </summary>
        public string CronExpressionStart;
        public string CronExpressionEnd;

        #region Properties
        string _scheduleText;
        public string ScheduleText
        {
            get
            {
                return _scheduleText;
            }
            set
            {
                _scheduleText = value;
                // Raising the notification lets bound views refresh. Update assigns through this
                // setter rather than the field so the new text shows immediately.
                RaisePropertyChanged("ScheduleText");
            }
        }

        EVVOTIA.V5.Shared.UI.BaseVM.Command.DelegateCommand clickCommand;
        public EVVOTIA.V5.Shared.UI.BaseVM.Command.DelegateCommand ClickCommand
        {
            get
            {
                // The command is created on first read and cached, so every binding gets the same
                // instance.
                return clickCommand = clickCommand ?? new EVVOTIA.V5.Shared.UI.BaseVM.Command.DelegateCommand(OpenScheduleEditor);
            }
        }


        /// <summary>
        /// Only the constructor sets this value, because DBCode has no setter.
        /// </summary>
        string _dbCode;
        public string DBCode
        {
            get
            {
                return _dbCode;
            }
        }

        IDataUpdateController _controller;
        int _parentHashCode;
        ScheduleCUD _cud;
        int _selfHashCode;
        int _linkedHashCode;
        bool _isTempSchedule;

        public ScheduleCUD CUD
        {
            get
            {
                return _cud;
            }
            set
            {
                _cud = value;
            }
        }

        public string Start
        {
            get
            {
                return CronExpressionStart;
            }
            set
            {
                CronExpressionStart = value;
            }
        }

        public string End
        {
            get
            {
                return CronExpressionEnd;
            }
            set
            {
                CronExpressionEnd = value;
            }
        }

        public int ParentHashCode
        {
            get
            {
                return _parentHashCode;
            }
            set
            {
                _parentHashCode = value;
            }
        }

        public int SelfHashCode
        {
            get
            {
                return _selfHashCode;
            }
            set
            {
                _selfHashCode = value;
            }
        }

        public int LinkedHashCode
        {
            get
            {
                return _linkedHashCode;
            }
            set
            {
                _linkedHashCode = value;
            }
        }

        public bool IsTempSchedule
        {
            get
            {
                return _isTempSchedule;
            }
            set
            {
                _isTempSchedule = value;
            }
        }

        #endregion

        #region Constructor
        public ScheduleViewModel(string scheduleText, string cronExpressionStart = "", string cronExpressionEnd = "", string dbCode="")
        {
            _dbCode = dbCode;
            _scheduleText = scheduleText;
            CronExpressionStart = cronExpressionStart;
            CronExpressionEnd = cronExpressionEnd;
            _controller = DependencyFactory.Resolve<IDataUpdateController>();
            // The hash code is captured once at construction. LinkedHashCode starts equal to it
            // and stays equal until a caller assigns another value.
            _selfHashCode = this.GetHashCode();
            _linkedHashCode = _selfHashCode;
        }
        #endregion

        #region Methods

        private void OpenScheduleEditor(object state)
        {
            ScheduleEditorViewModel viewmodel = new ScheduleEditorViewModel(this);

            // The editor view is looked up as an application resource keyed by the editor view
            // model's Type. If no resource has that key, or it is not a Window, clicking does
            // nothing.
            object view = Application.Current.TryFindResource(viewmodel.GetType());
            if (view != null && view is Window)
            {
                Window w = view as Window;

                StylesManager.Show_BindDataContextOnLoaded<ScheduleEditorViewModel>(w, viewmodel, true);
            }

        }

        /// <summary>
        /// Only the text change notifies bindings. The two cron expressions are assigned silently,
        /// so views bound to Start or End keep their old values.
        /// </summary>
        public void Update(string scheduleText, string cronExpressionStart, string cronExpressionEnd)
        {
            ScheduleText = scheduleText;
            CronExpressionStart = cronExpressionStart;
            CronExpressionEnd = cronExpressionEnd;
        }

        EVVOTIA.V5.Shared.UI.BaseVM.Command.DelegateCommand _deleteScheduleCommand;
        public EVVOTIA.V5.Shared.UI.BaseVM.Command.DelegateCommand DeleteScheduleCommand
        {
            get
            {
                return _deleteScheduleCommand = _deleteScheduleCommand ?? new EVVOTIA.V5.Shared.UI.BaseVM.Command.DelegateCommand(Delete);
            }
        }

        private void Delete(object state)
        {
            if (DeleteSchedule != null)
            {
                DeleteSchedule(this);
            }
        }

        #endregion


    }
}
