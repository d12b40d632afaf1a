/*
 * Holds one vehicle's identity, price, discount and incentive for a data-bound UI, and raises
 * PropertyChanged whenever a property is set. The discount and incentive setters check their text
 * and store it in a normalised form. They also record whether it was valid in iValidVehicle, which
 * is read as a bit field. The constructor runs those two setters first, so a value that won't
 * parse makes construction throw FormatException.
 */
using System;
using System.ComponentModel;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// A DiscountVehicleDetails class represents a vehicle together with its
    /// configured discount and incentive
    /// </summary>
    public class DiscountVehicleDetails : INotifyPropertyChanged
    {
        #region Constructor

        /// <summary>
        /// The other fields are assigned directly, so they raise no notifications here. A null
        /// sDiscount or sIncentive throws NullReferenceException at value.Length in the setter.
        /// </summary>
        public DiscountVehicleDetails(string sDiscount, string sIncentive, string sUID, string sMake, string sModel, string sVersionName, float price)
        {
            SDiscount = sDiscount;
            SIncentive = sIncentive;
            _sUID = sUID;
            _sMake = sMake;
            _sModel = sModel;
            _sVersionName = sVersionName;
            this._price = price;
        }

        #endregion


        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged( string info )
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs( info ));
            }
        }

        /// <summary>
        /// Bit 1 is set when the discount parsed and bit 2 when the incentive parsed, so 3 means
        /// both are valid. Starting from 0, two good setter calls give 3; a later bad incentive
        /// drops it to 1.
        /// </summary>
        private int _iValidVehicle;
        public int iValidVehicle
        {
            get { return _iValidVehicle; }
            set { _iValidVehicle = value; NotifyPropertyChanged( "iValidVehicle" ); }
        }

        private string _sDiscount;
        private string _sIncentive;

        private string _sUID;
        public string UID
        {
            get { return _sUID; }
            set
            {
                _sUID = value;
                NotifyPropertyChanged( "UID" );
            }
        }

        private string _sMake;
        public string Make
        {
            get { return _sMake; }
            set
            {
                _sMake = value;
                NotifyPropertyChanged( "Make" );
            }
        }

        private string _sModel;
        public string Model
        {
            get { return _sModel; }
            set
            {
                _sModel = value;
                NotifyPropertyChanged( "Model" );
            }
        }

        private string _sVersionName;
        public string VersionName
        {
            get { return _sVersionName; }
            set
            {
                _sVersionName = value;
                NotifyPropertyChanged( "VersionName" );
            }
        }

        private float _price;
        public Single Price
        {
            get { return _price; }
            set
            {
                _price = value;
                NotifyPropertyChanged( "Price" );
            }
        }

        /// <summary>
        /// Accepts a number with an optional trailing percent symbol from the current culture. For
        /// example, with a "%" symbol and a "." decimal separator, "12.50%" is stored as "12.5%".
        /// </summary>
        public string SDiscount
        {
            set
            {
                Boolean bPercent = false;
                string sTempAmount = "";
                string sPercentSymbol = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.PercentSymbol;

                // The empty-string check guards the Substring call. Empty input then falls through
                // to TryParse, which rejects it.
                if( value.Length > 0
                    && value.Substring( value.Length - 1, 1 ) == sPercentSymbol )
                {
                    bPercent = true;
                    sTempAmount = value.Substring( 0, value.Length - 1 );
                }
                else
                {
                    sTempAmount = value;
                }

                Single fTempAmount = 0;
                // Parsing uses the current culture, so the decimal separator depends on the user's
                // settings. On failure the old _sDiscount is kept, but bit 1 is cleared before
                // throwing.
                if( !Single.TryParse( sTempAmount, out fTempAmount ) )
                {
                    if( (iValidVehicle & 1) == 1 )
                    {
                        // The bit is tested before subtracting, so bit 2 is never disturbed.
                        iValidVehicle -= 1;
                    }

                    throw new FormatException();
                }

                // Rewrites the number in its default float form, which drops formatting such as
                // trailing zeros.
                _sDiscount = fTempAmount.ToString();

                if( bPercent )
                {
                    _sDiscount += sPercentSymbol;
                }

                NotifyPropertyChanged( "SDiscount" );

                // The bit test stops repeated successful sets from adding 1 more than once.
                if( ( iValidVehicle & 1 ) == 0 )
                {
                    iValidVehicle += 1;
                }
            }
            get
            {
                return _sDiscount;
            }
        }


        /// <summary>
        /// Works the same way as SDiscount, but tracks its validity in bit 2 of iValidVehicle.
        /// </summary>
        public string SIncentive
        {
            set
            {
                Boolean bPercent = false;
                string sTempAmount = "";
                string sPercentSymbol = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.PercentSymbol;

                if( value.Length > 0
                    && value.Substring( value.Length - 1, 1 ) == sPercentSymbol )
                {
                    bPercent = true;
                    sTempAmount = value.Substring( 0, value.Length - 1 );
                }
                else
                {
                    sTempAmount = value;
                }

                Single fTempAmount = 0;
                // On failure the previous _sIncentive stays in place, and bit 2 is cleared before
                // the FormatException.
                if( !Single.TryParse( sTempAmount, out fTempAmount ) )
                {
                    if( ( iValidVehicle & 2 ) == 2 )
                    {
                        iValidVehicle -= 2;
                    }

                    throw new FormatException();
                }

                _sIncentive = fTempAmount.ToString();

                if( bPercent )
                {
                    _sIncentive += sPercentSymbol;
                }

                NotifyPropertyChanged( "SIncentive" );

                // Adds 2 only when bit 2 is clear, so the value stays within 0 to 3.
                if( ( iValidVehicle & 2 ) == 0 )
                {
                    iValidVehicle += 2;
                }
            }
            get
            {
                return _sIncentive;
            }
        }
    }
}
