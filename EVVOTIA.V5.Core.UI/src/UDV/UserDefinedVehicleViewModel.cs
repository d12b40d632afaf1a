/*
 * Wraps one schema element and its stored value for editing. The static Get on
 * SchemaElementViewModel reads the element's data type and allowed values, then builds a date,
 * integer, float, list or plain text view model. Unless in add mode, each constructor loads the
 * stored value at an index into both a current (loaded) value and an editable value. It then calls
 * the overridable SetLimitation to derive MaxLength, bounds and a hint Message. Callers read the
 * result through GetValue and detect changes through IsEdited.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.ErrorHandling;
using EVVOTIA.V5.Core.UI.Utility.Extensions;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace EVVOTIA.V5.Core.UI.UDV
{
    /// <summary>
    /// Base view model for one schema element. It also serves as the plain text editor when no
    /// typed subclass applies. Change notification comes from Notifier through OnPropertyChanged.
    /// </summary>
    public class SchemaElementViewModel : Notifier
    {
        /// <summary>
        /// Null when the instance was built from a description and schema type only. In that case
        /// SetLimitation takes its no-element branches, and Equals and GetHashCode cannot be used.
        /// </summary>
        protected ISchemaElement _schemaElement;
        /// <summary>
        /// Stored value the constructor reads from by index. GetOriginalValue treats a null value
        /// as "nothing stored".
        /// </summary>
        protected IValue _originalValue;
        protected string _description;
        protected string _message;
        /// <summary>
        /// Value as loaded at construction, kept apart from _value so edits can be detected. Both
        /// are set together by the InitializeCurrentValue methods.
        /// </summary>
        protected object _currentValue;
        protected object _value;
        private bool _isUpperCase;
        private ISchemaElement _parent;
        /// <summary>
        /// Starts true, so the loaded value is shown until a caller turns it off.
        /// </summary>
        private bool _ShowCurrentValue = true;
        private bool _isModifiable = true;
        #region Properties

        /// <summary>
        /// Upper bound on text length taken from the element's Precision, or 250 without an
        /// element. SetLimitation uses it both as the default MaxLength and as the threshold for
        /// showing a limit message.
        /// </summary>
        protected virtual int _maxValueLength
        {
            get
            {
                return _schemaElement  != null
                    ? _schemaElement.Precision
                    : 250;
            }
        }
        /// <summary>
        /// Returns -1 as a marker when no schema element is attached.
        /// </summary>
        public int SchemaId
        {
            get
            {
                return _schemaElement != null
                    ? _schemaElement.Id
                    : -1;
            }
        }

        public object CurrentValue
        {
            get { return _currentValue; }
        }

        public string Description
        {
            get
            {
               return _description;
            }
        }

        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public bool ShowCurrentValue
        {
            get => _ShowCurrentValue;
            set
            {
                _ShowCurrentValue = value;
                OnPropertyChanged(nameof(ShowCurrentValue));
            }
        }

        public SchemaType SchemaType { get; set; }

        /// <summary>
        /// Plain auto-property with no change notification; it is assigned only during construction
        /// by the SetLimitation overrides.
        /// </summary>
        public int MaxLength { get; set; }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// Unlike the other settable properties, assigning Parent raises no PropertyChanged event.
        /// </summary>
        public ISchemaElement Parent
        {
            get
            {
                return _parent;
            }

            set
            {
                _parent = value;
            }
        }

        public bool IsUpperCase
        {
            get
            {
                return _isUpperCase;
            }

            set
            {
                _isUpperCase = value;
                OnPropertyChanged(nameof(IsUpperCase));
            }
        }

        public bool IsModifiable
        {
            get => _isModifiable;
            set
            {
                _isModifiable = value;
                OnPropertyChanged(nameof(IsModifiable));
            }
        }

        public virtual bool IsEdited => _currentValue != _value;

        #endregion 

        #region CTORs

        /// <summary>
        /// DO NOT USE
        /// </summary>
        protected SchemaElementViewModel() { }

        /// <summary>
        /// Base constructor for SchemaElementViewModel class
        /// </summary>
        /// <param name="addMode"></param>
        /// <param name="schemaElement"></param>
        /// <param name="value"></param>
        /// <param name="index"></param>
        protected SchemaElementViewModel(bool addMode, ISchemaElement schemaElement, IValue value,  int index = 0, ISchemaElement parent = null)
        {
            // The element must be non-null here, because its Description is read on the next line;
            // the static Get filters out null before reaching this constructor.
            _schemaElement = schemaElement;
            _originalValue = value;
            _description = schemaElement.Description;
            // In add mode nothing is loaded, so CurrentValue and Value stay at their defaults.
            // Subclasses that build their own editors treat that as an empty record.
            if (!addMode)
            {
                // Calls a virtual method from the constructor, so a subclass override runs before
                // the subclass constructor body. C# field initializers in the subclass have
                // already run at this point, which the Int and Date overrides rely on for their
                // limit and end-of-time fields.
                InitializeCurrentValue_ByIndex(index);
            }
            // Runs after the value is loaded, so overrides can also set Message. A later Message
            // assignment in a subclass constructor would replace this one.
            SetLimitation();
            _parent = parent;
        }

        /// <summary>
        /// Base constructor for SchemaElementViewModel class
        /// </summary>
        /// <param name="addMode"></param>
        /// <param name="description"></param>
        /// <param name="schemaType"></param>
        /// <param name="index"></param>
        protected SchemaElementViewModel(bool addMode, string description, SchemaType schemaType, int index = 0)
        {
            // No schema element is kept on this path. SetLimitation therefore sees _schemaElement
            // as null and applies only the type's default limits.
            _description = description;
            SchemaType = schemaType;
            if (!addMode)
            {
                InitializeCurrentValue_ByIndex(0);
            }
            SetLimitation();
        }

        /// <summary>
        /// Picks the view model type by checking in order: Date, Long and Float data types first,
        /// then allowed-value lists, and plain text last. A date element with allowed values still
        /// becomes a date view model, because the data type checks come first. A null element
        /// yields null rather than an exception.
        /// </summary>
        public static SchemaElementViewModel Get(bool addMode, ISchemaElement schemaElement, IValue value = null, int index = 0, ISchemaElement parent = null)
        {
            if (schemaElement == null)
            {
                return null;
            }
            else if (schemaElement.DataType == DataType.Date)
            {
                return Date_SchemaViewModel.Get(addMode, schemaElement, value, index, parent);
            }
            else if (schemaElement.DataType == DataType.Long)
            {
                return Int_SchemaViewModel.Get(addMode, schemaElement, value, index, parent);
            }
            else if (schemaElement.DataType == DataType.Float)
            {
                return Float_SchemaViewModel.Get(addMode, schemaElement, value, index, parent);
            }
            else if (HasBooleanAllowValues(schemaElement) || HasValidAllowValues(schemaElement))
            {
                return List_SchemaViewModel.Get(addMode, schemaElement, value, index, parent);
            }
            else
            {
                return new SchemaElementViewModel(addMode, schemaElement, value, index, parent);
            }
        }

        public static SchemaElementViewModel Get(bool addMode, string description, SchemaType schemaType)
        {
            return new SchemaElementViewModel(addMode, description, schemaType);
        }

        /// <summary>
        /// Create a new schema with the same content, that represents an addMode record
        /// </summary>
        /// <returns></returns>
        internal SchemaElementViewModel Duplicate()
        {
            // Builds a fresh instance from the same element with addMode false and no stored
            // value. Each type then loads an empty value: the base and list types get null,
            // numeric types get default(T), and the date type keeps its fields unset.
            return Get(false, _schemaElement);
        }

        /// <summary>
        /// Overwrites both the loaded and the edited value, so a view model primed this way reports
        /// IsEdited as false until Value changes.
        /// </summary>
        internal virtual void InitializeCurrentValue_ByValue(object value)
        {
            _currentValue = _value = value;
        }
        #endregion

        /// <summary>
        /// Matches only against an ISchemaElement, by Id plus Code, or against an IValue, through
        /// that value's SchemaElement. Any other object, including another view model, compares
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ISchemaElement)
            {
                ISchemaElement SE = obj as ISchemaElement;
                // Dereferences _schemaElement and its Code, so this requires an instance built
                // with a schema element and a non-null Code.
                return _schemaElement.Id == SE.Id && _schemaElement.Code.Equals(SE.Code);
            }
            else if (obj is IValue)
            {
                IValue im = obj as IValue;
                return Equals(im.SchemaElement);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same Id and Code pair that Equals compares, so elements equal by Equals
            // share a hash code.
            return new Tuple<int, string>(_schemaElement.Id, _schemaElement.Code).GetHashCode();
        }

        /// <summary>
        /// Overridden by the typed subclasses to normalise or choose the value to save; here the
        /// edited Value is returned unchanged.
        /// </summary>
        internal virtual object GetValue()
        {
            return Value;
        }

        private static bool HasValidAllowValues(ISchemaElement schemaElement)
        {
            // Counts an allowed value as usable only when it is non-null, not blank after
            // trimming, and not "?". For example {"?", " "} gives false and falls through to a
            // plain text view model, while {"A", "?"} gives true.
            return schemaElement.AllowValues.Values.Where(aV => aV.Value != null && !string.IsNullOrEmpty(aV.Value.ToString().Trim()) && !aV.Value.ToString().Equals("?")).Count() > 0;
        }

        private static bool HasBooleanAllowValues(ISchemaElement schemaElement)
        {
            // All four conditions must hold. There must be exactly three values, with exactly one
            // each of "Y", "-" and "?", so {"Y", "-", "?", "N"} fails on the count.
            return schemaElement.AllowValues.Values.Count() == 3 && // boolean-only has exact 3 values (y/-/?)
                        schemaElement.AllowValues.Values.Where(aV => aV.Value != null && aV.Value.ToString().Equals("Y")).Count() == 1 &&
                        schemaElement.AllowValues.Values.Where(aV => aV.Value != null && aV.Value.ToString().Equals("-")).Count() == 1 && // these three lines check 
                        schemaElement.AllowValues.Values.Where(aV => aV.Value != null && aV.Value.ToString().Equals("?")).Count() == 1;   // list to be bool-only
        }

        /// <summary>
        /// Initilize the current value of the viewModel using the value passed in the value transmited to the constructor of the viewModel.
        /// </summary>
        /// <param name="index"></param>
        protected virtual void InitializeCurrentValue_ByIndex(int index = 0)
        {
            // Stores the same string in both fields, so IsEdited starts false for the base type.
            _currentValue = _value = GetOriginalValue(index);
        }

        protected string GetOriginalValue(int index)
        {
            // Returns the raw string at the index, untrimmed, or null when there is no stored
            // value, the entry is null, or its text is blank. For example " AB " is returned as "
            // AB ", while "   " becomes null. GetValue(index) is called again for each check.
            return _originalValue != null
                                    && _originalValue.GetValue(index) != null
                                    && !string.IsNullOrEmpty(_originalValue.GetValue(index).ToString().Trim())
                                    ? _originalValue.GetValue(index).ToString()
                                    : null;
        }

        protected virtual void SetLimitation()
        {
            // A single allowed value on a text element is read as a length limit rather than a
            // choice.
            if (_schemaElement != null && _schemaElement.AllowValues.Values.Count() == 1)
            {
                int max = 0;
                // If the single value is not an integer, the element's own maximum is used
                // instead. For example, "40" with Precision 250 gives MaxLength 40, while "abc"
                // gives 250.
                if (!int.TryParse(_schemaElement.AllowValues.Values.FirstOrDefault().Value.ToString(), out max))
                {
                    max = _maxValueLength;
                }
                MaxLength = max;
                // The hint message only appears when the limit is tighter than the default. A
                // single value equal to or above the precision sets MaxLength but leaves Message
                // untouched.
                if (MaxLength < _maxValueLength)
                {
                    Message = string.Format(LanguageManager.GetLanguageString("KeyCharacterLimit"), MaxLength.ToString());
                }
            }
            else
            {
                MaxLength = _maxValueLength;
            }
        }
    }

    /// <summary>
    ///  Date type schema element view model.
    /// </summary>
    public class Date_SchemaViewModel : SchemaElementViewModel
    {
        /// <summary>
        /// These fields hide the base class's object fields of the same name. Inside this class,
        /// _value and _currentValue refer to the nullable DateTime fields, and the base fields are
        /// left untouched.
        /// </summary>
        private DateTime? _value;
        private DateTime? _currentValue;

        /// <summary>
        /// Sentinel date compared in SetMessageWhenValueIsEndOfTimeForConcludeDate. Only an exact
        /// match at midnight counts.
        /// </summary>
        private DateTime _EndOfTime = new DateTime(9999, 12, 31); 

        /// <summary>
        /// Hides the base Value. Code that reaches the object through a SchemaElementViewModel
        /// reference uses the base property and its separate field.
        /// </summary>
        public new DateTime? Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                OnPropertyChanged("Value");


                // Re-evaluates the hint on each assignment, so setting the sentinel date on a
                // concluded-date element shows the missing-date message and any other date clears
                // it.
                SetMessageWhenValueIsEndOfTimeForConcludeDate();
            }
        }

        public new string CurrentValue
        {
            get
            {
                // Formats with ToShortDateString, which follows the current culture, and gives
                // null when no date was loaded.
                return _currentValue.HasValue
                        ? _currentValue.Value.ToShortDateString()
                        : null;
            }
        }

        /// <summary>
        /// DO NOT USE
        /// </summary>
        /// <param name="addMode"></param>
        /// <param name="schemaElement"></param>
        /// <param name="value"></param>
        /// <param name="index"></param>
        protected Date_SchemaViewModel(bool addMode, ISchemaElement schemaElement, IValue value, int index = 0, ISchemaElement parent = null) : base(addMode, schemaElement, value, index, parent) { }

        public static Date_SchemaViewModel Get(bool addMode, ISchemaElement schemaElement, IValue value, int index = 0, ISchemaElement parent = null)
        {
            return new Date_SchemaViewModel(addMode, schemaElement, value, index, parent);
        }

        internal override object GetValue()
        {
            return Value;
        }

        public override bool IsEdited
        {
            get
            {
                var oldValue = CurrentValue;
                var newValue = GetValue();
                // Treats a change between null and a date as an edit, and otherwise compares the
                // two dates by value.
                return ((_currentValue == null && _value != null) || (_currentValue != null && _value == null) || (_currentValue != null && _value != null && _currentValue.GetValueOrDefault() != _value.GetValueOrDefault()));
            }
        }

        protected override void InitializeCurrentValue_ByIndex(int index = 0)
        {
            // With no stored value both date fields stay null, which is also the add-mode state.
            if (_originalValue != null)
            {
                ExecuteSafely.Catch(
                        () =>
                        {
                            // The first delegate reads the stored entry as a DateTime directly and
                            // sets the end-of-time message.
                            _currentValue = _value = _originalValue.GetValue<DateTime>(index);
                            SetMessageWhenValueIsEndOfTimeForConcludeDate();
                        },
                        () =>
                        {
                            // The second delegate parses the entry's text with DateTime.TryParse.
                            // If parsing fails, both fields keep their previous values, and this
                            // path does not set the end-of-time message.
                            if (DateTime.TryParse(_originalValue.GetValue(index).ToString(), out DateTime dt))
                            {
                                _currentValue = _value = dt;
                            }
                        }                        
                    );
            }
        }

        private void SetMessageWhenValueIsEndOfTimeForConcludeDate()
        {
            // Only non-empty values on RECORD_CONCLUDED_DATE elements are considered. In every
            // other case an existing Message, such as one set by SetLimitation, is kept.
            if (!_value.HasValue || _schemaElement.SchemaType != EVVOTIA.V5.Core.Api.Interface.SchemaType.RECORD_CONCLUDED_DATE)
            {
                return;
            }

            // Cleared first, so moving away from the sentinel date removes the earlier warning.
            Message = string.Empty;
            if (_value.Value.Equals(_EndOfTime))
            { 
                Message = LanguageManager.GetLanguageString("KeyConcludeDateMissing"); 
            }
        }
    }

    /// <summary>
    ///  Numeric type schema element view model.
    /// </summary>
    public abstract class Numeric_SchemaViewModel<T> : SchemaElementViewModel
    {
        /// <summary>
        /// Bounds and Precision are filled by the subclass SetLimitation overrides, which run
        /// during base construction.
        /// </summary>
        public T Max { get; set; }

        public T Min { get; set; }

        public T Precision { get; set; }

        /// <summary>
        /// DO NOT USE
        /// </summary>
        protected Numeric_SchemaViewModel() : base() { }

        /// <summary>
        /// DO NOT USE
        /// </summary>
        /// <param name="addMode"></param>
        /// <param name="schemaElement"></param>
        /// <param name="value"></param>
        /// <param name="index"></param>
        protected Numeric_SchemaViewModel(bool addMode, ISchemaElement schemaElement, IValue value, int index = 0, ISchemaElement parent = null) : base(addMode, schemaElement, value, index, parent) { }
        protected Numeric_SchemaViewModel(bool addMode, string description, SchemaType schemaType, int index = 0) : base(addMode, description, schemaType, index) {}

        /// <summary>
        /// Sets the shared object fields directly and then through the base method. Both paths
        /// store the same boxed value, so IsEdited starts from a matching pair.
        /// </summary>
        internal void InitializeCurrentValue_ByValue(T value)
        {
            _currentValue = _value = value;
            base.InitializeCurrentValue_ByValue((object)value);
        }

        protected override void InitializeCurrentValue_ByIndex(int index = 0)
        {
            if (_originalValue != null)
            {
                ExecuteSafely.Catch(
                        () =>
                        {
                            // A null entry leaves both fields unchanged rather than replacing them
                            // with default(T).
                            if (_originalValue.GetValue(index) != null)
                            {
                                // The direct cast needs the stored object to unbox to T. For the
                                // nullable types used here, a value of a different runtime type
                                // goes to the second delegate, which resets both fields to
                                // default(T), that is null.
                                _currentValue = _value = (T)_originalValue.GetValue(index);
                            }
                        },
                        () =>
                        {
                            _currentValue = _value = default(T);
                        }
                    );
            }
            else
            {
                // No stored value gives default(T), which is null for the nullable int and float
                // subclasses.
                _currentValue = _value = default(T);
            }
        }
    }

    /// <summary>
    ///  integer type schema element view model.
    /// </summary>
    public class Int_SchemaViewModel : Numeric_SchemaViewModel<Nullable<int>>
    {
        /// <summary>
        /// Limits applied to UNIQUE_IDENTIFIER elements. Their initializers run before the base
        /// constructor calls SetLimitation, so the override sees 0 and 99999.
        /// </summary>
        private int _minimumUIDValue = 0;
        private int _maximumUIDValue = 99999;
        /// <summary>
        /// DO NOT USE
        /// </summary>
        /// <param name="addMode"></param>
        /// <param name="schemaElement"></param>
        /// <param name="value"></param>
        /// <param name="index"></param>
        protected Int_SchemaViewModel(bool addMode, ISchemaElement schemaElement, IValue value, int index = 0, ISchemaElement parent = null) : base (addMode, schemaElement, value, index, parent) { }
        /// <summary>
        /// DO NOT USE
        /// </summary>
        /// <param name="addMode"></param>
        /// <param name="description"></param>
        /// <param name="schemaType"></param>
        /// <param name="index"></param>
        protected Int_SchemaViewModel(bool addMode, string description, SchemaType schemaType, int index = 0) : base(addMode, description, schemaType, index) { }

        public static new Int_SchemaViewModel Get(bool addMode, ISchemaElement schemaElement, IValue value = null, int index = 0, ISchemaElement parent = null)
        {
            return new Int_SchemaViewModel(addMode, schemaElement, value, index, parent);
        }

        public static Int_SchemaViewModel Get(bool addMode, string description, SchemaType schemaType, int index = 0)
        {
            return new Int_SchemaViewModel(addMode, description, schemaType, index);
        }

        internal override object GetValue()
        {
            // Re-parses the edited value's text as an int so a string that arrives from input is
            // stored back as a number. For example "42" becomes 42, while text that does not parse
            // is returned as it is.
            if (_value == null)
            {
                return null;
            }
            int val = Min.Value;
            if (int.TryParse(_value.ToString(), out val))
                _value = val;
            return _value;
        }
        protected override void SetLimitation()
        {
            // Unique identifiers always get 0 to 99999 with MaxLength 5, whatever the element's
            // allowed values say.
            if (_schemaElement != null && _schemaElement.SchemaType == SchemaType.UNIQUE_IDENTIFIER )
            {
                SetMinMaxAndLabel(_minimumUIDValue, _maximumUIDValue, _maximumUIDValue.ToString().Count()); //.Count() : lenght of the string that represents this number. 
            }
            else
            {
                // Starts from the full int range. If either allowed bound is missing, the method
                // stops here and leaves MaxLength at zero and Message empty.
                Min = int.MinValue;
                Max = int.MaxValue;
                if (_schemaElement == null ||
                    _schemaElement.AllowValues.Max == null || _schemaElement.AllowValues.Min == null)
                {
                    return;
                }
                // Passes 10, the digit count of int.MaxValue, as the starting MaxLength.
                // SetMinMaxAndLabel replaces it whenever Max is below int.MaxValue.
                SetMinMaxAndLabel((int)_schemaElement.AllowValues.Min.Value, (int)_schemaElement.AllowValues.Max.Value, int.MaxValue.ToString().Count()); //.Count() : lenght of the string that represents this number.
            }
        }

        private void SetMinMaxAndLabel(int min, int max, int maxLength)
        {
            Min = min; Max = max;
            MaxLength = maxLength;

            String message = LanguageManager.GetLanguageString("KeyValueToEnter");
            // Builds the hint around the localized text, using each bound only if it differs from
            // the int extreme. For 0 and 99999 it gives "0 <= text <= 99999" and sets MaxLength to
            // 5, the digit count of 99999.
            if (Min != int.MinValue)
            {
                message = "{0} <= " + message;
            }
            if (Max != int.MaxValue)
            {
                message += " <= {1}";
                MaxLength = Max.ToString().Count();
            }
            Message = string.Format(message, Min.ToString(), Max.ToString());
        }

    }

    /// <summary>
    ///  float type schema element view model.
    /// </summary>
    public class Float_SchemaViewModel : Numeric_SchemaViewModel<Nullable<Single>>
    {
        /// <summary>
        /// Default range for price elements that define no bounds of their own, applied by
        /// SetPriceLimitation.
        /// </summary>
        private float _maximumPriceValue = 10000000000000.0f;
        private float _minimumPriceValue = -10000000000000.0f;

        /// <summary>
        /// Static display mask, exposed read-only through MaskForValue.
        /// </summary>
        private static string _MaskForValue = "############################0.00";

        public static string MaskForValue => _MaskForValue;

        /// <summary>
        /// DO NOT USE
        /// </summary>
        /// <param name="addMode"></param>
        /// <param name="schemaElement"></param>
        /// <param name="value"></param>
        /// <param name="index"></param>
        protected Float_SchemaViewModel(bool addMode, ISchemaElement schemaElement, IValue value, int index = 0, ISchemaElement parent = null) : base(addMode, schemaElement, value, index, parent)
        {
            // Runs after the base constructor has already called SetLimitation, so price elements
            // without bounds get their defaults replaced here.
            if(schemaElement.SchemaType.IsPrice())
            {
                SetPriceLimitation();
            }
        }
        
        /// <summary>
        /// DO NOT USE
        /// </summary>
        /// <param name="addMode"></param>
        /// <param name="description"></param>
        /// <param name="schemaType"></param>
        /// <param name="index"></param>
        protected Float_SchemaViewModel(bool addMode, string description, SchemaType schemaType, int index = 0) : base(addMode, description, schemaType, index) 
        {
            // In this constructor no schema element is kept, so SetPriceLimitation always takes
            // its default-price branch.
            if (schemaType.IsPrice())
            {
                SetPriceLimitation();
            }
        }

        /// <summary>
        /// Create a new instance of Float_SchemaViewModel which represents an float element
        /// </summary>
        /// <param name="addMode"></param>
        /// <param name="schemaElement"></param>
        /// <param name="value"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public new static Float_SchemaViewModel Get(bool addMode, ISchemaElement schemaElement, IValue value = null, int index = 0, ISchemaElement parent = null)
        {
            return new Float_SchemaViewModel(addMode, schemaElement, value, index, parent);
        }

        public static Float_SchemaViewModel Get(bool addMode, string description, SchemaType schemaType, int index = 0)
        {
            return new Float_SchemaViewModel(addMode, description, schemaType, index);
        }

        internal override object GetValue()
        {
            // Re-parses the edited value's text as a float and stores the number back. If the text
            // does not parse, _value is returned unchanged.
            if (_value == null)
            {
                return null;
            }
            float val = Min.Value;
            if (Single.TryParse(_value.ToString(), out val))
                _value = val;
            return _value;
        }

        private string FormatCurrentValue()
        {
            if (_currentValue == null)
            {
                return null;
            }
            // Formats with "N" plus Precision. For example, Precision 2 and 1234.5 give "1,234.50"
            // under an invariant-style culture, with separators following the current culture.
            // Text that does not parse yields null.
            float val = Min.Value;
            if (float.TryParse(_currentValue.ToString(), out val))
            {
                return val.ToString("N" + Precision.ToString());
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Hides the base CurrentValue with the formatted string.
        /// </summary>
        public string CurrentValue => FormatCurrentValue();

        protected override void SetLimitation()
        {
            // Starts from the full float range. Unlike the base override, this method never falls
            // back to the element's precision-based MaxLength, so MaxLength is set only when a
            // bound exists.
            Min = float.MinValue;
            Max = float.MaxValue;
            if (_schemaElement == null)
            {
                return;
            }
            // Precision drives both the "N" display format and the "F" length measure below.
            Precision = _schemaElement.Precision;
            if (_schemaElement.AllowValues.Min != null)
            {
                Min = (float)_schemaElement.AllowValues.Min.Value;
            }
            if (_schemaElement.AllowValues.Max != null)
            {
                Max = (float)_schemaElement.AllowValues.Max.Value;
            }

            // With neither bound defined, there is no hint message and MaxLength keeps its earlier
            // value.
            if (Min == float.MinValue && Max == float.MaxValue)
            {
                return;
            }

            String message = LanguageManager.GetLanguageString("KeyValueToEnter");
            if (Min != float.MinValue)
            {
                message = "{0} <= " + message;
            }
            if (Max != float.MaxValue)
            {
                message += " <= {1}";
            }
            // Measures the length of Max written with the element's decimal places. For example,
            // Max 100 with Precision 2 gives "100.00", so MaxLength is 6, and the message reads
            // "0.00 <= text <= 100.00" when Min is 0.
            MaxLength = Max.Value.ToString("F" + _schemaElement.Precision.ToString()).Count();

            Message = string.Format(message, Min.Value.ToString("N" + _schemaElement.Precision.ToString()), Max.Value.ToString("N" + _schemaElement.Precision.ToString()));
        }

        private void SetPriceLimitation()
        {
            // An element that defines either bound uses the regular bound-based limits. Only when
            // both bounds are absent do the fixed price defaults apply.
            if (_schemaElement != null && (_schemaElement.AllowValues.Min != null || _schemaElement.AllowValues.Max != null)) //avoid if not null
            {
                SetLimitation();
            }
            else
            {
                Min = _minimumPriceValue;
                Max = _maximumPriceValue;
                // Price defaults always use two decimals, and MaxLength is the length of the
                // default maximum formatted with two decimals.
                Precision = 2;
                MaxLength = Max.Value.ToString("F2").Count(); //.Count() : lenght of the string that represents this number.
            }
        }
    }

    /// <summary>
    ///  list of values type schema element view model.
    /// </summary>
    public class List_SchemaViewModel : SchemaElementViewModel
    {
        /// <summary>
        /// Free text the user typed for an editable list. It takes priority over the selection in
        /// GetValue when it is not blank.
        /// </summary>
        private object _newValue;
        private bool _isEditable;
        private AllowedValueViewModel _selectedValue;
        private ObservableCollection<AllowedValueViewModel> _allowValues;

        public object NewValue
        {
            get { return _newValue; }
            set
            {
                _newValue = value;
                OnPropertyChanged("NewValue");
                // Applies only when there is no value yet. The typed text is then added as the
                // first choice and becomes Value, so it stays selectable. Once Value is set, later
                // NewValue changes do not add entries.
                if (Value == null && value != null)
                {
                    AllowValues.Insert(0, AllowedValueViewModel.Get(value));
                    Value = value;
                }
            }
        }

        public bool IsEditable
        {
            get { return _isEditable; }
            set { _isEditable = value; OnPropertyChanged("IsEditable"); }
        }

        /// <summary>
        /// Compares the value to save with the loaded value as strings. Two nulls count as
        /// unchanged, and a typed or selected entry whose text matches the loaded value also counts
        /// as unchanged.
        /// </summary>
        public override bool IsEdited => GetValue()?.ToString() != CurrentValue?.ToString();

        public ObservableCollection<AllowedValueViewModel> AllowValues
        {
            get
            {
                return _allowValues;
            }
            set
            {
                _allowValues = value;
                OnPropertyChanged("AllowValues");
            }
        }

        public AllowedValueViewModel SelectedValue
        {
            get
            {
                return _selectedValue;
            }

            set
            {
                _selectedValue = value;
                OnPropertyChanged("SelectedValue");
            }
        }

        /// <summary>
        /// DO NOT USE
        /// </summary>
        protected List_SchemaViewModel() : base() { }

        /// <summary>
        /// DO NOT USE
        /// </summary>
        /// <param name="addMode"></param>
        /// <param name="schemaElement"></param>
        /// <param name="value"></param>
        /// <param name="index"></param>
        protected List_SchemaViewModel(bool addMode, ISchemaElement schemaElement, IValue value, int index = 0, ISchemaElement parent = null) : base(addMode, schemaElement, value, index, parent)
        {
            // The base constructor has already loaded the current value. The list and IsEditable
            // must be ready before the selection is derived from that value, so this order
            // matters.
            InitializeAllowValues();
            //select the allowValue if the curent value is in the list. Otherwise it's and editable value
            IsEditable = _schemaElement.AllowValues.Type == AllowValuesType.ListOfValuesEditable;
            if (!addMode)
            {
                SetSelectedValueBasedOnCurrentValue();
            }
        }

        public static List_SchemaViewModel Get(bool addMode, ISchemaElement schemaElement, IValue value, int index = 0, ISchemaElement parent = null)
        {
            return new List_SchemaViewModel(addMode, schemaElement, value, index, parent);
        }

        internal override object GetValue()
        {
            if (!IsEditable)
            {
                // For a fixed list with no real selection, an existing loaded value is returned as
                // text. A value absent from the list is therefore kept rather than saved as empty.
                if (SelectedValue == null || (SelectedValue != null && SelectedValue.Value == null))
                {
                    if (CurrentValue != null && !string.IsNullOrEmpty(CurrentValue.ToString()))
                    {
                        return CurrentValue.ToString();
                    }
                }
            }
            // Non-blank typed text wins over the selection; text made only of spaces is ignored.
            if (NewValue != null && !string.IsNullOrEmpty(NewValue.ToString().Trim()))
            {
                return NewValue;
            }
            return SelectedValue == null ? null : SelectedValue.Value;
        }

        internal void ResetCurrentValue()
        {
            // Cleared first so the selection is rebuilt from the loaded value alone, discarding
            // the user's choice.
            SelectedValue = null;
            SetSelectedValueBasedOnCurrentValue();
        }

        protected virtual void InitializeAllowValues()
        {
            // Falls back to ValuesForQuery when the element lists no regular values, then sorts
            // the entries by Description.
            List<IAllowValue> listAllowValues = _schemaElement.AllowValues.Values.ToList();
            if(listAllowValues.Count == 0)
            {
                listAllowValues = _schemaElement.AllowValues.ValuesForQuery.ToList();
            }

            if (listAllowValues.Count > 0)
            {
                listAllowValues = listAllowValues.OrderBy(aV => aV.Description).ToList();
            }

            _allowValues = new ObservableCollection<AllowedValueViewModel>(listAllowValues.Select(item => AllowedValueViewModel.Get(item)));

            // Adds the entry from GetBlankValue at the top unless some entry already has a null or
            // whitespace-only value. The collection therefore always has at least one element
            // after this method.
            if (!_allowValues.Any(aV => (aV.Value != null ? string.IsNullOrEmpty(aV.Value.Trim()) : true)))
            {
                _allowValues.Insert(0, AllowedValueViewModel.GetBlankValue());
            }
        }

        private void SetSelectedValueBasedOnCurrentValue()
        {
            if (CurrentValue == null)
            {
                // No loaded value selects the first entry, which is the inserted entry whenever
                // one was added above.
                SelectedValue = AllowValues.ElementAt(0);
            }
            else
            {
                // Matches by exact string equality of the entry's value with the loaded value's
                // text, skipping entries with a null value.
                AllowedValueViewModel currentAV = AllowValues.Where(av => av.Value != null).FirstOrDefault(av => av.Value.Equals(CurrentValue.ToString()));
                if (currentAV == null)
                {
                    if (IsEditable)
                    {
                        // An editable list keeps an unmatched loaded value as typed text. During
                        // construction Value already holds that text, so the NewValue setter adds
                        // no list entry.
                        NewValue = CurrentValue;
                    }
                    else
                    {
                        if (AllowValues.Count > 0)
                        {
                            // A fixed list with an unmatched value selects the first entry, while
                            // GetValue still returns the loaded text because that entry is treated
                            // as no real selection.
                            SelectedValue = AllowValues.ElementAt(0);
                        }
                        else
                        {
                            SelectedValue = null;
                        }
                    }
                }
                else
                {
                    SelectedValue = currentAV;
                }
            }
        }
    }
}
