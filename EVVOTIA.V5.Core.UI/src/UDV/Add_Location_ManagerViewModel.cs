/*
 * Add dialog for the location case. It builds location schemas instead of plain ones and reports
 * _MinimumLocation as the location count. Entered values and instance preparation go through the
 * location helpers, and SetAvailabilityToStandard runs after the instances are prepared.
 */
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI.UDV
{
	public class Add_Location_ManagerViewModel : Add_ManagerViewModel
	{
		internal Add_Location_ManagerViewModel(UDVParameters parameters)
			: base(parameters)
		{

		}

		protected override void Initialize_Schemas()
		{
			ManagerViewModel.Initialize_SchemasLocation(this);
		}

		protected override int HowManyLocationsAreThere()
		{
			return _MinimumLocation;
		}

		protected override void HideCurrentValue()
		{
			// Fonctionnement normal
			_optionSchemas.ToList().ForEach(oA => oA.ShowCurrentValue = false);

			// Cas Particulier
			LocationSchemas.ToList().ForEach(s =>
			{
				s.LocationSchema.ShowCurrentValue = false;
				s.Schemas.ForEach(ss => ss.ShowCurrentValue = false);
			});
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
