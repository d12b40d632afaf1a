/*
 * Ties one list to another: picking an allowed value here narrows a linked model list to the
 * entries whose prefix equals that value. The command created in the constructor passes the chosen
 * item to ChangeModelAllowedValues. That method rebuilds the model list's AllowValues from its
 * full AllAllowedValues, puts a blank entry first and then resets the model list's current value.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using System.Collections.ObjectModel;
using System.Linq;

namespace EVVOTIA.V5.Core.UI.UDV
{
    public class MakeList_SchemaViewModel : List_SchemaViewModel
    {
        public RelayCommand<AllowedValueViewModel> ChangeModelAllowedValuesCommand { get; private set; }

        private ModelList_SchemaViewModel _modelSchemaViewModel;

        protected MakeList_SchemaViewModel(bool addMode, ISchemaElement schemaElement, IValue value, ModelList_SchemaViewModel modelSchemaViewModel)
        : base(addMode, schemaElement, value, 0, null)
        {
            _modelSchemaViewModel = modelSchemaViewModel;

            ChangeModelAllowedValuesCommand = new RelayCommand<AllowedValueViewModel>((p) => { ChangeModelAllowedValues(p); });
        }

        public static MakeList_SchemaViewModel Get(bool addMode, ISchemaElement schemaElement, IValue value, ModelList_SchemaViewModel modelSchemaViewModel)
        {
            return new MakeList_SchemaViewModel(addMode, schemaElement, value, modelSchemaViewModel);
        }

        private void ChangeModelAllowedValues(AllowedValueViewModel allowedValueViewModel)
        {
            // A null selection leaves the model list as it was.
            if (allowedValueViewModel == null) return;

            // Modify Model List:
            _modelSchemaViewModel.AllowValues = new ObservableCollection<AllowedValueViewModel>(_modelSchemaViewModel.AllAllowedValues.Where(allowedValue => allowedValue.ValueStartsWith(allowedValueViewModel.Value)));
            // Entries survive the filter only when the text before their first colon equals the
            // chosen Value, and entries without a colon never match. The blank entry is inserted
            // after filtering, so two matches give three items with the blank one first.
            _modelSchemaViewModel.AllowValues.Insert(0, AllowedValueViewModel.GetBlankValue());
            // Runs only once the new list, blank entry included, is in place.
            _modelSchemaViewModel.ResetCurrentValue();
        }
    }
}
