/*
 * Runs a multi-step query dialog by building an ordered list of page view models from
 * Data.DialogType, tracking the current page and exposing Next, Previous and Cancel commands for
 * binding. Every page gets the same QuerySharedData instance, so a selection made on one page is
 * read both by the navigation logic here and by later pages. Moving forward pushes the page being
 * left onto a back stack, may jump past pages whose choices are already made, and keeps stepping
 * while the landed page reports IsSingleSelection. Moving back pops that stack and clears the
 * selections tied to the page reached. Advancing from the last page validates the query and
 * invokes OKAction, while cancelling cleans up the shared data and invokes CloseAction.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace EVVOTIA.V5.Core.UI
{
    public class QueryWizardViewModel : Notifier, ICloseAction, IDisposable
    {
        /// <summary>
        /// Handed unchanged to every QueryByConditionViewModel this class creates, including the
        /// replacement built for the NewVehicle query type.
        /// </summary>
        private List<string> _storedQueryStats;
        private ReadOnlyCollection<WizardPageViewModelBase> _Pages;
        private WizardPageViewModelBase _CurrentPage;
        private RelayCommand _CancelCommand;
        private RelayCommand _MoveNextCommand;
        private RelayCommand _MovePreviousCommand;
        private string _HelpPage;
        /// <summary>
        /// Back stack of pages left through MoveToNextPage, most recent last. Pages jumped over are
        /// never pushed, so popping returns to the last page the user actually left.
        /// </summary>
        private List<WizardPageViewModelBase> _previousPages = new List<WizardPageViewModelBase>();

        /// <summary>
        /// Logger named after the declaring type, resolved once through reflection.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Construction

        public QueryWizardViewModel(QuerySharedData data, List<string> storedquerystats)
        {
            // _storedQueryStats must be assigned before Pages[0] is read, because that read lazily
            // runs CreatePages, which passes the list to the QueryByCondition pages. The dialog
            // type must yield at least one page, or indexing page 0 throws.
            Data = data;
            _storedQueryStats = storedquerystats;
            CurrentPage = Pages[0];
            // A query-by-condition dialog has a single page, so the step indicator is hidden;
            // every other dialog type shows it.
            if (Data.DialogType == QueryDialogType.QueryByCondition)
            {
                StepVisibility = "Collapsed";
                return;
            }
            StepVisibility = "Visible";
        }

        #endregion Construction

        #region Public Properties

        public QuerySharedData Data
        {
            get;
            private set;
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_CancelCommand == null)
                {
                    _CancelCommand = new RelayCommand(() => { CancelOperation(); });
                }
                return _CancelCommand;
            }
        }

        #region Previous

        public ICommand MovePreviousCommand
        {
            get
            {
                if (_MovePreviousCommand == null)
                {
                    _MovePreviousCommand = new RelayCommand(() => { MoveToPreviousPage(); }, () => CanMoveToPreviousPage);
                }
                return _MovePreviousCommand;
            }
        }

        public bool CanMoveToPreviousPage
        {
            get
            {
                // In the make/model dialog, going back from the condition page is allowed only
                // while every condition is a vehicle attribute. For example, one condition on
                // another schema type makes the count 1, so this returns false.
                if (Data.DialogType == QueryDialogType.ChooseByMakeModel && CurrentPage is QueryByConditionViewModel)
                {
                    return Data.CurrentQuery.Conditions.ToEnumerable().Where(x => x.Key.SchemaType != SchemaType.VehicleAttribute).Count() == 0;
                }

                // Evaluates to false when CurrentPage is null, because CurrentPageIndex then
                // reports -1.
                return CurrentPageIndex > 0;
            }
        }

        #endregion

        #region Next

        public ICommand MoveNextCommand
        {
            get
            {
                if (_MoveNextCommand == null)
                {
                    _MoveNextCommand = new RelayCommand(() => { MoveToNextPage(); },
                                                        () => CanMoveToNextPage);
                }
                return _MoveNextCommand;
            }
        }

        private bool CanMoveToNextPage
        {
            // Next stays disabled until the current page reports itself valid.
            get { return CurrentPage != null && CurrentPage.IsValid(); }
        }

        #endregion

        public Action CloseAction { get; set; }

        public Action OKAction { get; set; }

        public WizardPageViewModelBase CurrentPage
        {
            get
            {
                return _CurrentPage;
            }
            private set
            {
                // Assigning the page that is already current does nothing and raises no
                // notifications.
                if (value == _CurrentPage)
                    return;

                // Exactly one page carries IsCurrentPage: the old page is cleared before the new
                // one is set.
                if (_CurrentPage != null)
                    _CurrentPage.IsCurrentPage = false;

                _CurrentPage = value;

                if (_CurrentPage != null)
                    _CurrentPage.IsCurrentPage = true;

                UpdateHelpPage();
                // The index, step, last-page, back and Next state all derive from CurrentPage, so
                // each is re-announced here. Without that, bound controls would keep showing the
                // old page's state.
                OnPropertyChanged(() => CurrentPage);
                OnPropertyChanged(() => CurrentPageIndex);
                OnPropertyChanged(() => CurrentStep);
                OnPropertyChanged(() => IsOnLastPage);
                OnPropertyChanged(() => CanMoveToPreviousPage);
                OnPropertyChanged("DatabaseStatus");
                OnPropertyChanged(() => ShowNext);
            }
        }

        private void UpdateHelpPage()
        {
            // Selects a help key by page type and dialog type. The condition page and the vehicle
            // page each get a separate key per dialog; combinations with no case, such as the
            // condition page in the SelectDatabase dialog, leave HelpPage at its previous value.
            if (_CurrentPage is QueryByConditionViewModel)
            {
                switch (Data.DialogType)
                {
                    case QueryDialogType.SelectDatabase:
                        break;
                    case QueryDialogType.ChooseByMakeModel:
                        HelpPage = "EVVOTIA.V5.Core.UI.QueryByConditionViewModelChoose";
                        break;
                    case QueryDialogType.QueryByCondition:
                        HelpPage = "EVVOTIA.V5.Core.UI.QueryByConditionViewModelQuery";
                        break;
                    case QueryDialogType.Wizard:
                        HelpPage = "EVVOTIA.V5.Core.UI.QueryByConditionViewModelWizard";
                        break;
                }
            }
            else if (_CurrentPage is ChooseVehicleViewModel)
            {
                switch (Data.DialogType)
                {
                    case QueryDialogType.ChooseByMakeModel:
                        HelpPage = "EVVOTIA.V5.Core.UI.ChooseVehicleViewModelChoose";
                        break;
                    case QueryDialogType.Wizard:
                        HelpPage = "EVVOTIA.V5.Core.UI.ChooseVehicleViewModelWizard";
                        break;
                }
            }
            else
            {
                // Any other page uses its full type name as the help key.
                HelpPage = _CurrentPage.GetType().ToString();
            }
        }

        public string HelpPage
        {
            get
            {
                return _HelpPage;
            }
            private set
            {
                _HelpPage = value;
                OnPropertyChanged("HelpPage");
            }
        }

        public bool IsOnLastPage
        {
            // Compares the zero-based index with the last position; for the six-page wizard that
            // is index 5.
            get { return CurrentPageIndex == Pages.Count - 1; }
        }

        public bool ShowNext
        {
            // Hidden on the last page and on the data type, database type, country/subject group
            // and query type pages.
            get { return !IsOnLastPage && !(_CurrentPage is SelectDataTypeViewModel) && !(_CurrentPage is SelectDbTypeViewModel) && !(_CurrentPage is SelectCountryAndSubjectGroupViewModel) && !(_CurrentPage is SelectQueryTypeViewModel); }
        }

        public ReadOnlyCollection<WizardPageViewModelBase> Pages
        {
            get
            {
                if (_Pages == null)
                    CreatePages();

                return _Pages;
            }
        }

        private void CreatePages()
        {
            // Step is computed before each Add, which numbers the pages from 1 in list order. The
            // wizard pages get steps 1 through 6, and the make/model pages get 1 and 2.
            List<WizardPageViewModelBase> pages = new List<WizardPageViewModelBase>();
            switch (Data.DialogType)
            {
                case QueryDialogType.SelectDatabase:
                    pages.Add(new SelectDataTypeViewModel(Data) { Step = pages.Count + 1 });
                    pages.Add(new SelectDbTypeViewModel(Data) { Step = pages.Count + 1 });
                    pages.Add(new SelectCountryAndSubjectGroupViewModel(Data, this) { Step = pages.Count + 1 });
                    break;
                case QueryDialogType.Wizard:
                    pages.Add(new SelectDataTypeViewModel(Data) { Step = pages.Count + 1 });
                    pages.Add(new SelectDbTypeViewModel(Data) { Step = pages.Count + 1 });
                    pages.Add(new SelectCountryAndSubjectGroupViewModel(Data, this) { Step = pages.Count + 1 });
                    pages.Add(new SelectQueryTypeViewModel(Data) { Step = pages.Count + 1 });
                    pages.Add(new ChooseVehicleViewModel(Data) { Step = pages.Count + 1 });
                    pages.Add(new QueryByConditionViewModel(Data, _storedQueryStats) { Step = pages.Count + 1 });
                    break;
                case QueryDialogType.QueryByCondition:
                    pages.Add(new QueryByConditionViewModel(Data, _storedQueryStats) { Step = pages.Count + 1 });
                    break;
                case QueryDialogType.ChooseByMakeModel:
                    pages.Add(new ChooseVehicleViewModel(Data) { Step = pages.Count + 1 });
                    pages.Add(new QueryByConditionViewModel(Data, _storedQueryStats) { Step = pages.Count + 1 });
                    break;
            }
            _Pages = new ReadOnlyCollection<WizardPageViewModelBase>(pages);
        }

        #endregion Public Properties

        public int CurrentPageIndex
        {
            get
            {
                if (CurrentPage == null)
                {
                    // Returns -1 rather than throwing, so index comparisons such as
                    // CanMoveToPreviousPage evaluate to false instead of failing.
                    Log.Error("Why is the current page null?");
                    return -1;
                }
                else
                {
                    return Pages.IndexOf(CurrentPage);
                }
            }
        }

        public string CurrentStep
        {
            get
            {
                if (CurrentPage == null)
                {
                    Log.Error("Why is the current page null?");
                }
                // Shows the 1-based position, so the vehicle page at index 4 of the wizard
                // displays "5". The query-by-condition dialog shows no step.
                if (Data.DialogType == QueryDialogType.QueryByCondition)
                    return string.Empty;
                else
                    return (Pages.IndexOf(CurrentPage) + 1).ToString();
            }
        }

        public string CurrentTitle
        {
            get
            {
                if (CurrentPage == null)
                {
                    Log.Error("Why is the current page null?");
                    return null;
                }
                // The title comes from localized strings chosen by dialog type; each multi-step
                // title ends with the step label and a trailing space.
                if (Data.DialogType == QueryDialogType.QueryByCondition)
                    return LanguageManager.GetLanguageString("KeyQuerywindow");

                else if (Data.DialogType == QueryDialogType.ChooseByMakeModel)
                    return LanguageManager.GetLanguageString("KeyChoose") + "-" + LanguageManager.GetLanguageString("KeyStep_2") + " ";
                else
                    return LanguageManager.GetLanguageString("KeyNewQueryWizard")+"-"+ LanguageManager.GetLanguageString("KeyStep_2") + " ";
            }
        }

        /// <summary>
        /// Set only in the constructor and raises no change notification.
        /// </summary>
        public string StepVisibility { get; set; }
        #region Protected Methods

        private void CancelOperation()
        {
            // Confirmation is asked only for a changed query and only outside the three
            // database-selection pages. Only an explicit No keeps the dialog open; any other
            // result continues to cleanup and close.
            if (Data.IsQueryChanged && !(CurrentPage is SelectDataTypeViewModel) && !(CurrentPage is SelectDbTypeViewModel) && !(CurrentPage is SelectCountryAndSubjectGroupViewModel))
            {
                MessageBoxResult rslt = StylesManager.ShowNotification(null, ESetTableDialogId.KEY_QUERY_WIZARD_CLOSE_CONFIRMATION, null, "", false);
                if (rslt == MessageBoxResult.No)
                    return;
            }
            // Cleanup runs before CloseAction, so the shared data is reset even when no close
            // handler is attached.
            Data.CleanUp();
            if (CloseAction != null)
                CloseAction();
        }

        /// <summary>
        /// Pops the back stack and steps back again while the landed page reports
        /// IsSingleSelection and going back is still possible. This mirrors the skipping done in
        /// MoveToNextPage so auto-skipped pages are not revisited. It relies on _previousPages
        /// holding at least one entry whenever CanMoveToPreviousPage is true.
        /// </summary>
        private void MoveToPreviousPage()
        {
            do
            {
                if (CanMoveToPreviousPage)
                {
                    if (_previousPages.Count > 0)
                    {
                        CurrentPage = _previousPages.LastOrDefault();
                    }
                    if (Data.DialogType == QueryDialogType.ChooseByMakeModel && CurrentPage is ChooseVehicleViewModel)
                    {
                        if (Data.CurrentQuery.Conditions.ToEnumerable().Where(x => x.Key.SchemaType != SchemaType.VehicleAttribute).Count() > 0)
                        {
                            _previousPages.RemoveAt(_previousPages.Count - 1);
                            if (_previousPages.Count > 0)
                            {
                                CurrentPage = _previousPages.LastOrDefault();
                            }
                        }
                    }
                    // Removes the entry for the page just landed on, so the top of the stack is
                    // again the page before it.
                    _previousPages.RemoveAt(_previousPages.Count - 1);
                    UpdatePageVisit();
                    // Reaching the database type page clears the database, subject group and
                    // database type choices. The query type is cleared only when the database that
                    // had been selected was not a volumes database.
                    if (CurrentPage is SelectDbTypeViewModel)
                    {
                        if (Data.SelectedDatabase != null && !Data.SelectedDatabase.IsVolumes)
                        {
                            Data.SelectedQueryType = null;
                        }
                        Data.SelectedDatabase = null;
                        Data.SelectedSubjectGroup = null;
                        Data.SelectedDbType = null;
                    }
                    if (CurrentPage is SelectDataTypeViewModel)
                    {
                        Data.SelectedDataType = null;
                    }
                    // Reaching the vehicle page reselects its first vehicle, or nothing when the
                    // list is null or empty.
                    if (CurrentPage is ChooseVehicleViewModel)
                    {
                        ChooseVehicleViewModel c = (ChooseVehicleViewModel)CurrentPage;
                        if (c.Vehicles != null && c.Vehicles.Count() > 0)
                        {
                            c.SelectedVehicle = c.Vehicles[0];
                        }
                        else
                        {
                            c.SelectedVehicle = null;
                        }
                    }
                }
            }
            while (CurrentPage.IsSingleSelection() && CanMoveToPreviousPage);
        }

        private void UpdatePageVisit()
        {
            foreach (var window in this.Pages)
            {
                // A page counts as visited exactly when it comes before the current page. For
                // example, at index 3 pages 0 to 2 are marked and every later page is unmarked.
                window.IsVisitedPage = Pages.IndexOf(window) < CurrentPageIndex;
            }
        }

        private void MoveToNextPage()
        {
            // The loop repeats while the page reached is single-selection, so such pages are
            // passed through without user input.
            do
            {
                if (CanMoveToNextPage)
                {
                    _previousPages.Add(CurrentPage);
                    // On the query type page, OKAction runs as soon as a manager type is chosen.
                    // The navigation below still carries on afterwards.
                    if (CurrentPage is SelectQueryTypeViewModel)
                    {
                        if (Data.SelectedManagerType != null && OKAction != null)
                            OKAction();
                    }
                    // When a database and a subject group are already chosen, the current page
                    // becomes the country/subject group page, and the index step below then
                    // advances past it. In the wizard that lands on the query type page at index
                    // 3. In the SelectDatabase dialog that page is last, so the final-page branch
                    // runs instead.
                    if (CurrentPage is SelectDataTypeViewModel)
                    {
                        if (Data.SelectedDatabase != null)
                        {
                            if (Data.SelectedSubjectGroup != null)
                            {
                                CurrentPage = Pages.FirstOrDefault(p => p is SelectCountryAndSubjectGroupViewModel);
                            }
                        }
                    }

                    if (CurrentPage is ChooseVehicleViewModel)
                    {
                        ((ChooseVehicleViewModel)CurrentPage).PopulateQuery();
                        // The make/model dialog copies its append, options/incentives and
                        // full-specs flags from the current query. Every other dialog forces
                        // results to be appended.
                        if (Data.DialogType == QueryDialogType.ChooseByMakeModel)
                        {
                            if (Data.CurrentQuery != null)
                            {
                                Data.IsAppendQuery = Data.CurrentQuery.AccumulateResults;
                                Data.IncludeOptionsIncentives = Data.CurrentQuery.EnableOptionsIncentives;
                                Data.IsFullSpecsFilter = Data.CurrentQuery.IsFullSpecsFilter;
                            }
                        }
                        else
                        {
                            Data.IsAppendQuery = true;

                        }
                    }

                    // Choosing NewVehicle on the query type page jumps straight to the condition
                    // page and skips the vehicle page.
                    if (CurrentPage is SelectQueryTypeViewModel && Data.SelectedQueryType == QueryType.NewVehicle)
                    {
                        if (Data.DialogType == QueryDialogType.ChooseByMakeModel)
                        {
                            if (Data.CurrentQuery != null)
                            {
                                Data.IsAppendQuery = Data.CurrentQuery.AccumulateResults;
                                Data.IncludeOptionsIncentives = Data.CurrentQuery.EnableOptionsIncentives;
                                Data.IsFullSpecsFilter = Data.CurrentQuery.IsFullSpecsFilter;
                            }

                            // Rebuilds the page list with every page except the last, then appends
                            // a new condition page. Its Step equals the old last page's step, for
                            // example 6 for six pages.
                            List<WizardPageViewModelBase> lst = new List<WizardPageViewModelBase>();
                            for (int i = 0; i < Pages.Count() - 1; i++)
                            {
                                lst.Add(Pages[i]);
                            }
                            lst.Add(new QueryByConditionViewModel(Data, _storedQueryStats) { Step = lst.Count + 1 });

                            _Pages = new ReadOnlyCollection<WizardPageViewModelBase>(lst);
                            OnPropertyChanged("Pages");
                        }

                        CurrentPage = Pages.FirstOrDefault(p => p is QueryByConditionViewModel);
                        UpdatePageVisit();
                        // Inside a do-while, continue goes straight to the IsSingleSelection test,
                        // which skips the index step below.
                        continue;
                    }

                    // Advances one position. Pushing the current page earlier is what lets
                    // MoveToPreviousPage come back here.
                    if (CurrentPageIndex < Pages.Count - 1)
                    {
                        CurrentPage = Pages[CurrentPageIndex + 1];
                        UpdatePageVisit();
                    }
                    else
                    {
                        // On the last page, an empty condition list or an empty selection and
                        // history list each ask the user to confirm. Any answer other than Yes
                        // stops here without invoking OKAction.
                        if (Data.CurrentQuery.Conditions.ToEnumerable().Count() < 1 && StylesManager.ShowNotification(null, ESetTableDialogId.KEY_CONDITION_VALIDATION, null, "", false) != MessageBoxResult.Yes)
                            return;
                        if (Data.CurrentQuery.Selections.ToEnumerable().Count() < 1 && Data.CurrentQuery.History.ToEnumerable().Count() < 1 && StylesManager.ShowNotification(null, ESetTableDialogId.KEY_SETTABLE_VALIDATION, null, "", false) != MessageBoxResult.Yes)
                            return;
                        if (OKAction != null)
                            OKAction();
                    }
                }
            }
            while (CurrentPage.IsSingleSelection());
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Disposes only pages that implement IDisposable. This reads _Pages directly, which is
            // filled once the constructor has read Pages[0].
            foreach (IDisposable p in _Pages.Where(p => p is IDisposable).Select(p => p as IDisposable))
                p.Dispose();
        }

        #endregion
    }
}
