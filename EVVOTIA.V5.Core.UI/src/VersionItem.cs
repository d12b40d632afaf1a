/*
 * Wraps a vehicle together with a country code, make and model so it can be shown and checked in a
 * list. The editable properties raise change notifications only when their value actually changes.
 * UID and DataDate are read first from the vehicle's schema values of the matching schema type and
 * fall back to the vehicle's own fields. Availability looks up schema element 141 in the values or
 * the header, and when that is missing it classifies the UID by its digit count and first digit.
 * Data is a dictionary that each item carries for extra values.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVVOTIA.V5.Core.UI
{
    public class VersionItem : Notifier
    {
        #region .ctor

        /// <summary>
        /// Copy constructor: the copy shares the source's vehicle and the same Data dictionary
        /// instance, so entries written through either item are visible through both.
        /// </summary>
        public VersionItem(VersionItem item)
        {
            CountryEvvotiaCode = item.CountryEvvotiaCode;
            Make = item.Make;
            Model = item.Model;
            _vehicle = item.Vehicle;
            Data = item.Data;
        }

        public VersionItem(string countryEvvotiaCode, string make, string model, IVehicle vehicle)
        {
            CountryEvvotiaCode = countryEvvotiaCode;
            Make = make;
            Model = model;
            _vehicle = vehicle;
            Data = new Dictionary<string, object>();
        }

        /// <summary>
        /// Country code, make and model are left null.
        /// </summary>
        public VersionItem(IVehicle vehicle)
        {
            _vehicle = vehicle;
            Data = new Dictionary<string, object>();
        }

        #endregion .ctor

        #region Properties

        private IVehicle _vehicle;

        public string CountryEvvotiaCode
        {
            get { return _countryEvvotiaCode; }
            set
            {
                if (_countryEvvotiaCode != value)
                {
                    _countryEvvotiaCode = value;
                    OnPropertyChanged("CountryEvvotiaCode");
                }
            }
        }

        public int UID
        {
            get
            {
                // -1 marks that no value was found, so a schema value that itself holds -1 is
                // handled the same way.
                var uid = -1;
                _vehicle.SchemaValues.FirstOrDefault(v => v.SchemaElement.SchemaType == SchemaType.VEHICLE).IfNotNull(v =>
                {
                    uid = v.GetValue<int>().Value;
                });

                // The vehicle's own UID is used only when it is positive; if neither source gives
                // a value, the result stays -1.
                if (uid == -1 && _vehicle.UID > 0)
                {
                    uid = _vehicle.UID;
                }

                return uid;
            }
        }

        public int DataDate
        {
            get
            {
                // When no schema value is found, datadate stays default(DateTime) and the
                // conversion below is skipped.
                var datadate = new DateTime();
                int DataDateInt = -1;
                _vehicle.SchemaValues.FirstOrDefault(v => v.SchemaElement.SchemaType == SchemaType.DATADATE).IfNotNull(v =>
                {
                    datadate = v.GetValue<DateTime>().Value;
                });
                // A date formats as eight yyyyMMdd digits, and that number always fits in an int.
                if (datadate != default(DateTime))
                    int.TryParse(datadate.ToString("yyyyMMdd"), out DataDateInt);

                // This is the same fallback as UID: the vehicle's DataDate is used only when it is
                // positive.
                if (DataDateInt == -1 && _vehicle.DataDate > 0)
                {
                    DataDateInt = _vehicle.DataDate;
                }

                return DataDateInt;
            }
        }

        private string _countryEvvotiaCode;

        public string Make
        {
            get { return _make; }
            set
            {
                if (_make != value)
                {
                    _make = value;
                    OnPropertyChanged("Make");
                }
            }
        }

        private string _make;

        public string Model
        {
            get { return _model; }
            set
            {
                if (_model != value)
                {
                    _model = value;
                    OnPropertyChanged("Model");
                }
            }
        }

        private string _model;

        public string Availability
        {
            get
            {
                string str = "";
                // User-defined vehicles skip the lookup and show a translated language string
                // instead.
                if (!_vehicle.IsUDV)
                {
                    // A schema value wins over a header value for element 141.
                    var availability = _vehicle.SchemaValues.FirstOrDefault(v => v.SchemaElement.Id == 141) ??
                                       _vehicle.Header.FirstOrDefault(v => v.SchemaElement.Id == 141);
                    if (availability != null)
                    {
                        str = availability.GetValue().ToString();
                    }
                    else
                    {
                        if (this.UID <= 0)
                        {
                            str = VersionAvailability.NONE.Translate();
                        }

                        string uidString = this.UID.ToString();

                        // The UID's decimal text decides the result. With seven or more digits the
                        // first digit picks it: 7, 8 or 9 give stand-alone, 1, 2 or 5 give
                        // historical, and 3, 4 or 6 give parent. Exactly six digits give
                        // stand-alone, and fewer give NOT. For example, 8123456 gives StandAlone
                        // and 12345 gives NOT. A first character with no case leaves str as it
                        // was.
                        if (uidString.Length >= 7)
                        {
                            switch (uidString[0])
                            {
                                case '7':
                                case '8':
                                case '9':
                                    str = VersionAvailability.StandAlone.Translate();
                                    break;

                                case '1':
                                case '2':
                                case '5':
                                    str = VersionAvailability.Historical.Translate();
                                    break;

                                case '3':
                                case '4':
                                case '6':
                                    str = VersionAvailability.Parent.Translate();
                                    break;
                            }
                        }
                        else if (uidString.Length == 6)
                        {
                            str = VersionAvailability.StandAlone.Translate();
                        }
                        else if (uidString.Length < 6)
                        {
                            str = VersionAvailability.NOT.Translate();
                        }
                    }
                }
                else
                {
                    str = LanguageManager.GetLanguageString("KeyUserDefined_2");
                }

                return str;
            }
        }

        public IVehicle Vehicle
        {
            get { return _vehicle; }
        }

        /// <summary>
        /// The copy constructor copies neither this flag nor IsBenchmark, so a copy starts
        /// unchecked and not marked as a benchmark.
        /// </summary>
        public bool IsChecked
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        private bool _isSelected;

        public bool IsBenchmark
        {
            get { return _isBenchmark; }
            set
            {
                if (_isBenchmark != value)
                {
                    _isBenchmark = value;
                    OnPropertyChanged("IsBenchmark");
                }
            }
        }

        private bool _isBenchmark;

        /// <summary>
        /// Every constructor assigns this dictionary, so it is non-null on every item; only
        /// constructors can replace it.
        /// </summary>
        public Dictionary<string, object> Data { get; private set; }

        #endregion Properties
    }
}
