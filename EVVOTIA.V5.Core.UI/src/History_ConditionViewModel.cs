using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EVVOTIA.V5.Core.UI
{
    public class History_ConditionViewModel : Notifier
    {
        #region Fields
        public delegate void ApplySelectionDelegate(List<IHistoryValue> selectedHistoryValues);
        public ApplySelectionDelegate applySelection;

        private bool _isVolumes;
        private SchemaItem _schemaItem;
        /// <summary>
        /// This field is static, so it is shared by all instances. Each Get resets it before
        /// passing it to the new instance.
        /// </summary>
        private static List<IHistoryValue> _previouslySet;
        private List<IHistoryValue> _appliedSelection;

        protected IEnumerable<IHistoryValue> _history;
        #endregion

        #region Properties

        public bool IsVolumes 
        { 
            get
            {
                return this._isVolumes;
            }
        }
        /// <summary>
        /// Returns if there have been changes to the condition made by the user, regardless of whether there was a previously query condition present or not.
        /// </summary>
        public bool NewlySet { get; set; }

        /// <summary>
        /// The values of the history applicable to the item
        /// </summary>
        public IEnumerable<IHistoryValue> History
        {
            get { return this._history; }
        }

        /// <summary>
        /// The converted history into years with periods
        /// </summary>
        public BindingList<YearItem> Years { get; private set; }

        /// <summary>
        /// Occurs when applying the current year and period selection as the condition
        /// </summary>
        public RelayCommand ApplyHistoryCommand { get; private set; }

        /// <summary>
        /// Occurs when requesting to clear the year and period selections in the SchemaItem's conditions
        /// </summary>
        public RelayCommand ClearHistoryCommand { get; private set; }

        /// <summary>
        /// Some drop down items require that the same values that are present in the item selection are also present in the header dependant items.
        /// <para>For example, the 'Repainted' schema item requires that 'Current Colour 1' schema item has the same values applied as the 'Repainted' values set.</para>
        /// </summary>
        public bool RequiresPreviouslyUsed { get; set; }

        #endregion

        #region Pass Through Properties

        /// <summary>
        /// <inheritdoc cref="SchemaItem.Id"/>
        /// </summary>
        public int Id
        {
            get
            {
                return this._schemaItem.Data.Id;
            }
        }

        /// <summary>
        /// <inheritdoc cref="SchemaItem.Description"/>
        /// </summary>
        public string Description
        {
            get
            {
                return this._schemaItem.Data.Description;
            }
        }
        #endregion

        protected History_ConditionViewModel() { }
        protected History_ConditionViewModel(SchemaItem schemaItem, List<IHistoryValue> previouslySet, bool isVolumes = false)
        {
            this._schemaItem = schemaItem;
            this._isVolumes = isVolumes;
            this._appliedSelection = previouslySet;
            this.InitialiseHistories();
            this.InitialiseCommands();

            // Previously set values are ticked only after Years has been built. Values whose year
            // or period does not exist are skipped.
            if (previouslySet != null)
            {
                previouslySet.ToList().ForEach(pS => this.SetPeriod(pS));
            }
        }

        public static History_ConditionViewModel Get(QuerySharedData data, SchemaItem schemaItem)
        {
            if (!schemaItem.CanApplyHistory)
            {
                return null;
            }
            //clear previously set value
            _previouslySet = null;
            // If the query already holds a history condition for this item, that condition is
            // loaded as the preselection and the query is marked changed.
            if (data.CurrentQuery.History.Has(schemaItem.Data.Id, schemaItem.Data.Code))
            {
                data.IsQueryChanged = true;
                _previouslySet = data.CurrentQuery.History.Get(schemaItem.Data.Id, schemaItem.Data.Code).ToList();
            }

            // Volumes databases get the plain view model. All others get the variant that can copy
            // other histories.
            if (data.CurrentSession.Database.IsVolumes)
            {
                return new History_ConditionViewModel(schemaItem, _previouslySet, true);
            }
            return new HistoryWithOtherHistories_ConditionViewModel(schemaItem, _previouslySet);
        }

        public static History_ConditionViewModel Get(SchemaItem schemaItem, IEnumerable<IHistoryValue> historyValues, bool isVolumes = false)
        {
            if (!schemaItem.CanApplyHistory)
            {
                return null;
            }
            //clear previously set value
            _previouslySet = null;
            if (historyValues != null)
            {
                _previouslySet = historyValues.ToList();
            }
            if (isVolumes)
            {
                return new History_ConditionViewModel(schemaItem, _previouslySet, true);
            }
            return new HistoryWithOtherHistories_ConditionViewModel(schemaItem, _previouslySet);
        }

        /// <summary>
        /// <para>Sets the previously used schema item values, in case the current <see cref="SchemaItem.ConditionType"/> type is greater than <see cref="SchemaConditionType.Base"/></para>
        /// <para>It has no effect</para>
        /// </summary>
        /// <param name="previouslyUsed"></param>
        public virtual void SetPreviouslyUsed(Dictionary<string, IEnumerable<IHistoryValue>> previouslyUsed) { }

        protected void SetPeriod(IHistoryValue date)
        {
            // When no matching year or period exists, nothing happens.
            var year = this.Years.FirstOrDefault(y => y.Year == date.Year);
            if (year == null)
            {
                return;
            }

            var period = year.Periods.FirstOrDefault(p => p.Value.Period == date.Period);
            if (period == null)
            {
                return;
            }

            period.IsSelected = true;
        }

        private void InitialiseHistories()
        {
            this._history = this._schemaItem.GetHistoryValues();

            // Min and Max throw on an empty history sequence, so the item must have history
            // values.
            var startYear = this._history.Min(h => h.Year);
            var endYear = this._history.Max(h => h.Year);
            int realYear = this._history.Max(h => h.Year);

            this.Years = new BindingList<YearItem>();
            // Every year from the first to the last is created, even years without data, which get
            // an empty Periods list.
            foreach (var year in Enumerable.Range(startYear, endYear - startYear + 1))
            {
                var yearlyData = new YearItem
                {
                    Year = year
                };
                foreach(var history in this._history.Where(h => h.Year == year))
                {
                    yearlyData.Periods.Add(new PeriodItem(history, this._schemaItem.Data.Code));
                    if (history.Type == HistoryValueType.Year)
                    {
                        // The focused year is the last year that has a year-type history value, or
                        // the latest year if there is none.
                        realYear = yearlyData.Year;
                    }
                }

                this.Years.Add(yearlyData);
            }

            // If the data reaches the current year, focus moves forward to the current year.
            if (realYear < DateTime.Now.Year)
            {
                if (endYear >= DateTime.Now.Year)
                {
                    realYear = DateTime.Now.Year;
                }
            }

            // Nothing is focused when the chosen year is absent from Years.
            this.Years.Where(y => y.Year == realYear).FirstOrDefault().IfNotNull(y =>
            {
                y.HasFocus = y.IsExpanded = true;
            });
        }

        List<IHistoryValue> SelectedHistoryValues()
        {
            return this.Years
                 .Where(y => y.Periods.Any(p => p.IsSelected == true))
                 .SelectMany(y => y.Periods.Where(p => p.IsSelected).Select(p => p.Value)).ToList();
        }

        bool CanApplyHistory()
        {
            if (this.applySelection == null)
            {
                return false;
            }

            //Don't set the conditions if we don't yet have confirmation from the user that this the condition can be applied
            if (this._appliedSelection == null && this.SelectedHistoryValues().Count() == 0 && NewlySet == false)
            {
                return false;
            }
            return true;
        }

        void InitialiseCommands()
        {
            /*
             * Apply History
             */
            this.ApplyHistoryCommand = new RelayCommand(() =>
            {
                if (!this.CanApplyHistory())
                {
                    return;
                }

                var selectedHistoryValues = this.SelectedHistoryValues();

                // When previously used values are required, an unchanged selection in the same
                // order is not reapplied.
                if (this._appliedSelection == null || !Enumerable.SequenceEqual(this._appliedSelection, selectedHistoryValues) || !RequiresPreviouslyUsed)
                {
                    this.applySelection(selectedHistoryValues);
                    this._appliedSelection = selectedHistoryValues;
                }
            },
            this.CanApplyHistory);

            /*
             * Clear History
             */
            this.ClearHistoryCommand = new RelayCommand(() =>
            {
                foreach (var year in this.Years)
                {
                    foreach (var period in year.Periods)
                    {
                        period.IsSelected = false;
                    }

                    year.IsSelected = false;
                }
            },
            () =>
            {
                // if there is more than one it means that we have at least one selected
                return this.Years.Any(y => y.IsSelected == true || y.Periods.Any(m => m.IsSelected == true));
            });
        }
    }
}
