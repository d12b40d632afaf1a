/*
 * Standard update for the location case. It builds location schemas and sends entered values
 * through the location helper. It calls SetAvailabilityToStandard after preparing location
 * instances.
 */
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI.UDV
{
	public class UpdateStandard_Location_ManagerViewModel : UpdateStandard_ManagerViewModel
	{
		internal UpdateStandard_Location_ManagerViewModel(UDVParameters parameters)
			: base(parameters)
		{

		}

		protected override void Initialize_Schemas()
		{
			ManagerViewModel.Initialize_SchemasLocation(this);
		}

		protected override void SetEntered_AttributeValue_ToModel(IValue iValue)
		{
			SetEntered_LocationAttributeValue_ToModel(this, iValue);
		}

		protected override void PrepareInstances()
		{
			PrepareLocationInstances();
			SetAvailabilityToStandard();
		}
	}
}
