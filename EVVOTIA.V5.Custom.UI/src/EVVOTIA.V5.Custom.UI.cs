/*
 * Declares the COM-facing contract for opening the custom dialogs, plus the enums and static
 * counters used around them. Each IJATOCustomDialogs method takes a native parent window handle,
 * then a settings struct and arrays of data records, all passed by ref so the implementation can
 * write changes back for the caller to read after the call. String lists cross as SAFEARRAYs of
 * BSTR. ShowNotification alone returns an int instead of a bool. The enums use implicit numbering
 * from zero, and each struct holds just one static int.
 */
using System;

using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// ComVisible(true) exposes this interface to COM clients, so its method order and signatures
    /// form the binary contract those clients call through.
    /// </summary>
    [ComVisible(true)]
    public interface IJATOCustomDialogs
    {
        #region Dialog Show Methods

        /// <summary>
        /// translation and translation_out have the same element type but are separate ref arrays,
        /// and sUIDs is marshalled as an in/out SAFEARRAY of BSTR, so a replaced string array
        /// reaches the COM caller.
        /// </summary>
        bool ShowWELVEDEXValueAnalysisFullSummarisedDialog(
            IntPtr parent,
            ref WELVEDEXValueAnalysisFullSummarisedSettings settings,
            ref WELVEDEXValueAnalysisFullSummarisedVehicleDetails[] vehicle,
            ref WELVEDEXValueAnalysisFullSummarisedQuery[] query,
            ref WELVEDEXValueAnalysisFullSummarisedHeader[] header,
            ref WELVEDEXValueAnalysisFullSummarisedTranslation[] translation,
            ref WELVEDEXValueAnalysisFullSummarisedTranslation[] translation_out,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] ref string[] sUIDs
            );

        /// <summary>
        /// Has the same seven-parameter layout as the WELVEDEX and Talvedex value analysis methods,
        /// with BMWFSVAA record types in place of theirs.
        /// </summary>
        bool ShowBMWFSVAADialog(
            IntPtr parent,
            ref BMWFSVAASettings settings,
            ref BMWFSVAAVehicleDetails[] vehicle,
            ref BMWFSVAAQuery[] query,
            ref BMWFSVAAHeader[] header,
            ref BMWFSVAATranslation[] translation,
            ref BMWFSVAATranslation[] translation_out,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] ref string[] sUIDs
            );



        /// <summary>
        /// settings is a single struct, while the country price types and registration types are
        /// passed as arrays.
        /// </summary>
        bool ShowWELRATIXReportGeneratorDialog(
           IntPtr parent,
           ref WELRATIXReportGeneratorCountryPriceType[] pacountries,
           ref WELRATIXReportGeneratorRegistrationType[] paregistrationtypes,
           ref WELRATIXReportGeneratorSettings settings
           );

        /// <summary>
        /// Takes only the parent handle and the schema array, with no settings struct.
        /// </summary>
        bool ShowWELRATIXReportGeneratorWarningDialog(
           IntPtr parent,
           ref WELRATIXReportGeneratorSchemas[] paschemas
           );

        bool ShowMelvirixGapChartDialog(
            IntPtr parent,
            ref MelvirixGapChartVehicleDetails[] vehicles,
            ref MelvirixGapChartVehicleHeader[] vehicleheaders,
            ref MelvirixGapChartSettings settings
        );

        /// <summary>
        /// Opens the dialog defined in SelrozoNAValueAnalysis.xaml; incentivesList and
        /// incentivesFullList share one element type but are passed separately.
        /// </summary>
        bool ShowSelrozoNAValueAnalysisDialog(
          IntPtr parent,
          ref SelrozoNAValueAnalysisSettings settings,
          ref SelrozoNAValueAnalysisValueSheetNames[] ValueSheetNamesList,
          ref IncentivesList[] incentivesList,
          ref IncentivesList[] incentivesFullList,
          ref CurrencyNames[] currencyNames,
          ref SelrozoNAValueAnalysisVehicleDetails[] vehicles,
          ref SelrozoNAValueAnalysisPrices[] prices
      );

        /// <summary>
        /// Takes the shared CurrencyNames type rather than a Zalvirio-specific currency type.
        /// </summary>
        bool ShowZalvirioVADialog(
            IntPtr parent,
            ref ZalvirioVASettings settings,
            ref ZalvirioVAValueSheetNames[] ValueSheetNamesList,
            ref CurrencyNames[] currencyNames,
            ref ZalvirioVAPriceTypes[] PriceTypesList,
            ref ZalvirioVAVehicleDetails[] vehicles,
            ref ZalvirioVAVehicleHeader[] vehicleheaders
        );

        /// <summary>
        /// Unlike the other Zalvirio method, this one takes no vehicle or header arrays, only
        /// settings, value sheet names and currency names.
        /// </summary>
        bool ShowZalvirioProductIndexReportDialog(
            IntPtr parent,
            ref ZalvirioProductIndexReportSettings settings,
            ref ZalvirioProductIndexReportValueSheetNames[] ValueSheetNamesList,
            ref CurrencyNames[] currencyNames
        );
        bool ShowTalvedexValueAnalysisDialog(
           IntPtr parent,
           ref TalvedexValueAnalysisSettings settings,
           ref TalvedexValueAnalysisVehicleDetails[] vehicle,
           ref TalvedexValueAnalysisQuery[] query,
           ref TalvedexValueAnalysisHeader[] header,
           ref TalvedexValueAnalysisTranslation[] translation,
           ref TalvedexValueAnalysisTranslation[] translation_out,
           [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] ref string[] sUIDs
        );

        /// <summary>
        /// vehicleheaders uses the shared VehicleHeader type, not a Talvedex-specific header type.
        /// </summary>
        bool ShowTalvedexESVADialog(
            IntPtr parent,
            ref TalvedexESVASettings settings,
            ref TalvedexESVAValueSheetNames[] ValueSheetNamesList,
            ref CurrencyNames[] currencyNames,
            ref TalvedexESVAPriceTypes[] PriceTypesList,
            ref TalvedexESVAVehicleDetails[] vehicles,
            ref VehicleHeader[] vehicleheaders
        );

        bool ShowVelreniaTrendAnalysisDialog(
           IntPtr parent,
           ref VelreniaTrendAnalysisSettings settings,
           ref VelreniaAxisRanges axisranges,
           ref VelreniaPrices[] prices
       );

        /// <summary>
        /// Shares VelreniaAxisRanges and VelreniaPrices with the trend analysis method; axisranges
        /// is one ref struct, not an array.
        /// </summary>
        bool ShowVelreniaBubbleChartDialog(
           IntPtr parent,
           ref VelreniaBubbleChartSettings settings,
           ref VelreniaAxisRanges axisranges,
           ref VelreniaPrices[] prices,
           ref CurrencyNames[] currencynames,
           ref VolumesInfo[] volumesinfo,
           ref VelreniaBubbleChartVolumesWeightingData[] volumesweightingdata
       );

        /// <summary>
        /// Uses its own DradeRioVolumesReportsCurrencyNames type instead of the shared
        /// CurrencyNames.
        /// </summary>
        bool ShowDradeRioVolumesReportsDialog(
            IntPtr parent,
            ref DradeRioVolumesReportsSettings settings,
            ref DradeRioVolumesReportsVolumes[] volumes,
            ref DradeRioVolumesReportsCurrencyNames[] currencyNames
        );

        /// <summary>
        /// vehicles is typed BMWFSVAAVehicleDetails, the same record type ShowBMWFSVAADialog uses,
        /// although the other parameters are BMWFVAA types.
        /// </summary>
        bool ShowBMWFVAADialog(
           IntPtr parent,
           ref BMWFVAASettings settings,
           ref BMWFVAAValueSheetNames[] ValueSheetNamesList,
           ref IncentivesList[] incentivesList,
           ref IncentivesList[] incentivesFullList,
           ref CurrencyNames[] currencyNames,
           ref BMWFSVAAVehicleDetails[] vehicles

        );

        /// <summary>
        /// messageId picks the notification and parameters carries its strings as a SAFEARRAY of
        /// BSTR.
        /// </summary>
        int ShowNotification(
            IntPtr parent,
            int messageId,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] ref string[] parameters
            );

        #endregion
    }





    /// <summary>
    /// No values are assigned, so ConciseDisplay is 0 and VolumesCharts is 5; inserting or
    /// reordering members shifts the numbers of any stored or passed values.
    /// </summary>
    public enum DialogType
    {
        ConciseDisplay,
        RegistrationReport,
        MarketRevenueShare,
        LastPriceReport,
        WinnersAndLosersReport,
        VolumesCharts
    }

    // Key Average enmuerator
    public enum EnumAverage
    {
        /// <summary>
        /// Because this member is 0, default(EnumAverage) and any unset field of this type mean
        /// KeyAverageExcludingOwnMakeGroup, not KeyAverageNotCalculated.
        /// </summary>
        KeyAverageExcludingOwnMakeGroup, // = 0 constant values by default
        KeyAverageNotCalculated,         // = 1
        KeyAverageIncludingAll,          // = 2
        KeyAverageExcludingBenchmark,    // = 3
        KeyAverageExcludingOwnMake,      // = 4
        KeyAverageExcludingSelectedVehicles  // = 5
    }

    // Incentive/Discount/Promotion Async Period
    public enum EnumPeriod
    {
        /// <summary>
        /// Monthly is 0, so an unset EnumPeriod reads as Monthly.
        /// </summary>
        Monthly,      // = 0 
        Quarterly,    // = 1 
        HalfYearly,   // = 2
        Annual        // = 3
    }

    // To determine 'checkBoxId' for 'Summary' checkboxes on TNAva
    public struct SelrozoNACheckBoxId
    {
        /// <summary>
        /// Being static, the value belongs to the type rather than to any struct value, so copies
        /// of the struct never carry it; it starts at 0.
        /// </summary>
        public static int checkBoxId;
    }

    // To determine 'checkBoxId' for 'Comparison Vehicles' checkboxes on VA
    public struct CheckBoxId
    {
        /// <summary>
        /// Like SelrozoNACheckBoxId, a single process-wide static field, separate from that
        /// struct's counter.
        /// </summary>
        public static int checkBoxId;  
    }

}
