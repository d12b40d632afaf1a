/*
 * Manager used when adding an equipment item. Its constructor runs its steps in a fixed order:
 * availability values first, then the standard entry when no option was passed, then option
 * schemas, item schemas and the hiding of current values, which reads those schemas. GetValueFor
 * returns null, so new schemas start empty. On save the selected availability decides between the
 * base save for a standard item and creating a new option pack on the vehicle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.Helper;
using EVVOTIA.V5.Core.UI.Utility.Extensions;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Core.UI.UDV
{
	public class Add_ManagerViewModel : ManagerViewModel
	{
		internal Add_ManagerViewModel(UDVParameters parameters)
			: base(parameters)
		{
			Initialize_AvailabilityValues();
			// The standard choice is offered and preselected only when no option is supplied.
			if (parameters.Option == null)
			{
				AddStandardToAvailabilityValues();
			}
			AddMode = true;
			Initialize_Option();
			Initialize_Schemas();
			HideCurrentValue();
		}

		/// <summary>
		///  Add Value is always null
		/// </summary>
		public override IValue GetValueFor(IAttribute attribute)
		{
			return null;
		}

		protected override void Initialize_Title()
		{
			_title = string.Format(LanguageManager.GetLanguageString("KeyAddEquipement"), _itemValue != null ? _itemValue.Item.Description : _paramItemValue.Item.Description);
		}

		protected override int HowManyLocationsAreThere()
		{
			return 0;
		}

		private void AddStandardToAvailabilityValues()
		{
			if (_itemValue.CodeEquals(CodeForAStandardEquipment))
				return;

			// The dictionary is rebuilt so that the standard entry is added before the entries
			// loaded earlier.
			var values = _availabilityValues.ToList();
			_availabilityValues = new Dictionary<string, string>
			{
				{CodeForAStandardEquipment , LanguageManager.GetLanguageString("KeyDlgAvailStandard")}
			};

			values.ForEach(aV => _availabilityValues.Add(aV.Key, aV.Value));

			SelectedAvailabilityValue = CodeForAStandardEquipment;
		}

		protected virtual void HideCurrentValue()
		{
			_optionSchemas.ToList().ForEach(oA => oA.ShowCurrentValue = false);
			if (Schemas != null)
				Schemas.ToList().ForEach(s => s.ShowCurrentValue = false);
		}

		protected override void Save()
		{
			if (SelectedAvailabilityValue.Equals(CodeForAStandardEquipment))
				SaveNewStandard();
			else
				SaveNewOptionPack();
		}

		protected virtual void SaveNewStandard()
		{
			base.Save();
		}

		protected virtual void SaveNewOptionPack()
		{
			// When no item value was resolved, the parameter item value is used instead.
			if (_itemValue == null) _itemValue = _paramItemValue;

			_option = _helper._vehicle.CreateOption(_itemValue.Item);

			// This rebinds _itemValue to the matching item value inside the new option, so
			// PrepareOption_ForSave writes into the option; if nothing matches, the result is
			// null.
			_itemValue = _option.ItemValues.FirstOrDefault(iV => iV.Item.IsSameAs(_itemValue.Item));

			PrepareOption_ForSave();

			_helper._vehicle.AddOption(_option);
		}

		protected override void PrepareInstances()
		{
			// While an option is being built, the item takes the chosen availability code.
			// Otherwise it gets the standard allowed value, and its first value slot is marked as
			// set.
			if (_option != null)
			{
				_itemValue.SetValue(SelectedAvailabilityValue);
				return;
			}

			_itemValue.SetValue(_itemValue.GetAllowedValueFromCode(CodeForAStandardEquipment));
			_itemValue.SetValueEditState(0, ValueEditState.Set);
		}
	}
}
