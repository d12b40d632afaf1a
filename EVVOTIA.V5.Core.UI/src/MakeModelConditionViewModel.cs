/*
 * Edits a make-and-model condition through a two-level list of makes and their models, built from
 * allowed values of the form make:model. Init copies the exclude flag and ticks each model whose
 * make:model string appears in the condition's criteria. Apply rebuilds the criteria in place from
 * the ticked models and sets Equals for exactly one model, In otherwise.
 */
namespace EVVOTIA.V5.Core.UI
{
    using EVVOTIA.V5.Core.Api.Interface;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class MakeModelConditionViewModel : ConditionViewModelBase
    {
        private bool _isExclude;

        public MakeModelConditionViewModel(string schemaDescription, int id, ICondition condition, ISchemaElement element)
            : base(schemaDescription, id, condition)
        {
            Makes = new ObservableCollection<MakeItem>();

            var currentMake = "";
            MakeItem make = null;
            foreach (var allowValue in element.AllowValues.ValuesForQuery)
            {
                // Splits only at the first colon, so a model name may itself contain colons. A new
                // make starts whenever the prefix differs from the previous value, so values fall
                // under one make only when they are adjacent.
                var tmp = allowValue.Value.ToString().Split(new char[] { ':' }, 2);
                if (tmp[0] != currentMake)
                {
                    make = new MakeItem { Id = tmp[0], Name = tmp[0] };
                    currentMake = tmp[0];

                    Makes.Add(make);
                }


                var model = new ModelItem { MakeId = tmp[0], Id = tmp[1], Name = tmp[1] };
                make.Models.Add(model);
            }

            Init();
        }

        public ObservableCollection<MakeItem> Makes { get; private set; }

        protected override void Init()
        {
            IsExclude = _condition.IsExclude;

            foreach (var make in Makes)
            {
                foreach (var model in make.Models)
                {
                    // Criteria must really be a List<string>. Matching is an exact, case-sensitive
                    // compare against make:model.
                    model.IsSelected = ((List<string>)_condition.Criteria).Any(c => c == model.MakeId + ":" + model.Id);
                }
            }
        }

        public override bool Apply()
        {
            ((List<string>)_condition.Criteria).Clear();
            foreach (var make in Makes)
            {
                foreach (var model in make.Models)
                {
                    if (model.IsSelected)
                    {
                        ((List<string>)_condition.Criteria).Add(model.MakeId + ":" + model.Id);
                    }
                }
            }
            _condition.IsExclude = IsExclude;
            // With no model ticked the operator is also In, with an empty criteria list.
            _condition.OperatorType = ((List<string>)_condition.Criteria).Count() == 1 ? OperatorType.Equals : OperatorType.In;

            return true;
        }

        public override bool CanApply()
        {
            // A ticked make counts as well as any ticked model.
            return Makes.Any(m => m.IsSelected == true || m.Models.Any(mo => mo.IsSelected == true));
        }

        public IList<string> PropertiesToSearch
        {
            get { return new List<string> { "Name" }; }
        }

        public bool IsExclude
        {
            get
            {
                return _isExclude;
            }
            set
            {
                if (value != _isExclude)
                {
                    _isExclude = value;
                    OnPropertyChanged("IsExclude");
                }
            }
        }
    }
}
