/*
 * Manager for editing an existing option pack. After the base builds the schemas, the constructor
 * loads availability values, fetches the option and seeds the option schemas with its code,
 * description and prices. Current values come from the item's own attribute values. Save prepares
 * the option and writes it back with UpdateOption.
 */
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI.UDV
{
	public class UpdateOptionPack_ManagerViewModel : UpdateStandard_ManagerViewModel
	{
		internal UpdateOptionPack_ManagerViewModel(UDVParameters parameters) : base(parameters)
		{
			Initialize_AvailabilityValues();
			AddMode = false;
			Initialize_Option();
			InitializeOptionValues();
		}

		public override IValue GetValueFor(IAttribute attribute)
		{
			return _itemValue.AttributeValues.FirstOrDefault(aV => aV.Attribute == attribute);
		}

		private void InitializeOptionValues()
		{
			// Pack is preselected only for pack options; other types keep the default selection.
			if (_option.Type == OptionType.Pack)
				SelectedAvailabilityValue = OptionType.Pack.ToString();

			// Schema slots follow a fixed order: 0 code, 1 description, 2 retail price, 3 base
			// price, 4 wholesale price.
			_optionSchemas[0].InitializeCurrentValue_ByValue(_option.Code);
			_optionSchemas[1].InitializeCurrentValue_ByValue(_option.Description);

			// A price slot is filled only when the option has a price of that type. N2 formats it
			// with two decimals in the current culture, so 1234.5 becomes 1,234.50 under en-US.
			IPrice price = _option.AllPrices.FirstOrDefault(p => p.Type == PriceDataType.RetailPrice);
			if (price != null) ((Float_SchemaViewModel)_optionSchemas[2]).InitializeCurrentValue_ByValue(price.Value.ToString("N2"));
			price = _option.AllPrices.FirstOrDefault(p => p.Type == PriceDataType.BasePrice);
			if (price != null) ((Float_SchemaViewModel)_optionSchemas[3]).InitializeCurrentValue_ByValue(price.Value.ToString("N2"));
			price = _option.AllPrices.FirstOrDefault(p => p.Type == PriceDataType.WholesalePrice);
			if (price != null) ((Float_SchemaViewModel)_optionSchemas[4]).InitializeCurrentValue_ByValue(price.Value.ToString("N2"));
		}

		protected override void Save()
		{
			PrepareOption_ForSave();
			_helper._vehicle.UpdateOption(_option);
		}
	}
}
