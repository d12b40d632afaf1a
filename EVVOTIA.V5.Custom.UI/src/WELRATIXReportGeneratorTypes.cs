/*
 * Holds the rows and options of a report generator as small property bags, each exposed to COM
 * through an automatically generated dual class interface. Every property setter stores its value
 * and then raises PropertyChanged with the property's own name, so a listener such as a data
 * binding sees each change. The country price type also keeps a numeric price code and its display
 * text in step. The other classes keep their properties independent of one another.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace EVVOTIA.V5.Custom.UI
{
	/// <summary>
	/// With AutoDual, the public members of each class form an interface layout that early-bound
	/// COM clients rely on. Adding, removing or reordering members here changes that layout for
	/// them.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public class WELRATIXReportGeneratorCountryPriceType : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Checks for subscribers first, because raising the event with none attached would invoke
		/// a null delegate and throw. With no listeners the call does nothing.
		/// </summary>
		protected void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)			
				PropertyChanged(this, new PropertyChangedEventArgs(info));		
		}

		private string _sCountryCode;
		public string sCountryCode
		{
			get
			{
				return _sCountryCode;
			}

			set
			{
				_sCountryCode = value;
				NotifyPropertyChanged("sCountryCode");
			}
		}

		private string _sCountryName;
		public string sCountryName
		{
			get
			{
				return _sCountryName;
			}

			set
			{
				_sCountryName = value;
				NotifyPropertyChanged("sCountryName");
			}
		}

		private int _lPriceType;
		public int lPriceType
		{
			get
			{
				return _lPriceType;
			}

			set
			{
				_lPriceType = value;
				NotifyPropertyChanged("lPriceType");

				// Only the four codes below map to text, and any other value leaves the previous
				// text in place. For example, setting 903 gives "Base Price", and a later 905
				// still shows "Base Price". The text goes straight into its field, so only the
				// lPriceType notification is raised here.
				if (_lPriceType == 902)
					_sPriceType = "Retail Price";
				else if (_lPriceType == 903)
					_sPriceType = "Base Price";
				else if (_lPriceType == 904)
					_sPriceType = "Country Specific Price";
				else if (_lPriceType == 906)
					_sPriceType = "Retail Price Including Delivery";
			}
		}

		
		private string _sPriceType;
		public string sPriceType
		{
			get
			{
				return _sPriceType;
			}

			set
			{
				_sPriceType = value;
				NotifyPropertyChanged("sPriceType");

				// The comparisons are exact and case-sensitive. Text that matches none of the four
				// names, or null, is stored but leaves the code unchanged. The code is written
				// straight to its field, so it gets no notification of its own.
				if (_sPriceType == "Retail Price")
					_lPriceType = 902;
				if (_sPriceType == "Base Price")
					_lPriceType = 903;
				if (_sPriceType == "Country Specific Price")
					_lPriceType = 904;
				if (_sPriceType == "Retail Price Including Delivery")
					_lPriceType = 906;					
			}
		}
	}

	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public class WELRATIXReportGeneratorRegistrationType
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(info));
		}

		private string _sRegistrationCode;
		public string sRegistrationCode
		{
			get
			{
				return _sRegistrationCode;
			}

			set
			{
				_sRegistrationCode = value;
				NotifyPropertyChanged("sRegistrationCode");
			}
		}

		private string _sRegistrationType;
		public string sRegistrationType
		{
			get
			{
				return _sRegistrationType;
			}

			set
			{
				_sRegistrationType = value;
				NotifyPropertyChanged("sRegistrationType");
			}
		}

		/// <summary>
		/// Marks whether this registration is picked. The class holds only this one flag, so
		/// gathering the selected registrations happens outside it.
		/// </summary>
		private bool _bSelected;
		public bool bSelected
		{
			get
			{
				return _bSelected;
			}

			set
			{
				_bSelected = value;
				NotifyPropertyChanged("bSelected");
			}
		}
	}

	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public class WELRATIXReportGeneratorSchemas : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(info));
		}

		private string _sSubject;
		public string sSubject
		{
			get
			{
				return _sSubject;
			}

			set
			{
				_sSubject = value;
				NotifyPropertyChanged("sSubject");
			}
		}

		private string _sItem;
		public string sItem
		{
			get
			{
				return _sItem;
			}

			set
			{
				_sItem = value;
				NotifyPropertyChanged("sItem");
			}
		}


		private string _sAttrib;
		public string sAttrib
		{
			get
			{
				return _sAttrib;
			}

			set
			{
				_sAttrib = value;
				NotifyPropertyChanged("sAttrib");
			}
		}

		private string _sRows;
		public string sRows
		{
			get
			{
				return _sRows;
			}

			set
			{
				_sRows = value;
				NotifyPropertyChanged("sRows");
			}
		}
	}
		
	/// <summary>
	/// Unlike WELRATIXReportGeneratorCountryPriceType, code and name here are set independently and
	/// never kept in step.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public class WELRATIXReportGeneratorPriceType : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(info));
		}


		private int _lPriceType;
		public int lPriceType
		{
			get
			{
				return _lPriceType;
			}

			set
			{
				_lPriceType = value;
				NotifyPropertyChanged("lPriceType");
			}
		}


		private string _sPriceType;
		public string sPriceType
		{
			get
			{
				return _sPriceType;
			}

			set
			{
				_sPriceType = value;
				NotifyPropertyChanged("sPriceType");
			}
		}		
	}

	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public class WELRATIXReportGeneratorSettings
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(info));
		}

		/// <summary>
		/// The flag, the period count and the date string are stored exactly as given, with no
		/// range or format check. Setting the flag changes no other value in this class.
		/// </summary>
		private bool _pbUseCustomPriceType;
		public bool pbUseCustomPriceType
		{
			get
			{
				return _pbUseCustomPriceType;
			}

			set
			{
				_pbUseCustomPriceType = value;
				NotifyPropertyChanged("pbUseCustomPriceType");
			}
		}

		private int _piVolumesPeriods;
		public int piVolumesPeriods
		{
			get
			{
				return _piVolumesPeriods;
			}

			set
			{
				_piVolumesPeriods = value;
				NotifyPropertyChanged("piVolumesPeriods");
			}
		}

		private string _psVolumesDate;
		public string psVolumesDate
		{
			get
			{
				return _psVolumesDate;
			}

			set
			{
				_psVolumesDate = value;
				NotifyPropertyChanged("psVolumesDate");
			}
		}
	}

	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public class WELRATIXReportGeneratorVolumesPeriod
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(info));
		}

		private string _sVolumesPeriod;
		public string sVolumesPeriod
		{
			get
			{
				return _sVolumesPeriod;
			}

			set
			{
				_sVolumesPeriod = value;
				NotifyPropertyChanged("sVolumesPeriod");
			}
		}

		/// <summary>
		/// Each period carries its own selection flag, so several periods can be selected at once.
		/// Nothing here limits how many flags are true.
		/// </summary>
		private bool _bSelected;
		public bool bSelected
		{
			get
			{
				return _bSelected;
			}

			set
			{
				_bSelected = value;
				NotifyPropertyChanged("bSelected");
			}
		}
	}
}
