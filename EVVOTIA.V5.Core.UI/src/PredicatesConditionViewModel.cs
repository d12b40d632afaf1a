/*
 * Edits one predicate condition on a schema element. The constructor stores the element and builds
 * the command handlers. For Long or Float elements it also derives input limits and a range
 * caption from the element's allowed values, and then it calls Init. Init reads the condition's
 * OperatorType, IsExclude flag and Criteria list into a single PredicateType plus Value, Value2 or
 * the Values list. Apply writes that state back only when CanApply passes. Changing Operator
 * raises notifications for every operator-dependent flag, so the view can switch between single,
 * between and list inputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Maps between the condition's stored form (OperatorType plus IsExclude) and one PredicateType
    /// shown to the user, in both directions, with Init and Apply acting as inverses for each
    /// mapped pair.
    /// </summary>
    public class PredicatesConditionViewModel : ConditionViewModelBase
    {
        #region Constructor
        /// <summary>
        /// Init is called at the very end because it clears and fills Values and sets Value, Value2
        /// and Operator, so Values must already exist and _element must be stored for the mode
        /// flags whose notifications Operator raises.
        /// </summary>
        public PredicatesConditionViewModel(string schemaDescription, int id, ICondition condition, ISchemaElement element)
            : base(schemaDescription, id, condition)
        {
            _element = element;
            Values = new BindingList<string>();

            // Reads clipboard text as candidate entries for the IsIn and IsNotIn operators; for
            // any other operator it returns without touching Values.
            PasteCommand = new DelegateCommand(o =>
            {
                if (Operator != PredicateType.IsIn && Operator != PredicateType.IsNotIn)
                {
                    return;
                }

                string[] pasteValues = null;
                // The comma-separated format is preferred over plain Unicode text; both are split
                // on commas, spaces, semicolons, tabs and line breaks with empty pieces dropped,
                // so "1, 2;3\r\n" yields "1", "2", "3", and a text value containing spaces ends up
                // as separate words.
                if (Clipboard.ContainsText(TextDataFormat.CommaSeparatedValue))
                {
                    pasteValues = Clipboard.GetText(TextDataFormat.CommaSeparatedValue).Split(new[] { ',', ' ', ';', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                }
                else if (Clipboard.ContainsText(TextDataFormat.UnicodeText))
                {
                    pasteValues = Clipboard.GetText(TextDataFormat.UnicodeText).Split(new[] { ',', ' ', ';', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                }

                // Neither text format was on the clipboard, so nothing is added.
                if (pasteValues == null)
                {
                    return;
                }

                Log.Debug("Pasted the folowing: " + string.Join(";", pasteValues));

                foreach (var value in pasteValues)
                {
                    try
                    {
                        // The converted result is discarded; the call only checks that the token
                        // parses as the element's type. With an Int32 element "12" passes while
                        // "abc" throws, is logged below and skipped, and the remaining tokens are
                        // still processed.
                        var converter = System.ComponentModel.TypeDescriptor.GetConverter(ElementType);
                        converter.ConvertFromString(value);
                        // Exact string duplicates are skipped, so pasting "5 5" adds one entry,
                        // while "5" and "05" both parse and both are kept.
                        if (!string.IsNullOrEmpty(value) && !Values.Any(v => v == value))
                        {
                            Values.Add(value);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Failed to add value from cllipboard to condition", ex);
                    }
                }
            }, o =>
            {
                // Can-execute mirrors the guard at the top, so the command is disabled outside the
                // list operators.
                return Operator == PredicateType.IsIn || Operator == PredicateType.IsNotIn;
            });

            // Moves the typed Value into the Values list and empties the entry box; it is enabled
            // only for a non-empty Value not already in the list by ordinal string comparison. It
            // neither checks the operator nor converts the value to the element type.
            AddValueCommand = new RelayCommand<object>(
                o =>
                {
                    if (!string.IsNullOrEmpty(Value) && !Values.Any(v => v == Value))
                    {
                        Values.Add(Value);
                        Value = "";
                        OnPropertyChanged("Value");
                    }
                }, o =>
                {
                    return !string.IsNullOrEmpty(Value) && !Values.Any(v => v == Value);
                }
            );

            // Removes the string passed as the command parameter; a null, non-string or empty
            // parameter is ignored, and a string not in the list leaves it unchanged.
            DeleteValueCommand = new DelegateCommand(o =>
            {
                if (o != null && o is string && !string.IsNullOrEmpty(o.ToString()))
                {
                    Values.Remove(o.ToString());
                }
            });

            // Defaults cover the whole int and float range with an empty caption; only the Long or
            // Float branch below replaces them, and only when the element has allowed query
            // values, while MaxIntLength, MaxFloatLength and Precision otherwise stay 0.
            MinInt = int.MinValue;
            MaxInt = int.MaxValue;
            MinFloat = float.MinValue;
            MaxFloat = float.MaxValue;
            ValidRange = string.Empty;

            if ((element.DataType == DataType.Long || element.DataType == DataType.Float))
            {
                try
                {
                    if (element.AllowValues.ValuesForQuery.Any())
                    {
                        if (element.DataType == DataType.Long)
                        {
                            // Get the min and max values from the allowed values.
                            int minAllowedInt = element.AllowValues.Min != null ? (int)element.AllowValues.Min.Value : 0;
                            int maxAllowedInt = element.AllowValues.Max != null ? (int)element.AllowValues.Max.Value : 0;
                            int minAllowedForQueryInt = 0;
                            int maxAllowedForQueryInt = 0;
                            // The caption is set only when both query bounds exist; otherwise both
                            // query bounds stay 0 and still take part in the Min and Max below.
                            if (element.AllowValues.MinForQuery != null && element.AllowValues.MaxForQuery != null)
                            {
                                minAllowedForQueryInt = (int)element.AllowValues.MinForQuery.Value;
                                maxAllowedForQueryInt = (int)element.AllowValues.MaxForQuery.Value;
                                ValidRange = minAllowedForQueryInt + " - " + maxAllowedForQueryInt;
                            }

                            // The limits are the wider of the allowed and query ranges, with a
                            // missing bound counting as 0: Min 5, Max 50 and query 10 to 40 give 5
                            // to 50 with caption "10 - 40", while Min 5 and Max 50 without query
                            // bounds give 0 to 50.
                            MinInt = Math.Min(minAllowedInt, minAllowedForQueryInt);
                            // MaxIntLength below counts the characters of MaxInt, so 50 gives 2; a
                            // MaxInt of 0 falls back to the 10 characters of int.MaxValue.
                            MaxInt = Math.Max(maxAllowedInt, maxAllowedForQueryInt);
                            // Determine max int length so that ui will only accept values with the same length.
                            MaxIntLength = MaxInt == 0 || MaxInt == null ? int.MaxValue.ToString().Count() : MaxInt.ToString().Count();
                        }
                        else if (element.DataType == DataType.Float)
                        {
                            // Precision sets the number of decimals used for both the caption and
                            // the length calculation; it stays 0 for Long elements.
                            Precision = element.Precision;

                            // Get the min and max values from the allowed values.
                            float minAllowedFloat = element.AllowValues.Min != null ? (float)element.AllowValues.Min.Value : 0;
                            float maxAllowedFloat = element.AllowValues.Max != null ? (float)element.AllowValues.Max.Value : 0;
                            float minAllowedForQueryFloat = 0;
                            float maxAllowedForQueryFloat = 0;

                            if (element.AllowValues.MinForQuery != null && element.AllowValues.MaxForQuery != null)
                            {
                                minAllowedForQueryFloat = (float)element.AllowValues.MinForQuery.Value;
                                maxAllowedForQueryFloat = (float)element.AllowValues.MaxForQuery.Value;
                                // With Precision 2, query bounds 1.5 and 20 give the caption "1.50
                                // - 20.00", using the current culture's decimal separator.
                                ValidRange = minAllowedForQueryFloat.ToString("F" + Precision) + " - " + maxAllowedForQueryFloat.ToString("F" + Precision);
                            }

                            // As in the Long branch, the wider range wins and missing bounds count
                            // as 0.
                            MinFloat = Math.Min(minAllowedFloat, minAllowedForQueryFloat);
                            MaxFloat = Math.Max(maxAllowedFloat, maxAllowedForQueryFloat);
                            // Determine max float length so that ui will only accept values with the same length.
                            float maxF = (float)MaxFloat;
                            // Counts the characters of MaxFloat formatted with Precision decimals,
                            // so 100 with Precision 2 becomes "100.00", length 6.
                            MaxFloatLength = maxF.ToString("F" + Precision).Count();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading the allowed values keeps whatever limits were
                    // already assigned and replaces the caption with a localized text.
                    Log.Error("No allowed values available for predicate.", ex);
                    ValidRange = LanguageManager.GetLanguageString("KeyNoValuesCoded");
                }
            }

            Init();
        }
        #endregion Constructor

        #region Parameters
        public RelayCommand<object> AddValueCommand { get; private set; }

        public DelegateCommand DeleteValueCommand { get; private set; }

        public DelegateCommand PasteCommand { get; private set; }

        // Type of the condition element.
        public Type ElementType
        {
            get
            {
                // Passed to TypeDescriptor.GetConverter by the paste command to test each pasted
                // token.
                return _element.Type;
            }
        }

        // Valid int range
        public int? MinInt { get; private set; }
        public int? MaxInt { get; private set; }
        /// <summary>
        /// Stays 0 unless the Long branch of the constructor computes it.
        /// </summary>
        public int MaxIntLength { get; private set; }

        // Valid float range
        public float? MinFloat { get; private set; }
        public float? MaxFloat { get; private set; }
        /// <summary>
        /// Stays 0 unless the Float branch of the constructor computes it.
        /// </summary>
        public int MaxFloatLength { get; private set; }
        public int Precision { get; private set; }
        /// <summary>
        /// Set only in the constructor and raises no change notification, so later edits would not
        /// reach the view.
        /// </summary>
        public string ValidRange { get; private set; }

        public string ValidRangeHeight
        {
            get
            {
                // Gives the view a height string: "Auto" when there is a caption to show, and "0"
                // to collapse the row when there is none.
                return !string.IsNullOrEmpty(ValidRange) ? "Auto" : "0";
            }
        }

        public PredicateType Operator
        {
            get
            {
                return _operator;
            }

            set
            {
                // Setting the same operator raises nothing; a change notifies every flag derived
                // from Operator, and IsTextCondition is left out since it depends only on the
                // element type.
                if (value != _operator)
                {
                    _operator = value;
                    OnPropertyChanged("Operator");
                    OnPropertyChanged("IsBetweenText");
                    OnPropertyChanged("IsBetweenInt");
                    OnPropertyChanged("IsBetweenFloat");
                    OnPropertyChanged("IsMultiSet");
                    OnPropertyChanged("IsTextMode");
                    OnPropertyChanged("IsIntMode");
                    OnPropertyChanged("IsFloatMode");
                }
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (value != _value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        public string Value2
        {
            get { return _value2; }
            set
            {
                if (value != _value2)
                {
                    _value2 = value;
                    OnPropertyChanged("Value2");
                }
            }
        }

        /// <summary>
        /// A BindingList, so adds and removes from the commands and from Init reach bound list
        /// controls.
        /// </summary>
        public BindingList<string> Values { get; private set; }

        public bool IsBetweenText
        {
            get
            {
                return (Operator == PredicateType.Between || Operator == PredicateType.IsNotBetween)
                    && _element.DataType == DataType.String;
            }
        }

        public bool IsBetweenInt
        {
            get
            {
                return (Operator == PredicateType.Between || Operator == PredicateType.IsNotBetween)
                    && _element.DataType == DataType.Long;
            }
        }

        public bool IsBetweenFloat
        {
            get
            {
                return (Operator == PredicateType.Between || Operator == PredicateType.IsNotBetween)
                    && _element.DataType == DataType.Float;
            }
        }

        public bool IsMultiSet
        {
            get
            {
                return Operator == PredicateType.IsIn || Operator == PredicateType.IsNotIn;
            }
        }

        public bool IsTextMode
        {
            get
            {
                // Every operator except Unknown and IsNotUnknown takes an input, so the input for
                // the element's data type is shown; the two unknown operators take no value.
                return Operator != PredicateType.Unknown && Operator != PredicateType.IsNotUnknown
                    && _element.DataType == DataType.String;
            }
        }

        public bool IsIntMode
        {
            get
            {
                return Operator != PredicateType.Unknown && Operator != PredicateType.IsNotUnknown
                    && _element.DataType == DataType.Long;
            }
        }

        public bool IsFloatMode
        {
            get
            {
                return Operator != PredicateType.Unknown && Operator != PredicateType.IsNotUnknown
                    && _element.DataType == DataType.Float;
            }
        }

        public bool IsTextCondition
        {
            get
            {
                // Unlike IsTextMode, this ignores the operator.
                return _element.DataType == DataType.String;
            }
        }

        /// <summary>
        /// Operator before Init runs; it also remains in effect if the stored OperatorType matches
        /// no case in Init.
        /// </summary>
        private PredicateType _operator = PredicateType.Equal;
        private string _value;
        private string _value2;

        /// <summary>
        /// Element to which the predicate is applied.  We are using it to determine the element type.
        /// </summary>
        private ISchemaElement _element;
        #endregion Parameters

        protected override void Init()
        {
            // Cleared first so that calling Init again does not add the list entries twice.
            Values.Clear();

            // Null when Criteria is empty; single-value operators use the first criterion.
            Value = _condition.Criteria.FirstOrDefault();

            // A new condition is undefined and not excluding, and it opens as Equal; the condition
            // itself is left as it is. A condition saved as Unknown cannot be told from a new one
            // and opens as Equal too, while one saved as IsNotUnknown reopens as IsNotUnknown.
            OperatorType operatorType = _condition.OperatorType == OperatorType.Undefined && !_condition.IsExclude
                ? OperatorType.Equals
                : _condition.OperatorType;

            // Each OperatorType plus IsExclude maps to one positive or negated PredicateType, the
            // reverse of Apply; with no default case, an unmatched type keeps the current
            // Operator.
            switch (operatorType)
            {
                case OperatorType.Equals:
                    Operator = _condition.IsExclude ? PredicateType.NotEqual : PredicateType.Equal;
                    break;
                case OperatorType.GreaterThan:
                    Operator = _condition.IsExclude ? PredicateType.NotGreater : PredicateType.Greater;
                    break;
                case OperatorType.LessThan:
                    Operator = _condition.IsExclude ? PredicateType.NotLess : PredicateType.Less;
                    break;
                case OperatorType.ParseString:
                    Operator = _condition.IsExclude ? PredicateType.DoesNotMatch : PredicateType.Matches;
                    break;
                case OperatorType.Undefined:
                    Operator = _condition.IsExclude ? PredicateType.IsNotUnknown : PredicateType.Unknown;
                    break;
                case OperatorType.IsBetween:
                    Operator = _condition.IsExclude ? PredicateType.IsNotBetween : PredicateType.Between;
                    // The upper bound is the second criterion, or null if there is only one;
                    // Value2 is set only here and otherwise keeps its earlier value.
                    Value2 = _condition.Criteria.ElementAtOrDefault(1);
                    break;
                case OperatorType.IsInList:
                    Operator = _condition.IsExclude ? PredicateType.IsNotIn : PredicateType.IsIn;
                    // List conditions keep all criteria in Values, so the entry box is emptied
                    // instead of showing the first one.
                    Value = string.Empty;
                    foreach (var value in _condition.Criteria)
                    {
                        Values.Add(value);
                    }
                    break;
            }
        }

        /// <summary>
        /// Leaves the condition untouched and returns false when CanApply fails; otherwise Criteria
        /// is rebuilt from scratch for the chosen operator.
        /// </summary>
        public override bool Apply()
        {
            if (CanApply())
            {
                // Clearing first keeps criteria of a previous operator from lingering, such as a
                // second bound after switching from Between to Equal.
                _condition.Criteria.Clear();
                switch (Operator)
                {
                    case PredicateType.Equal:
                        _condition.IsExclude = false;
                        _condition.OperatorType = OperatorType.Equals;
                        _condition.Criteria.Add(Value);
                        break;
                    case PredicateType.NotEqual:
                        _condition.IsExclude = true;
                        _condition.OperatorType = OperatorType.Equals;
                        _condition.Criteria.Add(Value);
                        break;
                    case PredicateType.Greater:
                        _condition.IsExclude = false;
                        _condition.OperatorType = OperatorType.GreaterThan;
                        _condition.Criteria.Add(Value);
                        break;
                    case PredicateType.Less:
                        _condition.IsExclude = false;
                        _condition.OperatorType = OperatorType.LessThan;
                        _condition.Criteria.Add(Value);
                        break;
                    case PredicateType.NotLess:
                        _condition.IsExclude = true;
                        _condition.OperatorType = OperatorType.LessThan;
                        _condition.Criteria.Add(Value);
                        break;
                    // A negated comparison is stored as the plain comparison with IsExclude set,
                    // so NotGreater becomes GreaterThan with exclude and Init turns it back into
                    // NotGreater.
                    case PredicateType.NotGreater:
                        _condition.IsExclude = true;
                        _condition.OperatorType = OperatorType.GreaterThan;
                        _condition.Criteria.Add(Value);
                        break;
                    case PredicateType.Matches:
                        _condition.IsExclude = false;
                        _condition.OperatorType = OperatorType.ParseString;
                        _condition.Criteria.Add(Value);
                        break;
                    case PredicateType.DoesNotMatch:
                        _condition.IsExclude = true;
                        _condition.OperatorType = OperatorType.ParseString;
                        _condition.Criteria.Add(Value);
                        break;
                    // The unknown operators store no criteria.
                    case PredicateType.Unknown:
                        _condition.IsExclude = false;
                        _condition.OperatorType = OperatorType.Undefined;
                        break;
                    case PredicateType.IsNotUnknown:
                        _condition.IsExclude = true;
                        _condition.OperatorType = OperatorType.Undefined;
                        break;
                    case PredicateType.IsIn:
                        _condition.IsExclude = false;
                        _condition.OperatorType = OperatorType.IsInList;
                        // Entries are copied in list order, so Init restores them in the same
                        // order.
                        foreach (var value in Values)
                        {
                            _condition.Criteria.Add(value);
                        }
                        break;
                    case PredicateType.IsNotIn:
                        _condition.IsExclude = true;
                        _condition.OperatorType = OperatorType.IsInList;
                        foreach (var value in Values)
                        {
                            _condition.Criteria.Add(value);
                        }
                        break;
                    case PredicateType.Between:
                        _condition.IsExclude = false;
                        _condition.OperatorType = OperatorType.IsBetween;
                        _condition.Criteria.Add(Value);
                        _condition.Criteria.Add(Value2);
                        break;
                    case PredicateType.IsNotBetween:
                        _condition.IsExclude = true;
                        _condition.OperatorType = OperatorType.IsBetween;
                        _condition.Criteria.Add(Value);
                        _condition.Criteria.Add(Value2);
                        break;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Covers the same fourteen operators as Apply; any other value returns false, so Apply
        /// never changes the condition for it.
        /// </summary>
        public override bool CanApply()
        {
            var retVal = false;
            switch (Operator)
            {
                case PredicateType.Equal:
                case PredicateType.NotEqual:
                case PredicateType.Less:
                case PredicateType.NotLess:
                case PredicateType.Greater:
                case PredicateType.NotGreater:
                case PredicateType.Matches:
                case PredicateType.DoesNotMatch:
                    // Only emptiness is checked here; the numeric limits computed in the
                    // constructor are not applied.
                    retVal = IsValidValue(Value);
                    break;
                case PredicateType.Unknown:
                case PredicateType.IsNotUnknown:
                    retVal = true;
                    break;
                case PredicateType.IsIn:
                case PredicateType.IsNotIn:
                    // A list operator needs at least one entry; Value itself is ignored.
                    retVal = Values.Count() > 0;
                    break;
                case PredicateType.Between:
                case PredicateType.IsNotBetween:
                    retVal = IsValidValue(Value) && IsValidValue(Value2);
                    break;
            }
            return retVal;
        }

        private bool IsValidValue(string value)
        {
            // Whitespace counts as valid, since only null and empty are rejected.
            return !string.IsNullOrEmpty(value);
        }

        public bool IsThereClipboardData()
        {
            // Checks the same two formats the paste command reads.
            return Clipboard.ContainsText(TextDataFormat.CommaSeparatedValue) || Clipboard.ContainsText(TextDataFormat.UnicodeText);
        }
    }
}
