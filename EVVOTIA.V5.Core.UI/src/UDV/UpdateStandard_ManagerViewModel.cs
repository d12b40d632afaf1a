/*
 * Manager for editing standard equipment. It turns add mode off and builds schemas, and it sets
 * the title only when an item value exists.
 */
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Core.UI.UDV
{
	public class UpdateStandard_ManagerViewModel : ManagerViewModel
	{
		internal UpdateStandard_ManagerViewModel(UDVParameters parameters) : base(parameters)
		{
			AddMode = false;
			Initialize_Schemas();
		}

		protected override void Initialize_Schemas()
		{
			base.Initialize_Schemas();
		}

		protected override void Initialize_Title()
		{
			if (_itemValue != null) _title = string.Format(LanguageManager.GetLanguageString("KeyEditEquipement"), _itemValue.Item.Description);
		}
	}
}
