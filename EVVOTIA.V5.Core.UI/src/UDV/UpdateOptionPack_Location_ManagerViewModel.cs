/*
 * Option pack update for the location case. It builds location schemas and sends entered values
 * and instance preparation through the location helpers, but does not reset availability to
 * standard.
 */
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI.UDV
{
	public class UpdateOptionPack_Location_ManagerViewModel : UpdateOptionPack_ManagerViewModel
	{
		internal UpdateOptionPack_Location_ManagerViewModel(UDVParameters parameters)
			: base(parameters)
		{

		}

		protected override void SetEntered_AttributeValue_ToModel(IValue iValue)
		{
			SetEntered_LocationAttributeValue_ToModel(this, iValue);
		}

		protected override void Initialize_Schemas()
		{
			ManagerViewModel.Initialize_SchemasLocation(this);
		}

		protected override void PrepareInstances()
		{
			PrepareLocationInstances();
		}
	}
}
