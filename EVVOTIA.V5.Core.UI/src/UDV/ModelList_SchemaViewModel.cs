/*
 * Keeps the full set of an element's allowed values as prefixed entries while the visible
 * AllowValues list starts empty. The InitializeAllowValues override fills AllAllowedValues, and
 * MakeList_SchemaViewModel later copies matching entries into AllowValues.
 */
using System.Collections.Generic;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.ErrorHandling;
using EVVOTIA.V5.Shared.UI.BaseVM;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using System.Collections.ObjectModel;
using System.Linq;

namespace EVVOTIA.V5.Core.UI.UDV
{
    public class ModelList_SchemaViewModel : List_SchemaViewModel
    {
        public List<PrefixedAllowedValueViewModel> AllAllowedValues { get; private set; }

        protected ModelList_SchemaViewModel(bool addMode, ISchemaElement schemaElement, IValue value, int index = 0, ISchemaElement parent = null)
            : base(addMode, schemaElement, value, index, parent)
        {
        }

        public static ModelList_SchemaViewModel Get(bool addMode, ISchemaElement schemaElement, IValue value, int index = 0, ISchemaElement parent = null)
        {
            return new ModelList_SchemaViewModel(addMode, schemaElement, value, index, parent);
        }

        protected override void InitializeAllowValues()
        {
            List<IAllowValue> allowValues = _schemaElement.AllowValues.Values.ToList();
            // Query values are used only when the element has no regular values; if both are
            // empty, AllAllowedValues ends up empty.
            if (allowValues.Count == 0) allowValues = _schemaElement.AllowValues.ValuesForQuery.ToList();

            // A description such as "A:B" gives prefix A and value B; one without a colon keeps
            // the whole text with an empty prefix.
            AllAllowedValues = new List<PrefixedAllowedValueViewModel>(allowValues.Select((IAllowValue item) => PrefixedAllowedValueViewModel.Get(item)));
            // Stays empty until a make list filters entries into it.
            AllowValues = new ObservableCollection<AllowedValueViewModel>();
        }
    }
}
