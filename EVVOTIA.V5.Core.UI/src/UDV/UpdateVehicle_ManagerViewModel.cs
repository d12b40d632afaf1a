/*
 * Manager for editing the vehicle's own attributes. The constructor collects schema values whose
 * parent is a subject: version values first, then non-version values that have allowed values and
 * are neither anonymous nor money-unit types. BuildVehicleSchemas turns each value into a row in
 * that order. It swaps make and model for a linked pair of lists and places the non-price
 * attribute values of item values right after their parent. Saving walks the same values and
 * attributes, so each row built here is written back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.Helper;
using EVVOTIA.V5.Core.UI.Utility.Extensions;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Core.UI.UDV
{
	public class UpdateVehicle_ManagerViewModel : ManagerViewModel
	{
		private List<IValue> _vehicleSchemaValues;

		internal UpdateVehicle_ManagerViewModel(UDVParameters parameters)
			: base(parameters)
		{
			// Version values are taken first so that they come first in the list and in the rows
			// built from it.
			_vehicleSchemaValues = _helper._vehicle.SchemaValues.Where(value => value.SchemaElement.Parent.IsVersion()
					&& value.SchemaElement.Parent is ISubject).ToList();

			List<IValue> values = _helper._vehicle.SchemaValues.Where(value => !value.SchemaElement.Parent.IsVersion()
					&& value.SchemaElement.Parent is ISubject
					&& value.SchemaElement.SchemaType != SchemaType.anonymousType
					&& value.SchemaElement.SchemaType != SchemaType.moneyUnitType
					&& value.SchemaElement.AllowValues != null).ToList();
			_vehicleSchemaValues.AddRange(values);

			AddMode = false;
			Initialize_Schemas();
		}

		protected override void Initialize_Schemas()
		{
			_schemas = BuildVehicleSchemas(_vehicleSchemaValues);
		}

		private ObservableCollection<SchemaElementViewModel> BuildVehicleSchemas(List<IValue> schemaValues)
		{
			List<SchemaElementViewModel> schemas = new List<SchemaElementViewModel>();
			// The pair is built before the loop, so make and model rows can be replaced by the
			// linked lists rather than built one by one.
			List<SchemaElementViewModel> makeModelVieModels = FormatMakeAndModel(schemas, schemaValues);

			schemaValues.ForEach(sV =>
			{
				if (sV.SchemaElement.IsMake())
				{
					// The pair is empty when make or model is missing, and then both rows are left
					// out.
					if (makeModelVieModels.Count == 2)
						schemas.Add(makeModelVieModels[0]);
				}
				else if (sV.SchemaElement.IsModel())
				{
					if (makeModelVieModels.Count == 2)
						schemas.Add(makeModelVieModels[1]);
				}
				else
				{
					var element = SchemaElementViewModel.Get(AddMode, sV.SchemaElement, sV, 0, null);
					CheckIfRequiresUpperCase(element, sV);

					schemas.Add(element);

					if (sV is IItemValue)
					{
						var iV = (sV as IItemValue);
						// An item value that has attribute values cannot be edited itself; its
						// attributes follow as separate rows, with that item's schema element as
						// their parent.
						element.IsModifiable = iV.AttributeValues.Count() == 0;
						schemas.AddRange(iV.AttributeValues.Where(aV => !aV.SchemaElement.IsPrice()).Select(aV => SchemaElementViewModel.Get(AddMode, aV.SchemaElement, aV, 0, sV.SchemaElement)));
					}
				}
			});
			return new ObservableCollection<SchemaElementViewModel>(schemas);
		}

		private List<SchemaElementViewModel> FormatMakeAndModel(List<SchemaElementViewModel> schemas, List<IValue> schemaValues)
		{
			var make = schemaValues.Find(sV => sV.SchemaElement.Id == IDMapper.DEFAULT_MAKE_ID);
			// Either id missing returns an empty pair, and the caller treats that as no make or
			// model row.
			if (make == null) return new List<SchemaElementViewModel>();
			var model = schemaValues.Find(sV => sV.SchemaElement.Id == IDMapper.DEFAULT_MODEL_ID);
			if (model == null) return new List<SchemaElementViewModel>();

			ModelList_SchemaViewModel modelVM = ModelList_SchemaViewModel.Get(AddMode, model.SchemaElement, model, 0, null);
			modelVM.IsUpperCase = true;
			MakeList_SchemaViewModel makeVM = MakeList_SchemaViewModel.Get(AddMode, make.SchemaElement, make, modelVM);
			makeVM.IsUpperCase = true;
			// Loads the model choices for the make's current value; when no allowed value matches,
			// FirstOrDefault passes null.
			makeVM.ChangeModelAllowedValuesCommand.Execute(makeVM.AllowValues.FirstOrDefault(aV => aV.Value != null && aV.Value.Equals(makeVM.Value.ToString())));

			return new List<SchemaElementViewModel> { makeVM, modelVM };
		}

		private static void CheckIfRequiresUpperCase(SchemaElementViewModel element, IValue value)
		{
			// Codes are lowercased first, so "Make" or "TRIM LEVEL" also switch upper case on.
			element.IsUpperCase = value.SchemaElement.Code.ToLower() == "make" || value.SchemaElement.Code.ToLower() == "model" ||
								  value.SchemaElement.Code.ToLower() == "version" || value.SchemaElement.Code.ToLower() == "trim level";
		}

		protected override void Initialize_Title()
		{
			_title = LanguageManager.GetLanguageString("KeyEditVehicleAttributes");
		}

		protected override void PrepareSchemas_ForSave()
		{
			// This follows the same walk as BuildVehicleSchemas: each value, then the non-price
			// attribute values of item values.
			_vehicleSchemaValues.ForEach(sV =>
			{
				SetEntered_AttributeValue_ToModel(sV);
				if (sV is IItemValue) (sV as IItemValue).AttributeValues.Where(aV => !aV.SchemaElement.IsPrice()).ToList().ForEach(aV => SetEntered_AttributeValue_ToModel(aV));
			});
		}
	}
}
