/*
 * COM-visible entry point through which a host process opens the custom dialogs. The constructor
 * performs process setup: it can launch the debugger from a configuration setting, registers an
 * assembly resolver, loads log4net and the application configuration from the assembly's own
 * ".config" file under a static flag, and prepares the shared styles. Every Show...Dialog method
 * builds the matching view model from its arguments, passes it to StylesManager.Show and returns
 * that boolean, logging any exception and returning false. Three dialogs with translations give
 * the view model a copy of the translation array and hand it back through translation_out.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

using log4net;

using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.Configuration;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Core class for EVVOTIA.Engine COM clients
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class EVVOTIACustomDialogs : IJATOCustomDialogs
    {
        /// <summary>
        /// Shared by all instances and named after this class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static provider read by the constructor for the StartDebugger switch.
        /// </summary>
        private static readonly IJATOSettingsProvider _evvotiaSettings = new EVVOTIASettingsProvider();

        /// <summary>
        /// Static, so the configuration is loaded by the first instance that finds the file; it
        /// stays false while the file is missing, and each new instance looks again.
        /// </summary>
        private static bool _configInitialised = false;

        public EVVOTIACustomDialogs()
        {

            try
            {
                // DEBUG ONLY: starts the Visual Studio debugger imediately when instatitating the PE
                // This is an absolute must for debugging.
                string sStart = _evvotiaSettings.Query<string>(SourceSettings.RegAndThenOptFile,
                                         "Configuration",
                                         "StartDebugger",
                                         "0");
                // Only "1" or "true" in any letter case, such as "TRUE", launches the debugger;
                // "0", "yes" or anything else does not.
                if (sStart == "1" || string.Compare(sStart, "true", true) == 0)
                {
                    System.Diagnostics.Debugger.Launch();
                }

                AppDomain currentDomain = AppDomain.CurrentDomain;
                // Subscribes AssemblyResolver.EventHandler to the current AppDomain, so it is
                // asked for any assembly the runtime cannot locate by itself.
                currentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolver.EventHandler);

                // Make sure the .config file is loaded for the PE calling into this API
                if (_configInitialised == false)
                {
                    // CodeBase is a file URI of this assembly; LocalPath turns it into a file
                    // path, and the suffix gives, for example, "Custom.UI.dll" becoming
                    // "Custom.UI.dll.config".
                    string configFile = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath + ".config";

                    if (System.IO.File.Exists(configFile))
                    {
                        // ConfigureAndWatch also reloads the log4net settings when the file
                        // changes later.
                        log4net.Config.XmlConfigurator.ConfigureAndWatch(new System.IO.FileInfo(configFile));
                        ConfigurationSystem.Load(configFile);
                        // Set only after both loads succeed; if either throws, the flag stays
                        // false and a later instance tries again.
                        _configInitialised = true;
                        Log.DebugFormat("Initialised configuration using {0}", configFile);
                    }
                }

                // Ensure the styles framework have been initialised
                StylesManager.EnsureApplicationResources();

            }
            catch (Exception exc)
            {
                // Any failure is logged and swallowed so the COM object is still created, but the
                // steps after the failing one are skipped, such as style initialisation after a
                // configuration error.
                Log.Error("Failed to initialise", exc);
            }
        }

        #region Common Functions

        /// <summary>
        /// Looks the key up in the current WPF application's resources. A missing key gives null
        /// and ToString throws, as does the absence of a current application; both are caught and
        /// return an empty string.
        /// </summary>
        public string GetLanguageString(string key)
        {
            try
            {
                return System.Windows.Application.Current.Resources[key].ToString();
            }
            catch (Exception exc)
            {
                Log.Error("Failed to load language string " + key, exc);
                return "";
            }
        }

        #endregion

        /// <summary>
        /// Returns the dialog result; translation_out carries the translations back to the caller.
        /// </summary>
        public bool ShowWELVEDEXValueAnalysisFullSummarisedDialog(IntPtr parent, ref WELVEDEXValueAnalysisFullSummarisedSettings settings, ref WELVEDEXValueAnalysisFullSummarisedVehicleDetails[] vehicle, ref WELVEDEXValueAnalysisFullSummarisedQuery[] query, ref WELVEDEXValueAnalysisFullSummarisedHeader[] header, ref WELVEDEXValueAnalysisFullSummarisedTranslation[] translation, ref WELVEDEXValueAnalysisFullSummarisedTranslation[] translation_out, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] ref string[] sUIDs)
        {
            try
            {
                // Array.Clone copies the array but not its elements, so the dialog works on its
                // own array while element objects, if reference types, are shared with the input.
                // A null translation array throws here and the method returns false.
                translation_out = (WELVEDEXValueAnalysisFullSummarisedTranslation[])translation.Clone();
                WELVEDEXValueAnalysisFullSummarisedViewModel viewModel = new WELVEDEXValueAnalysisFullSummarisedViewModel(parent, settings, vehicle, query, header, translation_out, sUIDs);
                bool result = StylesManager.Show<WELVEDEXValueAnalysisFullSummarisedViewModel, WELVEDEXValueAnalysisFullSummarised>(parent, viewModel, true, false);
                // On a true result translation_out takes the view model's current Translation
                // array, which is the clone unless the view model replaced it; on false it keeps
                // the clone.
                if (result)
                    translation_out = viewModel.Translation;
                return result;
            }
            catch (Exception exc)
            {
                Log.Error("Failed to open WELVEDEX Value Analysis Full Summarised Dialog", exc);
            }
            return false;
        }

        /// <summary>
        /// Unlike the translation dialogs, this method reassigns none of its ref arguments; only
        /// the boolean result is produced here.
        /// </summary>
        public bool ShowBMWFVAADialog(IntPtr parent, ref BMWFVAASettings settings, ref BMWFVAAValueSheetNames[] ValueSheetNamesList, ref IncentivesList[] incentivesList, ref IncentivesList[] incentivesFullList, ref CurrencyNames[] currencyNames, ref BMWFSVAAVehicleDetails[] vehicles)
        {
            try
            {
                bool result = StylesManager.Show<BMWFVAAViewModel, BMWFVAA>(parent, new BMWFVAAViewModel(parent, settings, ValueSheetNamesList, incentivesList, incentivesFullList, currencyNames, vehicles), true, false);
                return result;
            }
            catch (Exception exc)
            {
                Log.Error("Failed to open IXVIVAN Value Analysis Additive Dialog", exc);
            }
            return false;
        }

        /// <summary>
        /// Follows the same clone-then-replace-on-confirm pattern for translations as the WELVEDEX
        /// dialog above.
        /// </summary>
        public bool ShowBMWFSVAADialog(IntPtr parent, ref BMWFSVAASettings settings, ref BMWFSVAAVehicleDetails[] vehicle, ref BMWFSVAAQuery[] query, ref BMWFSVAAHeader[] header, ref BMWFSVAATranslation[] translation, ref BMWFSVAATranslation[] translation_out, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] ref string[] sUIDs)
        {
            try
            {
                // A null translation array throws here, which is logged and gives false.
                translation_out = (BMWFSVAATranslation[])translation.Clone();
                BMWFSVAAViewModel viewModel = new BMWFSVAAViewModel(parent, settings, vehicle, query, header, translation_out, sUIDs);
                bool result = StylesManager.Show<BMWFSVAAViewModel, BMWFSVAA>(parent, viewModel, true, false);
                if (result)
                    translation_out = viewModel.Translation;
                return result;
            }
            catch (Exception exc)
            {
                Log.Error("Failed to open IXVIVAN Value Analysis Full Summarised Additive Dialog", exc);
            }
            return false;
        }

        /// <summary>
        /// Forwards every array to the view model unchanged and reassigns none of the ref
        /// arguments.
        /// </summary>
        public bool ShowTalvedexESVADialog(IntPtr parent, ref TalvedexESVASettings settings, ref TalvedexESVAValueSheetNames[] ValueSheetNamesList, ref CurrencyNames[] currencyNames, ref TalvedexESVAPriceTypes[] PriceTypesList, ref TalvedexESVAVehicleDetails[] vehicles, ref VehicleHeader[] vehicleheaders)
        {
            try
            {
                bool result = StylesManager.Show<TalvedexESVAViewModel, TalvedexESVA>(parent, new TalvedexESVAViewModel(parent, settings, ValueSheetNamesList, currencyNames, PriceTypesList, vehicles, vehicleheaders), true, false);
                return result;
            }
            catch (Exception exc)
            {
                Log.Error("Failed to open Talvedex Executive Summary Value Analysis Dialog", exc);
            }
            return false;
        }

        public bool ShowTalvedexValueAnalysisDialog(IntPtr parent, ref TalvedexValueAnalysisSettings settings, ref TalvedexValueAnalysisVehicleDetails[] vehicle, ref TalvedexValueAnalysisQuery[] query, ref TalvedexValueAnalysisHeader[] header, ref TalvedexValueAnalysisTranslation[] translation, ref TalvedexValueAnalysisTranslation[] translation_out, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] ref string[] sUIDs)
        {
            try
            {
                // Same clone and replace-on-true handling of translations as the WELVEDEX dialog.
                translation_out = (TalvedexValueAnalysisTranslation[])translation.Clone();
                TalvedexValueAnalysisViewModel viewModel = new TalvedexValueAnalysisViewModel(parent, settings, vehicle, query, header, translation_out, sUIDs);
                bool result = StylesManager.Show<TalvedexValueAnalysisViewModel, TalvedexValueAnalysis>(parent, viewModel, true, false);
                if (result)
                    translation_out = viewModel.Translation;
                return result;
            }
            catch (Exception exc)
            {
                Log.Error("Failed to open Talvedex Value Analysis Dialog", exc);
            }
            return false;
        }

        /// <summary>
        /// This view model takes no parent handle; parent is used only when showing the dialog.
        /// </summary>
        public bool ShowDradeRioVolumesReportsDialog(IntPtr parent, ref DradeRioVolumesReportsSettings settings, ref DradeRioVolumesReportsVolumes[] volumes, ref DradeRioVolumesReportsCurrencyNames[] currencyNames)
        {
            try
            {
                bool result = StylesManager.Show<DradeRioVolumesReportsViewModel, DradeRioVolumesReports>(parent, new DradeRioVolumesReportsViewModel(settings, volumes, currencyNames), true, false);
                return result;
            }
            catch (Exception exc)
            {
                Log.Error("Failed to open GM Brazil Volumes Reports Dialog", exc);
            }
            return false;
        }

        /// <summary>
        /// Passes the settings, value sheets and currencies to the view model and returns the
        /// dialog result.
        /// </summary>
        public bool ShowZalvirioProductIndexReportDialog(IntPtr parent, ref ZalvirioProductIndexReportSettings settings, ref ZalvirioProductIndexReportValueSheetNames[] ValueSheetNamesList, ref CurrencyNames[] currencyNames)
        {
            try
            {
                bool result = StylesManager.Show<ZalvirioProductIndexReportViewModel, ZalvirioProductIndexReport>(parent, new ZalvirioProductIndexReportViewModel(parent, settings, ValueSheetNamesList, currencyNames), true, false);
                return result;
            }
            catch (Exception exc)
            {
                Log.Error("Failed to open Zalvirio Product Index Report Dialog", exc);
            }
            return false;
        }

        /// <summary>
        /// Same argument shape as the Talvedex executive summary dialog, with its own Zalvirio
        /// types; no ref argument is reassigned.
        /// </summary>
        public bool ShowZalvirioVADialog(IntPtr parent, ref ZalvirioVASettings settings, ref ZalvirioVAValueSheetNames[] ValueSheetNamesList, ref CurrencyNames[] currencyNames, ref ZalvirioVAPriceTypes[] PriceTypesList, ref ZalvirioVAVehicleDetails[] vehicles, ref ZalvirioVAVehicleHeader[] vehicleheaders)
        {
            try
            {
                bool result = StylesManager.Show<ZalvirioVAViewModel, ZalvirioVA>(parent, new ZalvirioVAViewModel(parent, settings, ValueSheetNamesList, currencyNames, PriceTypesList, vehicles, vehicleheaders), true, false);
                return result;
            }
            catch (Exception exc)
            {
                Log.Error("Failed to open Zalvirio Value Analysis Dialog", exc);
            }
            return false;
        }

        /// <summary>
        /// The view model takes vehicles and headers before settings, a different order from this
        /// method's parameters.
        /// </summary>
        public bool ShowMelvirixGapChartDialog(IntPtr parent, ref MelvirixGapChartVehicleDetails[] vehicles, ref MelvirixGapChartVehicleHeader[] vehicleheaders, ref MelvirixGapChartSettings settings)
        {
            try
            {
                bool result = StylesManager.Show<MelvirixGapChartViewModel, MelvirixGapChart>(parent, new MelvirixGapChartViewModel(parent, vehicles, vehicleheaders, settings), true, false);
                return result;
            }
            catch (Exception exc)
            {
                Log.Error("Failed to open Melvirix Gap Chart Dialog", exc);
            }
            return false;
        }

        /// <summary>
        /// The view model receives no parent handle; the country and registration arrays go in
        /// first.
        /// </summary>
        public bool ShowWELRATIXReportGeneratorDialog(IntPtr parent, ref WELRATIXReportGeneratorCountryPriceType[] pacountries, ref WELRATIXReportGeneratorRegistrationType[] paregistrationtypes, ref WELRATIXReportGeneratorSettings settings)
        {
            try
            {
                bool result = StylesManager.Show<WELRATIXReportGeneratorViewModel, WELRATIXReportGenerator>(parent, new WELRATIXReportGeneratorViewModel(pacountries, paregistrationtypes, settings), true, false);
                return result;
            }
            catch (Exception exc)
            {
                Log.Error("Failed to open WELRATIX Report Generator Dialog", exc);
            }
            return false;
        }

        /// <summary>
        /// Shows the schema list in a warning dialog and returns its boolean.
        /// </summary>
        public bool ShowWELRATIXReportGeneratorWarningDialog(IntPtr parent, ref WELRATIXReportGeneratorSchemas[] paschemas)
        {
            try
            {
                bool result = StylesManager.Show<WELRATIXReportGeneratorWarningViewModel, WELRATIXReportGeneratorWarning>(parent, new WELRATIXReportGeneratorWarningViewModel(paschemas), true, false);
                return result;
            }
            catch (Exception exc)
            {
                Log.Error("Failed to open WELRATIX Report Generator Warning Dialog", exc);
            }
            return false;
        }

        /// <summary>
        /// Returns the dialog result directly; on exception control falls through to false.
        /// </summary>
        public bool ShowVelreniaBubbleChartDialog(IntPtr parent, ref VelreniaBubbleChartSettings settings, ref VelreniaAxisRanges axisranges, ref VelreniaPrices[] prices, ref CurrencyNames[] currencynames, ref VolumesInfo[] volumesinfo, ref VelreniaBubbleChartVolumesWeightingData[] volumesweightingdata)
        {
            try
            {
                return StylesManager.Show<VelreniaBubbleChartViewModel, VelreniaBubbleChart>(parent, new VelreniaBubbleChartViewModel(settings, axisranges, prices, currencynames, volumesinfo, volumesweightingdata), true, false);
            }
            catch (Exception exc)
            {
                Log.Error("Failed to open Velrenia Bubble Chart Dialog", exc);
            }
            return false;
        }

        /// <summary>
        /// Takes settings, axis ranges and prices only, and returns the dialog result or false
        /// after a logged exception.
        /// </summary>
        public bool ShowVelreniaTrendAnalysisDialog(IntPtr parent, ref VelreniaTrendAnalysisSettings settings, ref VelreniaAxisRanges axisranges, ref VelreniaPrices[] prices)
        {
            try
            {
                return StylesManager.Show<VelreniaTrendAnalysisViewModel, VelreniaTrendAnalysis>(parent, new VelreniaTrendAnalysisViewModel(settings, axisranges, prices), true, false);
            }
            catch (Exception exc)
            {
                Log.Error("Failed to open Velrenia Trend Analysis Dialog", exc);
            }
            return false;
        }

        /// <summary>
        /// Passes all eight arguments to the view model, which keeps the settings, value sheets and
        /// currencies.
        /// </summary>
        public bool ShowSelrozoNAValueAnalysisDialog(IntPtr parent, ref SelrozoNAValueAnalysisSettings settings, ref SelrozoNAValueAnalysisValueSheetNames[] ValueSheetNamesList, ref IncentivesList[] incentivesList, ref IncentivesList[] incentivesFullList, ref CurrencyNames[] currencyNames, ref SelrozoNAValueAnalysisVehicleDetails[] vehicles, ref SelrozoNAValueAnalysisPrices[] prices)
        {
            try
            {
                bool result = StylesManager.Show<SelrozoNAValueAnalysisViewModel, SelrozoNAValueAnalysis>(parent, new SelrozoNAValueAnalysisViewModel(parent, settings, ValueSheetNamesList, incentivesList, incentivesFullList, currencyNames, vehicles, prices), true, false);
                return result;
            }
            catch (Exception exc)
            {
                Log.Error("Failed to open IXVIVAN Value Analysis Additive Dialog", exc);
            }
            return false;
        }

        /// <summary>
        /// Casts the StylesManager.ShowNotification result to int; any exception is logged and
        /// gives 0.
        /// </summary>
        public int ShowNotification(IntPtr parent, int messageId, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] ref string[] parameters)
        {
            try
            {
                return (int)StylesManager.ShowNotification<IntPtr>(parent, messageId, parameters, "", false);
            }
            catch (Exception exc)
            {
                Log.Error("Failed to show notification", exc);
            }
            return 0;
        }
    }
}
