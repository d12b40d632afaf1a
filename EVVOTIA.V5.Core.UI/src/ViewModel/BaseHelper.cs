/*
 * Builds a space-separated label from a vehicle's header values and keeps the vehicle and a
 * refresh callback for use by subclasses. The label is computed once in the parameter constructor,
 * after _vehicle is assigned, so later changes to the header do not update ShortDescription.
 */
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

namespace EVVOTIA.V5.Core.UI.ViewModel
{
    public class BaseHelper : Notifier
    {
        internal IVehicle _vehicle;
        internal System.Action _RefreshData;
        public string ShortDescription { get { return _shortDescription; } }

        private string _shortDescription = string.Empty;

        public BaseHelper()
        {
        }

        public BaseHelper(BaseParameters parameters)
        {
            _vehicle = parameters.Vehicle;
            _shortDescription = GetShortDescription();
            _RefreshData = parameters.RefreshData;
        }

        private string GetShortDescription()
        {
            // Without a vehicle or header, the label is the literal "Vehicle".
            if ((_vehicle == null) || (_vehicle.Header == null))
                return "Vehicle";

            var shortDesc = _vehicle.Header.Select(elt =>
            {
                var val = elt.GetValue();
                if (val != null)
                {
                    if (elt.SchemaElement.DataType == DataType.Numeric)
                        return string.Format("{0:N" + elt.SchemaElement.Precision.ToString() + "}", val);
                    return val.ToString();
                }
                return string.Empty;
            }).Where(d => !string.IsNullOrEmpty(d)).ToArray();
            return string.Join(" ", shortDesc);
        }
    }
}
