using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using Evvotia_V5_Core_Api_CoreWrapper;

namespace EVVOTIA.V5.Core.Api
{
	/// <summary>
	/// Loads the permitted values of one schema element on first use and caches them per instance.
	/// The lists are never refreshed afterwards.
	/// </summary>
	internal class AllowValues : IAllowValues
	{
		private readonly ISchemaElement _schemaElement;
		private List<AllowValue> _valuesForQuery;
		private List<AllowValue> _values;

		public AllowValues(ISchemaElement schemaElement)
		{
			_schemaElement = schemaElement;
		}

		public AllowValuesType Type
		{
			get
			{
				// The condition type is cast straight to AllowValuesType, so the two enums must
				// keep the same numeric values.
				AllowValuesType type = (AllowValuesType)_schemaElement.ConditionType;

				// For these attributes we ignore the type and always return list, because they should behave like text type rather than list but unfortunately 
				// all have been categorized as list type in the schema! 
				// Also if we have timePeriodSelected attribute we need to display this as a list.
				if (_schemaElement.SchemaType == SchemaType.TimePeriod ||
					_schemaElement.Id == 111 ||
					_schemaElement.Id == 500006)
				{
					type = AllowValuesType.List;
				}

				return type;
			}
		}

		public DataType DataType
		{
			get
			{
				return _schemaElement.DataType;
			}
		}

		public IAllowValue Min
		{
			get
			{
				// Min and Max are just the first and last entries in the order the core returned
				// them. No sorting is done here.
				if (Type == AllowValuesType.List && DataType != DataType.String)
				{
					return Values.FirstOrDefault();
				}

				return null;
			}
		}

		public IAllowValue MinForQuery
		{
			get
			{
				if (Type == AllowValuesType.List && DataType != DataType.String)
				{
					return ValuesForQuery.FirstOrDefault();
				}
				else
				{
					return null;
				}
			}
		}

		public IAllowValue Max
		{
			get
			{
				if (Type == AllowValuesType.List && DataType != DataType.String)
				{
					return Values.LastOrDefault();
				}

				return null;
			}
		}

		public IAllowValue MaxForQuery
		{
			get
			{
				if (Type == AllowValuesType.List && DataType != DataType.String)
				{
					return ValuesForQuery.LastOrDefault();
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// This list passes false to GetValues and Values passes true. Each list is cached
		/// separately, so the core is called at most once per list.
		/// </summary>
		public IEnumerable<IAllowValue> ValuesForQuery
		{
			get
			{
				if (_valuesForQuery == null)
				{
					_valuesForQuery = GetValues(false);
				}

				return _valuesForQuery;
			}
		}

		public IEnumerable<IAllowValue> Values
		{
			get
			{
				if (_values == null)
				{
					// Return all values
					_values = GetValues(true);
				}

				return _values;
			}
		}

		private List<AllowValue> GetValues(bool allVals = false)
		{

			var allowValues = new List<AllowValue>();

			// Prices never get allow values and always return an empty list.
			if (!((SchemaElement)_schemaElement).IsPrice)
			{
				// Each key becomes CoreId, Id and, converted to the element's DataType, Value.
				Dictionary<string, string> values = Evvotia_V5_Core_Api_CoreWrapper.ItemCoreWrapper.GetAllowValues(((SchemaElement)_schemaElement).CoreId, _schemaElement.Id, (int)_schemaElement.DataType, allVals);

				foreach (KeyValuePair<string, string> keyValuePair in values)
				{
					allowValues.Add(new AllowValue
					{
						CoreId = keyValuePair.Key,
						Id = keyValuePair.Key,
						Value = ConvertValue(keyValuePair.Key),
						Description = keyValuePair.Value
					});
				}

				if (_schemaElement.SchemaType == SchemaType.TransmissionTypes)
				{
					// get the licensed countries and exclude transmission types that are  not supported by licensed countries
					var licCountries = Evvotia_V5_Core_Api_CoreWrapper.SessionCoreWrapper.GetLicensedCountries();
					// Matching compares the converted value's string form with the licensed
					// country entries.
					allowValues.RemoveAll(x => !licCountries.Contains(x.Value.ToString()));
				}
			}
			return allowValues;
		}

		/// <summary>
		/// Numbers are parsed with the invariant culture, so the result does not depend on the
		/// thread culture. A key that is not numeric makes the conversion throw. Any other DataType
		/// gives null.
		/// </summary>
		private object ConvertValue(string value)
		{
			object returnValue = null;

			if (value != null)
			{
				if (DataType == DataType.String || DataType == DataType.Date)
				{
					returnValue = value;
				}
				else if (DataType == DataType.Long)
				{
					returnValue = Convert.ToInt32(value, NumberFormatInfo.InvariantInfo);
				}
				else if (DataType == DataType.Float)
				{
					returnValue = Convert.ToSingle(value, NumberFormatInfo.InvariantInfo);
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Matches by string form, so an int 5 finds a value stored as 5 or "5". Only Values is
		/// searched, not ValuesForQuery.
		/// </summary>
		public IAllowValue FindFromValue(object value)
		{
			if (value == null)
			{
				return null;
			}
			else
			{
				// Locate value from the list of all values
				return Values.FirstOrDefault(x => x.Value.ToString() == value.ToString());
			}
		}

		public IAllowValue FindFromDescription(string description)
		{
			if (string.IsNullOrEmpty(description))
			{
				return null;
			}

			// Locate value from the list of all values
			var allowValue = Values.FirstOrDefault(x => x.Description == description);

			if (allowValue != null)
			{
				return allowValue;
			}

			// Not found, so try the values for query
			return ValuesForQuery.FirstOrDefault(x => x.Description == description);
		}
	}
}
