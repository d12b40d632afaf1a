/*
 * Wraps one IAttributeValue for display, exposing its attribute's code and description and a
 * collection of its values. The constructor copies the values once. For date and float attributes
 * it replaces them with formatted strings, so anyone reading Values later sees text rather than
 * typed values for those two types.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace EVVOTIA.V5.Core.UI.OptionViewer
{
    public class AttributeViewModel : Notifier
    {
        private IAttributeValue _attributeValue;
        /// <summary>
        /// Holds raw values for most data types, but strings after construction for DATE and
        /// NUMERICFLOAT attributes.
        /// </summary>
        private ObservableCollection<object> _attributeVals;

        public string Code { get { return string.Format("{0}", _attributeValue.Attribute.Code); } }
        public string Description { get { return _attributeValue.Attribute.Description; } }
        public IAttributeValue AttributeValue { get { return _attributeValue; } }

        /// <summary>
        /// Values returned from the API are typed, they are formated based on type.
        /// </summary>
        public ObservableCollection<object> Values
        {
            get
            {
                return _attributeVals;
            }
            set
            {
                // Replacing the whole collection raises a change notification; editing items in
                // place relies on the collection's own events instead.
                _attributeVals = value;
                OnPropertyChanged("Values");
            }
        }

        #region Constructors

        /// <summary>
        /// This constructor takes only one argument - the Attribute Value interface.
        /// It will use GetValues() method internally to fill the collection.
        /// </summary>
        public AttributeViewModel(IAttributeValue attributeValue)
        {
            _attributeValue = attributeValue;

            // Only GetValue() is checked; when it returns null the collection starts empty and
            // GetValues() is never called.
            if (_attributeValue.GetValue() == null)
            {
                _attributeVals = new ObservableCollection<object>();
            }
            else
            {
                _attributeVals = new ObservableCollection<object>(_attributeValue.GetValues());

                // Conversion: formating dates accordingly, rounding up decimals as required.
                switch (_attributeValue.Attribute.DataType)
                {
                    case DataType.DATE:
                        ObservableCollection<object> dates = new ObservableCollection<object>();
                        foreach (object d in _attributeVals)
                        {
                            // Each value must be a boxed DateTime or this unboxing cast throws;
                            // ToShortDateString follows the current culture.
                            DateTime dt = (DateTime)d;
                            dates.Add(dt.ToShortDateString());
                        }
                        _attributeVals = dates;
                        break;
                    case DataType.NUMERICFLOAT:
                        ObservableCollection<object> floats = new ObservableCollection<object>();
                        foreach (object f in _attributeVals)
                        {
                            // Values must be boxed floats, so a boxed double throws here.
                            // Precision picks the decimal places: with Precision 2 the format is
                            // "F2", and 3.14159f becomes "3.14".
                            float fl = (float)f;
                            floats.Add(fl.ToString("F" + _attributeValue.Attribute.Precision.ToString()));
                        }
                        _attributeVals = floats;
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}
