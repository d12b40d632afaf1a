using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Evvotia_V5_Core_Api_CoreWrapper;
using EVVOTIA.V5.Core.Api.Interface;

using ItemCoreWrapper = Evvotia_V5_Core_Api_CoreWrapper.ItemCoreWrapper;

namespace EVVOTIA.V5.Core.Api
{
	/// <summary>
	/// Defines a value from EVVOTIA, returned when getting the value for a SchemaElement.
	/// </summary>
	public abstract class Value : IValue
	{
		/// <summary>
		/// _values and _flags are parallel lists in which index i of one matches index i of the
		/// other. _deletedValues holds 1-based positions.
		/// </summary>
		protected List<object> _values;
		protected List<byte> _flags;
		protected List<int> _deletedValues = new List<int>();

		public abstract ISchemaElement SchemaElement
		{
			get;
		}

		internal abstract void RefreshValue();

		/// <summary>
		/// First access loads through RefreshValue, which must assign _values.
		/// </summary>
		protected List<object> Values
		{
			get
			{
				if (_values == null)
				{
					RefreshValue();
				}

				return _values;
			}
		}

		public object GetValue()
		{
			return GetValue(0);
		}

		public object GetValue(int index)
		{
			ValueDataState state = GetValueState(index);

			// Blank always reads as null. Unknown reads as null except for strings, where the
			// unknown marker is returned as stored.
			if (state == ValueDataState.Blank || (state == ValueDataState.Unknown && SchemaElement.DataType != DataType.String))
			{
				return null;
			}

			return GetValueOrNull(index);
		}

		/// <summary>
		/// An out-of-range index gives null instead of throwing, and GetValueState then reports
		/// Blank.
		/// </summary>
		internal object GetValueOrNull(int index)
		{
			if (index < 0 || index >= Values.Count)
			{
				return null;
			}

			return Values[index];
		}

		public virtual int GetValueCount()
		{
			return Values.Count;
		}

		/// <summary>
		/// Returns an empty list before the values are loaded, without triggering a load, unlike
		/// GetValueCount.
		/// </summary>
		public IEnumerable<object> GetValues()
		{
			if (_values == null)
			{
				return new List<object>();
			}

			var values = new List<object>();

			for (int instance = 0; instance < GetValueCount(); instance++)
			{
				values.Add(GetValue(instance));
			}

			return values;
		}

		/// <summary>
		/// Gets the value as the specified value type (only numeric and
		/// strings currently supported).
		/// </summary>
		/// <typeparam name="T">Value type to return.</typeparam>
		/// <param name="index">Instance position to return.</param>
		/// <returns>The value requested.</returns>
		public T? GetValue<T>(int index = 0)
			where T : struct
		{
			// No conversion is done, so a stored int requested as long throws ValueCastException.
			object val = GetValue(index);

			if (val != null)
			{
				if (!(val is T))
				{
					throw new ValueCastException();
				}

				return (T)val;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Unlike GetValue&lt;T&gt;, this yields the raw stored values, so unknown and blank
		/// sentinels come back as numbers, not null. As an iterator it throws only while being
		/// enumerated.
		/// </summary>
		public IEnumerable<T?> GetValues<T>()
			where T : struct
		{
			foreach (object val in this.Values)
			{
				if (!(val is T))
				{
					throw new ValueCastException();
				}

				yield return (T)val;
			}
		}

		internal bool Dirty
		{
			get;
			set;
		}

		internal bool FlagDirty
		{
			get;
			set;
		}

		private void SetValueState(int instance, ValueDataState state)
		{
			DataType dataType = SchemaElement.DataType;

			if (_values == null || instance >= _values.Count)
			{
				return;
			}

			// Normal state writes nothing. Each data type gets the sentinel that GetValueState
			// later recognises.
			switch (dataType)
			{
				case DataType.Long:
					if (state == ValueDataState.Unknown)
					{
						_values[instance] = ItemCoreWrapper.LONG_UNKNOWN;
					}
					else if (state == ValueDataState.Blank)
					{
						_values[instance] = ItemCoreWrapper.LONG_BLANK;
					}
					break;

				case DataType.String:
					if (state == ValueDataState.Unknown)
					{
						_values[instance] = ItemCoreWrapper.STR_UNKNOWN;
					}
					else if (state == ValueDataState.Blank)
					{
						_values[instance] = ItemCoreWrapper.STR_BLANK;
					}
					break;

				case DataType.Float:
					if (state == ValueDataState.Unknown)
					{
						_values[instance] = ItemCoreWrapper.FLOAT_UNKNOWN;
					}
					else if (state == ValueDataState.Blank)
					{
						_values[instance] = ItemCoreWrapper.FLOAT_BLANK;
					}
					break;

				case DataType.Date:
					if (state == ValueDataState.Unknown)
					{
						_values[instance] = ItemCoreWrapper.DATE_UNKNOWN;
					}
					else if (state == ValueDataState.Blank)
					{
						_values[instance] = ItemCoreWrapper.DATE_BLANK;
					}
					break;
			}
		}

		public ValueDataState GetValueState(int instance)
		{
			object val = GetValueOrNull(instance);

			ValueDataState valueState = ValueDataState.Normal;

			if (val == null)
			{
				return ValueDataState.Blank;
			}

			// The state is decided by the value's runtime type, not by the element's DataType. For
			// strings, "?" is Unknown, and both " " and "" are Blank.
			if (val.GetType() == typeof(int))
			{
				if ((int)val == ItemCoreWrapper.LONG_UNKNOWN)
				{
					valueState = ValueDataState.Unknown;
				}
				else if ((int)val == ItemCoreWrapper.LONG_BLANK)
				{
					valueState = ValueDataState.Blank;
				}
			}
			else if (val.GetType() == typeof(float))
			{
				if ((float)val == ItemCoreWrapper.FLOAT_UNKNOWN)
				{
					valueState = ValueDataState.Unknown;
				}
				else if ((float)val == ItemCoreWrapper.FLOAT_BLANK)
				{
					valueState = ValueDataState.Blank;
				}
			}
			else if (val.GetType() == typeof(string))
			{
				switch (val.ToString())
				{
					case "?":
						valueState = ValueDataState.Unknown;
						break;

					case " ":
						valueState = ValueDataState.Blank;
						break;

					case "":
						valueState = ValueDataState.Blank;
						break;
				}
			}
			else if (val.GetType() == typeof(DateTime))
			{
				if ((DateTime)val == ItemCoreWrapper.DATE_UNKNOWN)
				{
					valueState = ValueDataState.Unknown;
				}
				else if ((DateTime)val == ItemCoreWrapper.DATE_BLANK)
				{
					valueState = ValueDataState.Blank;
				}
			}
			return valueState;
		}

		public ValueEditState GetValueEditState(int instance)
		{
			int flag;

			// An instance outside the flag list reads as flag 0.
			if (instance < 0 || instance >= _flags.Count)
			{
				flag = 0;
			}
			else
			{
				flag = _flags[instance];
			}

			return (ValueEditState)flag;
		}


		/// <summary>
		/// Used to set an values edit state, ie used when building your own custom report from the editable attributes only.
		/// </summary>
		/// <param name="instance">The index position of the value to set</param>
		/// <param name="editFlags">The value edit state</param>
		public void SetValueEditState(int instance, ValueEditState editFlags)
		{
			// The instance must already exist, because the flag list is not extended here. Both
			// dirty markers are set.
			this._flags[instance] = (byte)editFlags;
			FlagDirty = true;
			Dirty = true;
		}

		protected void SetValue(SchemaElement schemaElement)
		{
			// Reloads from the core. Both lists are cleared together so they stay aligned.
			if (schemaElement == null)
			{
				return;
			}

			if (_values == null)
			{
				_values = new List<object>();
			}
			else
			{
				_values.Clear();
			}

			if (_flags == null)
			{
				_flags = new List<byte>();
			}
			else
			{
				_flags.Clear();
			}

			List<CoreWrapperValue> values = ItemCoreWrapper.GetItemValues(schemaElement.CoreId, (int)schemaElement.DataType);

			foreach (CoreWrapperValue coreValue in values)
			{
				// If this is a time day, or a string with some allow values (and the value is not blank or ?), then lookup the allow value and use the full description
				if (schemaElement.SchemaType == SchemaType.TimeDay ||
					(schemaElement.DataType == DataType.String &&
					coreValue.Value != null && coreValue.Value.ToString().Length > 0 &&
					coreValue.Value.ToString() != ItemCoreWrapper.STR_UNKNOWN && coreValue.Value.ToString() != ItemCoreWrapper.STR_BLANK &&
					(schemaElement.AllowValues.Values.Any() || schemaElement.AllowValues.ValuesForQuery.Any())))
				{
					// Lookup the allow value matching this value
					var avValue = schemaElement.AllowValues.FindFromValue(coreValue.Value.ToString());

					// If there is no match the value is skipped when the allow values hold real values, otherwise
					// the full description is still read from the core to maintain the original value
					if (schemaElement.Id != 111 && schemaElement.Id != 112 && avValue == null)
					{
						// Not found, see if the allow values hold any real (not blank or ?) value
						var hasBlank = schemaElement.AllowValues.Values.Where(aV => aV.Value != null && !string.IsNullOrEmpty(aV.Value.ToString().Trim()) && !aV.Value.ToString().Equals("?")).Any();

						// If so the value is not one of the allow values and is skipped
						if (hasBlank)
						{
							// Both the value and its flag are dropped, so the two lists stay
							// aligned.
							continue;
						}
					}

					_values.Add(ItemCoreWrapper.GetFullItemValue(schemaElement.CoreId, coreValue.Value.ToString()));
					_flags.Add(coreValue.EditFlag);
				}
				else
				{
					_values.Add(coreValue.Value);
					_flags.Add(coreValue.EditFlag);
				}
			}

			// Guarantees that index 0 always exists, holding a blank entry, after a load.
			if (_values.Count == 0)
			{
				AddValue(null);
			}
		}

		public void SetValue(object val)
		{
			this.SetValue(val, 0);
		}

		public void SetValue(object value, int index)
		{
			// Writes past the end are ignored. This method never grows the list; AddValue does.
			if (_values == null || index >= _values.Count)
			{
				return;
			}

			// When the string forms are equal, Dirty is left unchanged, for example writing "5"
			// over a stored 5.
			if (_values[index] != null && value != null && _values[index].ToString().Equals(value.ToString()))
			{
				return;
			}

			if (value == null)
			{
				// When the schema element is not set and we want to set it to blank ensure the Dirty is set to
				// false, if not we set dirty to true and then when the framework works it all out it sends the 
				// un-dirty (and unwanted) values to the server that could break it (ie seriesTrimSpecific = ' ' (blank)).
				object current = this.SchemaElement.DataType == DataType.String && _values[index] == null ? ItemCoreWrapper.STR_BLANK : _values[index];

				this.SetValueState(index, ValueDataState.Blank);
				this.Dirty = current.ToString() != _values[index].ToString();

				return;
            }

			// Converted before storing, so the runtime type matches DataType and GetValueState can
			// recognise the sentinels.
			this.ConvertValue(ref value, this.SchemaElement.DataType);
			_values[index] = value;
			this.Dirty = true;
		}

		internal void AddValue(object val)
		{
			if (_values == null)
			{
				_values = new List<object>();
			}

			if (_flags == null)
			{
				_flags = new List<byte>();
			}

			_values.Add(val);
			// Every added value gets a zero edit flag, keeping the flag list aligned with the
			// values.
			_flags.Add(0);

			if (val == null)
			{
				// A null entry is replaced by the blank sentinel for the element's data type.
				SetValueState(_values.Count - 1, ValueDataState.Blank);
			}
		}

		internal void DeleteValue(int index)
		{
			if (_values == null || _values.Count == 0)
			{
				return;
			}

			// Deleting the only value empties the list instead of recording a deletion, so it then
			// reads as Blank.
			if (_values.Count == 1)
			{
				// Prices (and true conditions etc) need to show blank values, so the last value is cleared
				_values.Clear();
				_flags.Clear();
				this.Dirty = true;
			}
			else if (index < _values.Count)
			{
				// Deletions of price values are neither tracked nor marked dirty.
				_values.RemoveAt(index);
				_flags.RemoveAt(index);

				// Only do tracking if this is not a price
				if (((SchemaElement)this.SchemaElement).IsPrice == false)
				{
					// Count has to come after removing the item on purpose! (+1 because the counter is 1 based)
					_deletedValues.Add(index + 1);
					this.Dirty = true;
				}
			}
		}

		internal void ClearDeletedValues()
		{
			_deletedValues.Clear();
		}

		/// <summary>
		/// "?" and STR_BLANK map to the unknown and blank sentinels of the target type. Non-numeric
		/// text throws for Long and Float.
		/// </summary>
		internal void ConvertValue(ref object value, DataType type)
		{
			if (value != null)
			{
				if (type == DataType.String && value.GetType() != typeof(string))
				{
					value = Convert.ToString(value);
				}
				else if (type == DataType.Long && value.GetType() != typeof(int))
				{
					if (value.ToString() == "?")
					{
						value = ItemCoreWrapper.LONG_UNKNOWN;
					}
					else if (value.ToString() == ItemCoreWrapper.STR_BLANK)
					{
						value = ItemCoreWrapper.LONG_BLANK;
					}
					else
					{
						value = Convert.ToInt32(value, NumberFormatInfo.InvariantInfo);
					}
				}

				else if (type == DataType.Float && value.GetType() != typeof(float))
				{
					if (value.ToString() == "?")
					{
						value = ItemCoreWrapper.FLOAT_UNKNOWN;
					}
					else if (value.ToString() == ItemCoreWrapper.STR_BLANK)
					{
						value = ItemCoreWrapper.FLOAT_BLANK;
					}
					else
					{
						value = Convert.ToSingle(value, NumberFormatInfo.InvariantInfo);
					}
				}

				else if (type == DataType.Date && value.GetType() != typeof(DateTime))
				{
					if (value.ToString() == "?")
					{
						value = ItemCoreWrapper.DATE_UNKNOWN;
					}
					else if (value.ToString() == ItemCoreWrapper.STR_BLANK)
					{
						value = ItemCoreWrapper.DATE_BLANK;
					}
					else
					{
						DateTime outDateTime = DateTime.MinValue;
						// TryParse uses the current culture first, and exact yyyyMMdd is tried
						// second. Text that fits neither becomes DATE_BLANK instead of throwing.
						if (!DateTime.TryParse(value.ToString(), out outDateTime))
						{
							try
							{
								outDateTime = DateTime.ParseExact(value.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None);
							}
							catch (Exception)
							{
								outDateTime = ItemCoreWrapper.DATE_BLANK;
							}
						}

						value = outDateTime;
					}
				}
			}
		}
	}
}
