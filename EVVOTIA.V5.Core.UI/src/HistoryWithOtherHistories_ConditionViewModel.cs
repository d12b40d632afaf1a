using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace EVVOTIA.V5.Core.UI
{
    public class HistoryWithOtherHistories_ConditionViewModel : History_ConditionViewModel
    {
        #region Properties

        /// <summary>
        /// A list of other histories that were applied before in other header dependant specs that this spec depends from
        /// </summary>
        public Dictionary<string, IEnumerable<IHistoryValue>> OtherHistories { get; set; }

        /// <summary>
        /// Returns true if we have copied histories
        /// </summary>
        public bool IsOtherHistoriesEnabled
        {
            get
            {
                return
                    this.OtherHistories != null &&
                    this.OtherHistories.Count > 0;
            }
        }

        /// <summary>
        /// Occurs when applying other the current year and period selection as the condition
        /// </summary>
        public RelayCommand<object> ApplyOtherHistoryCommand { get; private set; }

        #endregion

        internal HistoryWithOtherHistories_ConditionViewModel(SchemaItem schemaItem, List<IHistoryValue> previouslySet)
            : base(schemaItem, previouslySet)
        {
            // This variant skips reapplying a selection identical to the previous one.
            this.RequiresPreviouslyUsed = true;
            ApplyOtherHistoryCommand = new RelayCommand<object>(o =>
            {
                // Only a sequence of history values is accepted. Anything else is ignored, both
                // here and in CanExecute.
                if (o != null && o is IEnumerable<IHistoryValue>)
                {
                    foreach (var h in (IEnumerable<IHistoryValue>)o)
                    {
                        this.SetPeriod(h);
                    }
                }
            },
            o =>
            {
                return o != null && o is IEnumerable<IHistoryValue>;
            });
        }


        public override void SetPreviouslyUsed(Dictionary<string, IEnumerable<IHistoryValue>> previouslyUsed)
        {
            this.OtherHistories = previouslyUsed;
            // IsOtherHistoriesEnabled is derived from OtherHistories, so both change notifications
            // are raised.
            this.OnPropertyChanged(nameof(this.OtherHistories));
            this.OnPropertyChanged(nameof(this.IsOtherHistoriesEnabled));
        }
    }
}
