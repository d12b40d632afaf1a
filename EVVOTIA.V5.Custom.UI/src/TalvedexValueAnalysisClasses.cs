using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// The report's options as the report procedure passes them in; the dialog changes them in
    /// place. Text options hold "Yes"/"No", "Show"/"Hide" or "TRUE"/"FALSE" as the tabs write them.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class TalvedexValueAnalysisSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Every setter raises this, even when the value is unchanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected so that derived settings, such as the WELVEDEX one, raise the same event for
        /// their own properties.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        private string _PsShowOptionCodes;
        /// <summary>
        /// Stored as given. No value is checked against the Yes/No or Show/Hide forms.
        /// </summary>
        public string PsShowOptionCodes { get { return _PsShowOptionCodes; } set { _PsShowOptionCodes = value; NotifyPropertyChanged("PsShowOptionCodes"); } }

        private string _PsShowRepeatedOptionPrices;
        public string PsShowRepeatedOptionPrices { get { return _PsShowRepeatedOptionPrices; } set { _PsShowRepeatedOptionPrices = value; NotifyPropertyChanged("PsShowRepeatedOptionPrices"); } }

        private string _PsShowFixedFieldsFirst;
        public string PsShowFixedFieldsFirst { get { return _PsShowFixedFieldsFirst; } set { _PsShowFixedFieldsFirst = value; NotifyPropertyChanged("PsShowFixedFieldsFirst"); } }

        private string _PsCentreAdjustment;
        public string PsCentreAdjustment { get { return _PsCentreAdjustment; } set { _PsCentreAdjustment = value; NotifyPropertyChanged("PsCentreAdjustment"); } }

        private string _PsCentreAllResults;
        public string PsCentreAllResults { get { return _PsCentreAllResults; } set { _PsCentreAllResults = value; NotifyPropertyChanged("PsCentreAllResults"); } }

        private string _PsCurlyBrackets;
        public string PsCurlyBrackets { get { return _PsCurlyBrackets; } set { _PsCurlyBrackets = value; NotifyPropertyChanged("PsCurlyBrackets"); } }

        private string _PsNoBackground;
        public string PsNoBackground { get { return _PsNoBackground; } set { _PsNoBackground = value; NotifyPropertyChanged("PsNoBackground"); } }

        private string _PsVolumesWeighting;
        public string PsVolumesWeighting { get { return _PsVolumesWeighting; } set { _PsVolumesWeighting = value; NotifyPropertyChanged("PsVolumesWeighting"); } }

        /// <summary>
        /// Each bool is stored apart from the text option beside it. Setting PsVolumesWeighting
        /// does not change VolumesWeightingChecked, nor the other way round.
        /// </summary>
        private bool _VolumesNotEmpty;
        public bool VolumesNotEmpty { get { return _VolumesNotEmpty; } set { _VolumesNotEmpty = value; NotifyPropertyChanged("VolumesNotEmpty"); } }

        private bool _VolumesWeightingChecked;
        public bool VolumesWeightingChecked { get { return _VolumesWeightingChecked; } set { _VolumesWeightingChecked = value; NotifyPropertyChanged("VolumesWeightingChecked"); } }

        private bool _PbIndexZeroBased;
        public bool PbIndexZeroBased { get { return _PbIndexZeroBased; } set { _PbIndexZeroBased = value; NotifyPropertyChanged("PbIndexZeroBased"); } }

        private string _PsAverageHundredPercent;
        public string PsAverageHundredPercent { get { return _PsAverageHundredPercent; } set { _PsAverageHundredPercent = value; NotifyPropertyChanged("PsAverageHundredPercent"); } }

        /// <summary>
        /// Likewise independent of PsAverageHundredPercent.
        /// </summary>
        private bool _AverageHundredPercent;
        public bool AverageHundredPercent { get { return _AverageHundredPercent; } set { _AverageHundredPercent = value; NotifyPropertyChanged("AverageHundredPercent"); } }

        private string _MakeAverage;
        public string MakeAverage { get { return _MakeAverage; } set { _MakeAverage = value; NotifyPropertyChanged("MakeAverage"); } }

        /// <summary>
        /// The three sort flags are set separately. PbSortByPrice and PbSortAscending are kept even
        /// while PbSortCompetitors is false.
        /// </summary>
        private bool _PbSortCompetitors;
        public bool PbSortCompetitors { get { return _PbSortCompetitors; } set { _PbSortCompetitors = value; NotifyPropertyChanged("PbSortCompetitors"); } }

        private bool _PbSortByPrice;
        public bool PbSortByPrice { get { return _PbSortByPrice; } set { _PbSortByPrice = value; NotifyPropertyChanged("PbSortByPrice"); } }

        private bool _PbSortAscending;
        public bool PbSortAscending { get { return _PbSortAscending; } set { _PbSortAscending = value; NotifyPropertyChanged("PbSortAscending"); } }

        private string _PsDiscounts;
        public string PsDiscounts { get { return _PsDiscounts; } set { _PsDiscounts = value; NotifyPropertyChanged("PsDiscounts"); } }

        private string _PsValueChart;
        public string PsValueChart { get { return _PsValueChart; } set { _PsValueChart = value; NotifyPropertyChanged("PsValueChart"); } }

        private string _PsPriceDataLabel;
        public string PsPriceDataLabel { get { return _PsPriceDataLabel; } set { _PsPriceDataLabel = value; NotifyPropertyChanged("PsPriceDataLabel"); } }

        private string _PsXAxisCrosses;
        public string PsXAxisCrosses { get { return _PsXAxisCrosses; } set { _PsXAxisCrosses = value; NotifyPropertyChanged("PsXAxisCrosses"); } }

        /// <summary>
        /// Independent of PsXAxisCrosses; nothing here keeps the two in step.
        /// </summary>
        private bool _XAxisCrossesEnabled;
        public bool XAxisCrossesEnabled { get { return _XAxisCrossesEnabled; } set { _XAxisCrossesEnabled = value; NotifyPropertyChanged("XAxisCrossesEnabled"); } }

        private string _PsBasePriceIndex;
        public string PsBasePriceIndex { get { return _PsBasePriceIndex; } set { _PsBasePriceIndex = value; NotifyPropertyChanged("PsBasePriceIndex"); } }

        private string _PsCustomerVAIndex;
        public string PsCustomerVAIndex { get { return _PsCustomerVAIndex; } set { _PsCustomerVAIndex = value; NotifyPropertyChanged("PsCustomerVAIndex"); } }

        private string _PsTotalVAIndex;
        public string PsTotalVAIndex { get { return _PsTotalVAIndex; } set { _PsTotalVAIndex = value; NotifyPropertyChanged("PsTotalVAIndex"); } }

        /// <summary>
        /// The bench price columns: a price type is offered when its column is not 0 (1 retail,
        /// 2 base, 3 wholesale).
        /// </summary>
        private int _PiBenchPrice1Col;
        /// <summary>
        /// Example: a 0 in PiBenchPrice2Col alone leaves only retail and wholesale on offer.
        /// </summary>
        public int PiBenchPrice1Col { get { return _PiBenchPrice1Col; } set { _PiBenchPrice1Col = value; NotifyPropertyChanged("PiBenchPrice1Col"); } }

        private int _PiBenchPrice2Col;
        public int PiBenchPrice2Col { get { return _PiBenchPrice2Col; } set { _PiBenchPrice2Col = value; NotifyPropertyChanged("PiBenchPrice2Col"); } }

        private int _PiBenchPrice3Col;
        public int PiBenchPrice3Col { get { return _PiBenchPrice3Col; } set { _PiBenchPrice3Col = value; NotifyPropertyChanged("PiBenchPrice3Col"); } }

        private string _PsPriceType;
        public string PsPriceType { get { return _PsPriceType; } set { _PsPriceType = value; NotifyPropertyChanged("PsPriceType"); } }

        private string _PsAverageIncludes;
        public string PsAverageIncludes { get { return _PsAverageIncludes; } set { _PsAverageIncludes = value; NotifyPropertyChanged("PsAverageIncludes"); } }

        private string _PsAverageDescription;
        public string PsAverageDescription { get { return _PsAverageDescription; } set { _PsAverageDescription = value; NotifyPropertyChanged("PsAverageDescription"); } }

        /// <summary>
        /// Decimal places are kept as text, and nothing here parses or range-checks them.
        /// </summary>
        private string _PsDecimalPlaces;
        public string PsDecimalPlaces { get { return _PsDecimalPlaces; } set { _PsDecimalPlaces = value; NotifyPropertyChanged("PsDecimalPlaces"); } }

        private string _PsPriceDecimalPlaces;
        public string PsPriceDecimalPlaces { get { return _PsPriceDecimalPlaces; } set { _PsPriceDecimalPlaces = value; NotifyPropertyChanged("PsPriceDecimalPlaces"); } }

        private string _PsIndexDecimalPlaces;
        public string PsIndexDecimalPlaces { get { return _PsIndexDecimalPlaces; } set { _PsIndexDecimalPlaces = value; NotifyPropertyChanged("PsIndexDecimalPlaces"); } }
    }

    /// <summary>
    /// The same vehicle as BMWFSVAA's.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class TalvedexValueAnalysisVehicleDetails : BMWFSVAAVehicleDetails
    {
    }

    /// <summary>
    /// Adds nothing to BMWFSVAAQuery; it exists as its own COM-visible type. With AutoDual, adding,
    /// removing or reordering public members changes the interface layout that early-bound COM
    /// clients rely on.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class TalvedexValueAnalysisQuery : BMWFSVAAQuery
    {
    }

    /// <summary>
    /// Adds nothing to BMWFSVAAHeader; it is a separate COM type for this report.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class TalvedexValueAnalysisHeader : BMWFSVAAHeader
    {
    }

    /// <summary>
    /// Adds nothing to BMWFSVAATranslation; it is a separate COM type for this report.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class TalvedexValueAnalysisTranslation : BMWFSVAATranslation
    {
    }
}
