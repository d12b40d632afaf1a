namespace EVVOTIA.V5.Custom.UI
{
	using System;
	using System.ComponentModel;
	using System.Globalization;

	/// <summary>
	/// This class hold data for Discount transaction details
	/// </summary>
	public class BMWFSVAADiscountVehicleDetails : INotifyPropertyChanged
	{
		private PropertyChangedEventHandler _propertyChanged;

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// Lock-free subscribe: if another thread changed the handler list between the read
				// and the swap, the loop retries, so no concurrent add or remove is lost.
				PropertyChangedEventHandler handler = this._propertyChanged;
				PropertyChangedEventHandler comparand; 
				do
				{
					comparand = handler;
					PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(comparand, value);
					handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this._propertyChanged, value2, comparand);
				} 
				while (handler != comparand);
			}
			remove
			{
				// Same retry loop as add, for unsubscribe.
				PropertyChangedEventHandler handler = this._propertyChanged;
				PropertyChangedEventHandler comparand;
				do
				{
					comparand = handler;
					PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(comparand, value);
					handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this._propertyChanged, value2, comparand);
				}
				while (handler != comparand);
			}
		}

		/// <summary>
		/// Notifies the property changed.
		/// </summary>
		/// <param name="info">The information.</param>
		private void NotifyPropertyChanged(string info)
		{
			// Nothing is raised while there are no subscribers.
			if (this._propertyChanged != null)
			{
				this._propertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

        /// <summary>
        /// Vehicle's Discount
        /// </summary>
        private string _sDiscount;

        /// <summary>
        /// Vehicle's Incentive
        /// </summary>
        private string _sIncentive;

        /// <summary>
        /// Vehicle's UID
        /// </summary>
        private string _sUID;

        /// <summary>
        /// Vehicle's Model
        /// </summary>
        private string _sModel;

        /// <summary>
        /// Vehicle's Make
        /// </summary>
        private string _sMake;

        /// <summary>
        /// Vehicle's Version Name
        /// </summary>
        private string _sVersionName;

		/// <summary>
		/// Price of Vehicle
		/// </summary>
		private float _price;

		/// <summary>
        /// Initializes a new instance of the <see cref="BMWFSVAADiscountVehicleDetails"/> class.
        /// </summary>
        /// <param name="sDiscount">Vehicle's Discount</param>
        /// <param name="sIncentive">Vehicle's Incentive</param>
        /// <param name="sUID">Vehicle's UID</param>
        /// <param name="sMake">Vehicle's Make</param>
        /// <param name="sModel">Vehicle's Model</param>
		/// <param name="sVersionName">Vehicle's Version Name</param>
		/// <param name="price">Price of Vehicle</param>
		public BMWFSVAADiscountVehicleDetails(string sDiscount, string sIncentive,
            string sUID, string sMake, string sModel, string sVersionName, float price)
        {
            // Assigned through the setters rather than the fields, so both entries are validated
            // and their bits set. A non-numeric entry makes construction throw FormatException,
            // and a null one fails on value.Length.
            SDiscount = sDiscount;
            SIncentive = sIncentive;
            _sUID = sUID;
            _sMake = sMake;
            _sModel = sModel;
            _sVersionName = sVersionName;
			_price = price;
        }

		/// <summary>
		/// Bit flags: 1 is set while the discount entry is valid and 2 while the incentive entry is
		/// valid, so 3 means both are valid. Each setter touches only its own bit.
		/// </summary>
		private int _iValidVehicle;
		public int iValidVehicle
		{
			get
			{
				return _iValidVehicle;
			}
			set
			{
				_iValidVehicle = value;
				NotifyPropertyChanged("iValidVehicle");
			}
		}

        /// <summary>
        /// Gets or Sets UID
        /// </summary>
        public string UID
        {
            get
            {
                return _sUID;
            }

            set
            {
                _sUID = value;
                NotifyPropertyChanged("UID");
            }
        }

        /// <summary>
        /// Gets or Sets Make
        /// </summary>
        public string Make
        {
            get
            {
                return _sMake;
            }

            set
            {
                _sMake = value;
                NotifyPropertyChanged("Make");
            }
        }

        /// <summary>
        /// Gets or Sets Model
        /// </summary>
        public string Model
        {
            get
            {
                return _sModel;
            }

            set
            {
                _sModel = value;
                NotifyPropertyChanged("Model");
            }
        }

        /// <summary>
        /// Gets or Sets Version Name
        /// </summary>
        public string VersionName
        {
            get
            {
                return _sVersionName;
            }

            set
            {
                _sVersionName = value;
                NotifyPropertyChanged("VersionName");
            }
        }

		/// <summary>
		/// Gets or Sets Price
		/// </summary>
		public float Price
		{
			get
			{
				return _price;
			}

			set
			{
				_price = value;
				NotifyPropertyChanged("Price");
			}
		}

		/// <summary>
		/// Gets or Sets Discount
		/// </summary>
		public string SDiscount
		{
			get
			{
				return _sDiscount;
			}

			set
			{
                // Only a trailing percent symbol of the current culture marks a percentage. For
                // example "10.50%" parses as 10.50 and is stored as "10.5%". A lone "%" leaves an
                // empty string, which fails to parse, as does an empty entry.
                bool bIsPercenatge = false;
                string sTmpDisc = "";
                string sPercentString = CultureInfo.CurrentCulture.NumberFormat.PercentSymbol;

                //If discount is a percentage, remove '%' character and convert amount to float
                if (value.Length > 0 && value.Substring(value.Length - 1, 1) == sPercentString)
                {
                    bIsPercenatge = true;
                    sTmpDisc = value.Substring(0, value.Length - 1);
                }
                else
                    sTmpDisc = value;

                //Validate entry is a float
                float fResult = 0;
                // On failure the stored discount is left unchanged and the exception reaches the
                // caller. The bit is tested before subtracting, so a repeated failure never
                // removes it twice.
                if (!float.TryParse(sTmpDisc, out fResult))
				{
					//Re-evaluate valid vehicle
					if ((iValidVehicle & 1) == 1)
						iValidVehicle -= 1;

					//Throw exception to revert entry
					throw new FormatException();
				}
				else
				{
                    // The normalized number replaces the entry. Parsing and ToString both use the
                    // current culture, so the decimal separator stays consistent.
                    _sDiscount = fResult.ToString();

                    if (bIsPercenatge)
                        _sDiscount += sPercentString;

					// Raised before the bit is set, so listeners see the new text before
					// iValidVehicle changes.
					NotifyPropertyChanged("SDiscount");

					//Re-evaluate valid vehicle
					if ((iValidVehicle & 1) == 0)
						iValidVehicle += 1;
				}
			}
		}

		/// <summary>
		/// Gets or Sets Incentive
		/// </summary>
		public string SIncentive
		{
			get
			{
				return _sIncentive;
			}

			set
			{
                // Same rules as SDiscount, but tracked with bit 2.
                bool bIsPercenatge = false;
                string sTmpIncentive = "";
                string sPercentString = CultureInfo.CurrentCulture.NumberFormat.PercentSymbol;

                //If incentive is a percentage, remove '%' character and convert amount to float
                if (value.Length > 0 && value.Substring(value.Length - 1, 1) == sPercentString)
                {
                    bIsPercenatge = true;
                    sTmpIncentive = value.Substring(0, value.Length - 1);
                }
                else
                    sTmpIncentive = value;

                //Validate entry is a float
                float fResult = 0;
                if (!float.TryParse(sTmpIncentive, out fResult))
				{
					//Re-evaluate valid vehicle
					if ((iValidVehicle & 2) == 2)
						iValidVehicle -= 2;

					//Throw exception to revert entry
					throw new FormatException();
				}
				else
				{
                    _sIncentive = fResult.ToString();

                    if (bIsPercenatge)
                        _sIncentive += sPercentString;

					NotifyPropertyChanged("SIncentive");

					//Re-evaluate valid vehicle
					if ((iValidVehicle & 2) == 0)
						iValidVehicle += 2;
				}
			}
		}

    }
}
