/*
 * Holds the state of a value analysis dialog and the rows it shows, as WPF-bindable, COM-visible
 * data classes. SelrozoNAValueAnalysisSettings stores the dialog options, many of them as a value
 * plus a matching enable flag, and SelrozoNAValueAnalysisHeaderInformation extends it with column
 * metadata that notifies through both its own and the inherited event. The incentives settings,
 * price-type rows and value-sheet rows are separate notifying classes.
 * SelrozoNAValueAnalysisVehicleDetails holds one vehicle's values and looks up a historical price
 * for a schema and date in its Prices array. The types hold no shared state and impose no call
 * order, except that Prices must be set before PriceValue runs.
 */
using System.Runtime.InteropServices;
using System;
using EVVOTIA.V5.Shared.Settings;
using System.ComponentModel;
using Syncfusion.Windows.Shared;
using System.Windows;

namespace EVVOTIA.V5.Custom.UI
{
	#region Main Classes

	/// <summary>
	/// Every setter stores the value and then raises PropertyChanged with the property's own name,
	/// with no equality check, so assigning the value a property already holds still notifies.
	/// Option values and their enable flags (for example CompareToBenchmark and
	/// IsCompareToBenchmarkEnable) are separate fields that no setter ties together, so a value can
	/// be true while its flag is false, and callers must keep the pairs consistent.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
	public class SelrozoNAValueAnalysisSettings : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Does nothing when no handler is attached. It is protected so a derived class can raise
		/// this event; SelrozoNAValueAnalysisHeaderInformation reaches it through
		/// base.NotifyPropertyChanged.
		/// </summary>
		protected void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		private string _sDialogTitle;

		public string sDialogTitle
		{
			get
			{
				return _sDialogTitle;
			}

			set
			{
				_sDialogTitle = value;
				// The literal must match the property name exactly, because WPF bindings match on
				// this string. A renamed property with an old literal leaves bound controls
				// showing stale values and raises no error.
				NotifyPropertyChanged("sDialogTitle");
			}
		}

		private bool _bIsPriceTypesEnabled;

		public bool bIsPriceTypesEnabled
		{
			get
			{
				return _bIsPriceTypesEnabled;
			}

			set
			{
				_bIsPriceTypesEnabled = value;
				NotifyPropertyChanged("bIsPriceTypesEnabled");
			}
		}

		private bool _DisplayValueSetDetails;

		public bool DisplayValueSetDetails
		{
			get
			{
				return _DisplayValueSetDetails;
			}

			set
			{
				_DisplayValueSetDetails = value;
				NotifyPropertyChanged("DisplayValueSetDetails");
			}
		}

		private bool _IsCompareToBenchmarkEnable;

		public bool IsCompareToBenchmarkEnable
		{
			get
			{
				return _IsCompareToBenchmarkEnable;
			}

			set
			{
				_IsCompareToBenchmarkEnable = value;
				NotifyPropertyChanged("IsCompareToBenchmarkEnable");
			}
		}

		private bool _CompareToBenchmark;

		/// <summary>
		/// The setter does not consult IsCompareToBenchmarkEnable, so disabling the option does not
		/// clear a previously set true value.
		/// </summary>
		public bool CompareToBenchmark
		{
			get
			{
				return _CompareToBenchmark;
			}

			set
			{
				_CompareToBenchmark = value;
				NotifyPropertyChanged("CompareToBenchmark");
			}
		}

		private bool _IsPbCompareToAverageExcludingBenchmarkEnable;

		public bool IsPbCompareToAverageExcludingBenchmarkEnable
		{
			get
			{
				return _IsPbCompareToAverageExcludingBenchmarkEnable;
			}

			set
			{
				_IsPbCompareToAverageExcludingBenchmarkEnable = value;
				NotifyPropertyChanged("IsPbCompareToAverageExcludingBenchmarkEnable");
			}
		}

		private bool _PbCompareToAverageExcludingBenchmark;

		public bool PbCompareToAverageExcludingBenchmark
		{
			get
			{
				return _PbCompareToAverageExcludingBenchmark;
			}

			set
			{
				_PbCompareToAverageExcludingBenchmark = value;
				NotifyPropertyChanged("PbCompareToAverageExcludingBenchmark");
			}
		}

		private bool _PbCompareToAverage;

		public bool PbCompareToAverage
		{
			get
			{
				return _PbCompareToAverage;
			}

			set
			{
				_PbCompareToAverage = value;
				NotifyPropertyChanged("PbCompareToAverage");
			}
		}

		private bool _IsPbCompareToAverageEnable;

		public bool IsPbCompareToAverageEnable
		{
			get
			{
				return _IsPbCompareToAverageEnable;
			}

			set
			{
				_IsPbCompareToAverageEnable = value;
				NotifyPropertyChanged("IsPbCompareToAverageEnable");
			}
		}

		private bool _PbIndexBasedOn100Set;

		public bool PbIndexBasedOn100Set
		{
			get
			{
				return _PbIndexBasedOn100Set;
			}

			set
			{
				_PbIndexBasedOn100Set = value;
				NotifyPropertyChanged("PbIndexBasedOn100Set");
			}
		}

		private bool _IsPbIndexBasedOn100SetEnable;

		public bool IsPbIndexBasedOn100SetEnable
		{
			get
			{
				return _IsPbIndexBasedOn100SetEnable;
			}

			set
			{
				_IsPbIndexBasedOn100SetEnable = value;
				NotifyPropertyChanged("IsPbIndexBasedOn100SetEnable");
			}
		}

		private bool _PbIncludeIncentives;

		/// <summary>
		/// Stored apart from IncludeIncentives below; setting one leaves the other unchanged.
		/// </summary>
		public bool PbIncludeIncentives
		{
			get
			{
				return _PbIncludeIncentives;
			}

			set
			{
				_PbIncludeIncentives = value;
				NotifyPropertyChanged("PbIncludeIncentives");
			}
		}

		private bool _IsOptUseBenchmarkValueEnable;

		public bool IsOptUseBenchmarkValueEnable
		{
			get
			{
				return _IsOptUseBenchmarkValueEnable;
			}

			set
			{
				_IsOptUseBenchmarkValueEnable = value;
				NotifyPropertyChanged("IsOptUseBenchmarkValueEnable");
			}
		}

		private bool _UseBenchmarkValue;

		public bool UseBenchmarkValue
		{
			get
			{
				return _UseBenchmarkValue;
			}

			set
			{
				_UseBenchmarkValue = value;
				NotifyPropertyChanged("UseBenchmarkValue");
			}
		}

		private bool _IsUseZeroValueEnable;

		public bool IsUseZeroValueEnable
		{
			get
			{
				return _IsUseZeroValueEnable;
			}

			set
			{
				_IsUseZeroValueEnable = value;
				NotifyPropertyChanged("IsUseZeroValueEnable");
			}
		}

		private bool _UseZeroValue;

		public bool UseZeroValue
		{
			get
			{
				return _UseZeroValue;
			}

			set
			{
				_UseZeroValue = value;
				NotifyPropertyChanged("UseZeroValue");
			}
		}

		private bool _IsDiscardItemFromAnalysisEnable;

		public bool IsDiscardItemFromAnalysisEnable
		{
			get
			{
				return _IsDiscardItemFromAnalysisEnable;
			}

			set
			{
				_IsDiscardItemFromAnalysisEnable = value;
				NotifyPropertyChanged("IsDiscardItemFromAnalysisEnable");
			}
		}

		private bool _DiscardItemFromAnalysis;

		public bool DiscardItemFromAnalysis
		{
			get
			{
				return _DiscardItemFromAnalysis;
			}

			set
			{
				_DiscardItemFromAnalysis = value;
				NotifyPropertyChanged("DiscardItemFromAnalysis");
			}
		}

		private bool _IsIncludeIncentivesEnable;

		public bool IsIncludeIncentivesEnable
		{
			get
			{
				return _IsIncludeIncentivesEnable;
			}

			set
			{
				_IsIncludeIncentivesEnable = value;
				NotifyPropertyChanged("IsIncludeIncentivesEnable");
			}
		}

		private bool _IncludeIncentives;

		public bool IncludeIncentives
		{
			get
			{
				return _IncludeIncentives;
			}

			set
			{
				_IncludeIncentives = value;
				NotifyPropertyChanged("IncludeIncentives");
			}
		}

		private bool _TakeRateAdjusted;

		/// <summary>
		/// Independent of bTakeRateAdjusted on SelrozoNAValueAnalysisIncentivesSettings; the two
		/// classes keep their own copies.
		/// </summary>
		public bool TakeRateAdjusted
		{
			get
			{
				return _TakeRateAdjusted;
			}

			set
			{
				_TakeRateAdjusted = value;
				NotifyPropertyChanged("TakeRateAdjusted");
			}
		}

		private bool _TakeRateAdjustedEnabled;

		public bool TakeRateAdjustedEnabled
		{
			get
			{
				return _TakeRateAdjustedEnabled;
			}

			set
			{
				_TakeRateAdjustedEnabled = value;
				NotifyPropertyChanged("TakeRateAdjustedEnabled");
			}
		}

		private bool _OutputIncentiveCalculations;

		public bool OutputIncentiveCalculations
		{
			get
			{
				return _OutputIncentiveCalculations;
			}

			set
			{
				_OutputIncentiveCalculations = value;
				NotifyPropertyChanged("OutputIncentiveCalculations");
			}
		}

		private bool _OutputIncentiveExclusions;

		public bool OutputIncentiveExclusions
		{
			get
			{
				return _OutputIncentiveExclusions;
			}

			set
			{
				_OutputIncentiveExclusions = value;
				NotifyPropertyChanged("OutputIncentiveExclusions");
			}
		}

		private bool _IsOptRetailPriceEnabled;

		public bool IsOptRetailPriceEnabled
		{
			get
			{
				return _IsOptRetailPriceEnabled;
			}

			set
			{
				_IsOptRetailPriceEnabled = value;
				NotifyPropertyChanged("IsOptRetailPriceEnabled");
			}
		}

		private bool _IsOptBasePriceEnabled;

		public bool IsOptBasePriceEnabled
		{
			get
			{
				return _IsOptBasePriceEnabled;
			}

			set
			{
				_IsOptBasePriceEnabled = value;
				NotifyPropertyChanged("IsOptBasePriceEnabled");
			}
		}

		private bool _IsOptCountrySpecificPriceEnabled;

		public bool IsOptCountrySpecificPriceEnabled
		{
			get
			{
				return _IsOptCountrySpecificPriceEnabled;
			}

			set
			{
				_IsOptCountrySpecificPriceEnabled = value;
				NotifyPropertyChanged("IsOptCountrySpecificPriceEnabled");
			}
		}

		private string _PsDefaultCurrencyCode;

		public string PsDefaultCurrencyCode
		{
			get
			{
				return _PsDefaultCurrencyCode;
			}

			set
			{
				_PsDefaultCurrencyCode = value;
				NotifyPropertyChanged("PsDefaultCurrencyCode");
			}
		}

		private string _PsDefaultValueSet;

		public string PsDefaultValueSet
		{
			get
			{
				return _PsDefaultValueSet;
			}

			set
			{
				_PsDefaultValueSet = value;
				NotifyPropertyChanged("PsDefaultValueSet");
			}
		}

		private int _PiValueSetSheetNameIndex;

		/// <summary>
		/// Accepts any int without a range check and defaults to 0, so code that indexes a sheet
		/// list with it must check the bounds first.
		/// </summary>
		public int PiValueSetSheetNameIndex
		{
			get
			{
				return _PiValueSetSheetNameIndex;
			}

			set
			{
				_PiValueSetSheetNameIndex = value;
				NotifyPropertyChanged("PiValueSetSheetNameIndex");
			}
		}

		private int _PiValueSetCurrencyIndex;

		public int PiValueSetCurrencyIndex
		{
			get
			{
				return _PiValueSetCurrencyIndex;
			}

			set
			{
				_PiValueSetCurrencyIndex = value;
				NotifyPropertyChanged("PiValueSetCurrencyIndex");
			}
		}

		private string _sIncentivesDialogTitle;

		public string sIncentivesDialogTitle
		{
			get
			{
				return _sIncentivesDialogTitle;
			}

			set
			{
				_sIncentivesDialogTitle = value;
				NotifyPropertyChanged("sIncentivesDialogTitle");
			}
		}

		private string _sIncentivesAllCategoriesTypes;

		public string sIncentivesAllCategoriesTypes
		{
			get
			{
				return _sIncentivesAllCategoriesTypes;
			}

			set
			{
				_sIncentivesAllCategoriesTypes = value;
				NotifyPropertyChanged("sIncentivesAllCategoriesTypes");
			}
		}

		private string _psDiscounts;

		/// <summary>
		/// The backing field starts with a lower-case p, but the notification uses the property
		/// name PsDiscounts, which is what bindings need.
		/// </summary>
		public string PsDiscounts
		{
			get
			{
				return _psDiscounts;
			}

			set
			{
				_psDiscounts = value;
				NotifyPropertyChanged("PsDiscounts");
			}
		}

		private bool _PbUseValueSetCurrency;

		public bool PbUseValueSetCurrency
		{
			get
			{
				return _PbUseValueSetCurrency;
			}

			set
			{
				_PbUseValueSetCurrency = value;
				NotifyPropertyChanged("PbUseValueSetCurrency");
			}
		}

		private bool _PbValueSetAvailable;

		public bool PbValueSetAvailable
		{
			get
			{
				return _PbValueSetAvailable;
			}

			set
			{
				_PbValueSetAvailable = value;
				NotifyPropertyChanged("PbValueSetAvailable");
			}
		}
	}

	/// <summary>
	/// Adds header cell metadata (text, selection, indexes, width, data type, schema id) on top of
	/// every dialog setting it inherits, so one instance carries both.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
	public class SelrozoNAValueAnalysisHeaderInformation : SelrozoNAValueAnalysisSettings
	{
		/// <summary>
		/// Declared with new, this hides the base PropertyChanged. The properties declared in this
		/// class raise this event and the base event, through the private NotifyPropertyChanged below. The
		/// inherited settings properties still raise the base event, which is the one reached
		/// through a SelrozoNAValueAnalysisSettings or INotifyPropertyChanged reference.
		/// </summary>
		public new event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Hides the base method rather than overriding it, because the base is not virtual. Only
		/// setters declared in this class call this version. Setting SText to "x" raises "SText"
		/// first on the new event and then, through the base call, on the inherited event, so a
		/// handler attached to both receives the name twice.
		/// </summary>
		private void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
			// Without this call, a listener that subscribed through an INotifyPropertyChanged or
			// base-class reference would never see changes to the properties declared here.
			base.NotifyPropertyChanged(info);
		}

		private int _lSchemaID;

		private int _iDataType;

		private int _lColumnWidth;

		private int _lRCIItemIndex;

		private int _lMainItemIndex;

		private string _sText;
		private bool _bSelected;
		
		/// <summary>
		/// Spelled BSelected here and bSelected on SelrozoNAValueAnalysisPrices; bindings must use
		/// each class's exact casing.
		/// </summary>
		public bool BSelected
		{
			get { return _bSelected; }
			set
			{
				_bSelected = value;
				NotifyPropertyChanged("BSelected");
			}
		}
		
		public string SText
		{
			get { return _sText; }
			set
			{
				_sText = value;
				NotifyPropertyChanged("SText");
			}
		}
		
		public int LMainItemIndex
		{
			get { return _lMainItemIndex; }
			set
			{
				_lMainItemIndex = value;
				NotifyPropertyChanged("LMainItemIndex");
			}
		}

		public int LRCIItemIndex
		{
			get { return _lRCIItemIndex; }
			set
			{
				_lRCIItemIndex = value;
				NotifyPropertyChanged("LRCIItemIndex");
			}
		}

		public int LColumnWidth
		{
			get { return _lColumnWidth; }
			set
			{
				_lColumnWidth = value;
				NotifyPropertyChanged("LColumnWidth");
			}
		}

		public int IDataType
		{
			get { return _iDataType; }
			set
			{
				_iDataType = value;
				NotifyPropertyChanged("IDataType");
			}
		}

		public int LSchemaID
		{
			get { return _lSchemaID; }
			set
			{
				_lSchemaID = value;
				NotifyPropertyChanged("LSchemaID");
			}
		}
	}

	/// <summary>
	/// A plain record with no change notification, so edits to its properties do not refresh
	/// bindings. PriceValue on the vehicle class matches on lSchemaId and lDate by exact equality.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
	public class SelrozoNAValueAnalysisHistoricalPrice
	{
		public int lDate { get; set; }
		public int lSchemaId { get; set; }
		public float fPrice { get; set; }
	}

	/// <summary>
	/// Holds incentive-dialog options with the same notify-on-every-set pattern as the main
	/// settings class, but it neither inherits from nor links to that class.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
	public class SelrozoNAValueAnalysisIncentivesSettings : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		/// <summary>
		/// This storage is separate from the same-named properties on
		/// SelrozoNAValueAnalysisSettings; setting one never updates the other.
		/// </summary>
		private string _sIncentivesDialogTitle;

		public string sIncentivesDialogTitle
		{
			get
			{
				return _sIncentivesDialogTitle;
			}

			set
			{
				_sIncentivesDialogTitle = value;
				NotifyPropertyChanged("sIncentivesDialogTitle");
			}
		}

		private string _sIncentivesAllCategoriesTypes;

		public string sIncentivesAllCategoriesTypes
		{
			get
			{
				return _sIncentivesAllCategoriesTypes;
			}

			set
			{
				_sIncentivesAllCategoriesTypes = value;
				NotifyPropertyChanged("sIncentivesAllCategoriesTypes");
			}
		}

		private bool _bTakeRateAdjusted;

		/// <summary>
		/// Any value can be stored whatever bTakeRateAdjustedEnabled holds; the setter checks
		/// neither flag.
		/// </summary>
		public bool bTakeRateAdjusted
		{
			get
			{
				return _bTakeRateAdjusted;
			}

			set
			{
				_bTakeRateAdjusted = value;
				NotifyPropertyChanged("bTakeRateAdjusted");
			}
		}

		private bool _bTakeRateAdjustedEnabled;

		public bool bTakeRateAdjustedEnabled
		{
			get
			{
				return _bTakeRateAdjustedEnabled;
			}

			set
			{
				_bTakeRateAdjustedEnabled = value;
				NotifyPropertyChanged("bTakeRateAdjustedEnabled");
			}
		}
	}

	/// <summary>
	/// One selectable price-type row. bSelected is stored per row, so nothing here stops several
	/// rows from being selected at once.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
	public class SelrozoNAValueAnalysisPrices : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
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

		private int _lSchemaID;

		/// <summary>
		/// Spelled lSchemaID here but lSchemaId on SelrozoNAValueAnalysisHistoricalPrice. Bindings
		/// and the notification string use this exact casing.
		/// </summary>
		public int lSchemaID
		{
			get
			{
				return _lSchemaID;
			}

			set
			{
				_lSchemaID = value;
				NotifyPropertyChanged("lSchemaID");
			}
		}

		private int _lDataType;

		public int lDataType
		{
			get
			{
				return _lDataType;
			}

			set
			{
				_lDataType = value;
				NotifyPropertyChanged("lDataType");
			}
		}

		private int _lDate;

		/// <summary>
		/// An int, unlike SDataDate on the vehicle class, which is a string; nothing here converts
		/// between the two.
		/// </summary>
		public int lDate
		{
			get
			{
				return _lDate;
			}

			set
			{
				_lDate = value;
				NotifyPropertyChanged("lDate");
			}
		}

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

	/// <summary>
	/// One value-sheet row, with file, currency and selection details.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
	public class SelrozoNAValueAnalysisValueSheetNames : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		private CurrencyNames _SelectCurrencyItem;

		/// <summary>
		/// Set independently of sCurrencyCode and sCurrencyCountryAndCode; changing the selected
		/// currency item does not update those strings.
		/// </summary>
		public CurrencyNames SelectCurrencyItem
		{
			get
			{
				return _SelectCurrencyItem;
			}
			set
			{
				_SelectCurrencyItem = value;
				NotifyPropertyChanged("SelectCurrencyItem");
			}
		}

		private DateTime _dtFileDateTime;

		/// <summary>
		/// Unset, this holds default(DateTime), because the field is a value type and the class has
		/// no initializer.
		/// </summary>
		public DateTime dtFileDateTime
		{
			get
			{
				return _dtFileDateTime;
			}

			set
			{
				_dtFileDateTime = value;
				NotifyPropertyChanged("dtFileDateTime");
			}
		}

		private string _sFilename;

		public string sFilename
		{
			get
			{
				return _sFilename;
			}

			set
			{
				_sFilename = value;
				NotifyPropertyChanged("sFilename");
			}
		}

		private string _sDescription;

		public string sDescription
		{
			get
			{
				return _sDescription;
			}

			set
			{
				_sDescription = value;
				NotifyPropertyChanged("sDescription");
			}
		}

		private string _sCurrencyCode;

		public string sCurrencyCode
		{
			get
			{
				return _sCurrencyCode;
			}

			set
			{
				_sCurrencyCode = value;
				NotifyPropertyChanged("sCurrencyCode");
			}
		}

		private string _sCurrencyCountryAndCode;

		public string sCurrencyCountryAndCode
		{
			get
			{
				return _sCurrencyCountryAndCode;
			}

			set
			{
				_sCurrencyCountryAndCode = value;
				NotifyPropertyChanged("sCurrencyCountryAndCode");
			}
		}

		private bool _BSelected;

		public bool BSelected
		{
			get
			{
				return _BSelected;
			}

			set
			{
				_BSelected = value;
				NotifyPropertyChanged("BSelected");
			}
		}

		private int _PiValueSetIndex;

		/// <summary>
		/// Stored as given with no range check; its relation to PiValueSetSheetNameIndex on the
		/// settings class is not enforced here.
		/// </summary>
		public int PiValueSetIndex
		{
			get
			{
				return _PiValueSetIndex;
			}

			set
			{
				_PiValueSetIndex = value;
				NotifyPropertyChanged("PiValueSetIndex");
			}
		}
	}

	/// <summary>
	/// Holds one vehicle's identity, price fields, display styling and historical prices. Setters
	/// raise the class's PropertyChanged event with their own property names, as the other classes
	/// do.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
	public class SelrozoNAValueAnalysisVehicleDetails
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		private string _sVehicleDescription;

		public string SVehicleDescription
		{
			// Built on every read from four other properties joined by single spaces: SUID "1",
			// SMake "A", SModel "B" and SVersionName "C" give "1 A B C". A null part adds nothing,
			// but its spaces remain, so with all four null the result is three spaces. Changing
			// SMake and the others raises only their own names, not "SVehicleDescription".
			get
			{
				return SUID + " " + SMake + " " + SModel + " " + SVersionName;
			}
			set
			{
				_sVehicleDescription = value;
				NotifyPropertyChanged("SVehicleDescription");
			}
		}

		private float _price;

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
		/// Scans Prices in order and returns the first entry whose schema id and date both match.
		/// With the entries {5, 10, 1.5} and {5, 10, 2.0}, PriceValue(5, 10) returns 1.5. A call
		/// with no match, such as PriceValue(5, 11), returns 0, which callers cannot tell apart
		/// from a stored price of 0. Prices must be assigned first, because foreach over a null
		/// array throws NullReferenceException.
		/// </summary>
		public float PriceValue(int lSchemaId, int lDate)
		{
			foreach (SelrozoNAValueAnalysisHistoricalPrice price in this.Prices)
			{
				if (price.lSchemaId == lSchemaId && price.lDate == lDate)
					return price.fPrice;
			}
			return 0;
		}

		private bool _bExclude;

		public bool BExclude
		{
			get
			{
				return _bExclude;
			}
			set
			{
				_bExclude = value;
				NotifyPropertyChanged("BExclude");
			}
		}

		private int _lBorderStyle;

		public int LBorderStyle
		{
			get { return _lBorderStyle; }
			set
			{
				_lBorderStyle = value;
				NotifyPropertyChanged("LBorderStyle");
			}
		}

		private int _lBorderColour;

		public int LBorderColour
		{
			get { return _lBorderColour; }
			set
			{
				_lBorderColour = value;
				NotifyPropertyChanged("LBorderColour");
			}
		}

		/// <summary>
		/// An auto-property that raises no notification, so replacing the array or its elements
		/// does not refresh bindings.
		/// </summary>
		public SelrozoNAValueAnalysisHistoricalPrice[] Prices { get; set; }

		/// <summary>
		/// Stores the caller's array reference without copying it, so later changes to that array's
		/// elements show through Prices and PriceValue. The ref parameter is only read, so the
		/// caller's variable is left as it was.
		/// </summary>
		public void SetPrices(ref SelrozoNAValueAnalysisHistoricalPrice[] _prices)
		{
			Prices = _prices;
		}

		private float _fBuiltTotal;

		/// <summary>
		/// Stored as given; nothing in this class computes it from Price or the historical prices.
		/// </summary>
		public float FBuiltTotal
		{
			get
			{
				return _fBuiltTotal;
			}

			set
			{
				_fBuiltTotal = value;
				NotifyPropertyChanged("FBuiltTotal");
			}
		}

		private float _fAdjustedPrice;

		/// <summary>
		/// Also assigned from outside and not derived from Price, FBuiltTotal or SDiscount here.
		/// </summary>
		public float FAdjustedPrice
		{
			get
			{
				return _fAdjustedPrice;
			}

			set
			{
				_fAdjustedPrice = value;
				NotifyPropertyChanged("FAdjustedPrice");
			}
		}

		private string _sDiscount;

		/// <summary>
		/// Held as text, so any numeric use needs parsing elsewhere; PsDiscounts on the settings
		/// class is likewise a string.
		/// </summary>
		public string SDiscount
		{
			get
			{
				return _sDiscount;
			}

			set
			{
				_sDiscount = value;
				NotifyPropertyChanged("SDiscount");
			}
		}

		private string _sIncentive;

		public string SIncentive
		{
			get
			{
				return _sIncentive;
			}

			set
			{
				_sIncentive = value;
				NotifyPropertyChanged("SIncentive");
			}
		}

		private string _sUID;

		public string SUID
		{
			get
			{
				return _sUID;
			}

			set
			{
				_sUID = value;
				NotifyPropertyChanged("SUID");
			}
		}

		private string _sDataDate;

		/// <summary>
		/// A string, while the price classes hold dates as int; any comparison needs a conversion
		/// done elsewhere.
		/// </summary>
		public string SDataDate
		{
			get
			{
				return _sDataDate;
			}

			set
			{
				_sDataDate = value;
				NotifyPropertyChanged("SDataDate");
			}
		}

		private string _sMake;

		public string SMake
		{
			get
			{
				return _sMake;
			}

			set
			{
				_sMake = value;
				NotifyPropertyChanged("SMake");
			}
		}

		private string _sMakeGroup;

		/// <summary>
		/// Not part of SVehicleDescription, which uses only SUID, SMake, SModel and SVersionName.
		/// </summary>
		public string SMakeGroup
		{
			get
			{
				return _sMakeGroup;
			}

			set
			{
				_sMakeGroup = value;
				NotifyPropertyChanged("SMakeGroup");
			}
		}

		private string _sModel;

		public string SModel
		{
			get
			{
				return _sModel;
			}

			set
			{
				_sModel = value;
				NotifyPropertyChanged("SModel");
			}
		}

		private string _sVersionName;

		public string SVersionName
		{
			get
			{
				return _sVersionName;
			}

			set
			{
				_sVersionName = value;
				NotifyPropertyChanged("SVersionName");
			}
		}
	}

	#endregion
}
