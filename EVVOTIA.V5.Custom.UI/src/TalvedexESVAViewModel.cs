/*
 * Backs a dialog where the user picks a value sheet, a currency, a price type and a way to treat
 * unknown data, and puts vehicles in order in a grid. The constructor builds the display lists
 * from the arrays it is given. It also makes one grid column per vehicle header and one
 * VehicleData row per vehicle, keyed by schema ID, and then wires the move commands. Most choices
 * write straight into the shared Setting object, so their getters read from Setting, not from
 * fields. The setters of SelectedValueSheet, SelectedCurrency and UseValueSetCurrency call one
 * another to keep the sheet's currency and the chosen currency in step. On OK, the chosen sheet
 * and the final row order are written back to Setting and to the Vehicles array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xml;
using EVVOTIA.V5.Core.UI.Utility.Extensions;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Shared;
using DataTemplate = System.Windows.DataTemplate;

namespace EVVOTIA.V5.Custom.UI
{
    public class TalvedexESVAViewModel : ViewBaseModel<TalvedexESVAViewModel>
    {
        /// <summary>
        /// The sheet currently chosen; its setter keeps this as the only entry of
        /// ValueSheetNamesList whose BSelected is true.
        /// </summary>
        TalvedexESVAValueSheetNames _selectedValueSheet;
        /// <summary>
        /// Holds a display string of the form "CountryName (ISO)", the same form built for
        /// CurrencyList.
        /// </summary>
        string _SelectedCurrency;
        private BindingList<TalvedexESVAValueSheetNames> _ValueSheetNamesList;
        private TalvedexESVASettings _Setting;

        private VehicleData _selectedVehicle;

        /// <summary>
        /// Preconditions: currencyNames, pricetypes, vehicles and vehicleheaders must be non-null,
        /// and currencyNames must have at least one entry, because the loops and CurrencyList[0]
        /// below use them without checks.
        /// </summary>
        public TalvedexESVAViewModel(IntPtr parent, TalvedexESVASettings settings,
                                 TalvedexESVAValueSheetNames[] ValueSheetNamesList,
                                CurrencyNames[] currencyNames, TalvedexESVAPriceTypes[] pricetypes, TalvedexESVAVehicleDetails[] vehicles, VehicleHeader[] vehicleheaders)
        {
            Parent = parent;
            OnLoadCommand = new DelegateCommand(OnLoadCommandHandler);
            // Null sheet entries are dropped, and ToList copies the array into a new list, though
            // the sheet objects themselves are shared with the caller.
            this.ValueSheetNamesList = new BindingList<TalvedexESVAValueSheetNames>(ValueSheetNamesList.Where(x => x != null).ToList());
            Setting = settings != null ? settings : new TalvedexESVASettings() { };

            //To set Unknown Data Type Radio Button.

            UnknownDataList = new Dictionary<string,object>();
            // The keys are display labels, and the SelectedUnknownData getter looks values up by
            // these exact strings, so the two must match.
            UnknownDataList.Add("Use benchmark value", UnknownDataType.UseBenchmarkValue);
            UnknownDataList.Add("Use zero value", UnknownDataType.UseZeroValue);
            UnknownDataList.Add("Discard item from analysis", UnknownDataType.DiscardItemFromAnalysis);
       

            // This is assigned before SelectedCurrency is first set, because that setter scans
            // this static array to find the ISO code.
            CurrencyNames = currencyNames;

            // Builds labels such as "France (EUR)", sorted by country name; the SelectedCurrency
            // setter parses the choice back by comparing against this same format.
            CurrencyList = currencyNames != null && currencyNames.Count() != 0 ?
                new BindingList<string>(currencyNames.Where(x => x != null).OrderBy(x => x.SCountryName).Select(val => val.SCountryName + " (" + val.SISOAbbr + ")").ToList()) : new BindingList<string>();

            PriceTypes = pricetypes;
            PriceTypesList = new Dictionary<string, int>();
            foreach (var pt in PriceTypes)
            {
                // Dictionary.Add throws on a repeated key, so each price type name must be unique.
                PriceTypesList.Add(pt.PriceType, pt.PriceIndex);
            }

            foreach (var sheetName in this.ValueSheetNamesList)
            {
                sheetName.sCurrencyCountryAndCode = null;
                // Each sheet's label is built from the currency that matches its sCurrencyCode; if
                // none matches, the first entry of the unsorted array is used, not the first entry
                // of the sorted CurrencyList.
                sheetName.SelectCurrencyItem = currencyNames.Where(x => x.SISOAbbr == sheetName.sCurrencyCode).FirstOrDefault();
                if (sheetName.SelectCurrencyItem != null)
                    sheetName.sCurrencyCountryAndCode = currencyNames.Where(x => x.SISOAbbr == sheetName.SelectCurrencyItem.SISOAbbr).FirstOrDefault().SCountryName + " (" + sheetName.SelectCurrencyItem.SISOAbbr + ")";
                else
                    sheetName.sCurrencyCountryAndCode = currencyNames.FirstOrDefault().SCountryName + " (" + currencyNames.FirstOrDefault().SISOAbbr + ")";

            }

            foreach (var crncy in currencyNames)
            {
                // The first currency whose code equals the saved default wins; assigning through
                // the SelectedCurrency setter writes that code back into Setting.
                if (Setting.PsDefaultCurrencyCode == crncy.SISOAbbr)
                {
                    SelectedCurrency = crncy.SCountryName + " (" + crncy.SISOAbbr + ")";
                    break;
                }
            }
            // When the saved code matches no currency, the alphabetically first label is chosen
            // instead.
            if (SelectedCurrency == null)
            {
                SelectedCurrency = CurrencyList[0];
            }

            ColumnCollection = new ObservableCollection<GridColumn>();

            foreach (var vh in vehicleheaders)
            {
                
               // Columns are added in header order, and that order also sets the index j used
               // below to pick the value source.
               ColumnCollection.Add(CreateColumn(vh));
            }
            Vehicles = vehicles;
            VehiclesDetailsList = new BindingList<VehicleData>();
            // i records each vehicle's original position in the vehicles array, so
            // ExecuteOKCommand can map a reordered row back to its source.
            int i = 0;
            foreach (var v in vehicles)
            {

                VehicleData vehicleData = new VehicleData(i);
                for(int j = 0; j < vehicleheaders.Count(); j++)
                {
                    
                  // Header positions 0 to 4 read fixed vehicle fields. Positions from 5 read
                  // aVehicleDefaultSelect[j-5], and iDBIType picks the field. For example, header
                  // 7 of type 2 adds aVehicleDefaultSelect[2].fValue.
                  switch (j)
                    {
                        case 0:
                            // The key is the schema ID as a string, which is the index used in the
                            // binding path built by CreateColumn.
                            vehicleData.Data.Add(vehicleheaders[j].lSchemaID.ToString(), v.lUID);
                            break;
                        case 1:
                            vehicleData.Data.Add(vehicleheaders[j].lSchemaID.ToString(), v.sMake);
                            break;
                        case 2:
                            vehicleData.Data.Add(vehicleheaders[j].lSchemaID.ToString(), v.sModel);
                            break;
                        case 3:
                            vehicleData.Data.Add(vehicleheaders[j].lSchemaID.ToString(), v.sVersionName);
                            break;
                        case 4:
                            vehicleData.Data.Add(vehicleheaders[j].lSchemaID.ToString(), v.iModelGeneration);
                            break;
                        default:                         
                            switch (vehicleheaders[j].iDBIType)
                            {
                                case 1:
                                    vehicleData.Data.Add(vehicleheaders[j].lSchemaID.ToString(), v.aVehicleDefaultSelect[j-5].lValue);
                                    break;
                                case 2:
                                    vehicleData.Data.Add(vehicleheaders[j].lSchemaID.ToString(), v.aVehicleDefaultSelect[j-5].fValue);
                                    break;
                                case 3:
                                    vehicleData.Data.Add(vehicleheaders[j].lSchemaID.ToString(), v.aVehicleDefaultSelect[j-5].sFull);
                                    break;
                                case 4:
                                    vehicleData.Data.Add(vehicleheaders[j].lSchemaID.ToString(), v.aVehicleDefaultSelect[j-5].dtValue);
                                    break;
                                // Header types outside 1 to 4 add no entry, so that column has no
                                // value to bind in this row.
                                default:
                                    break;
                            }                            
                            break;

                    }
                }
                VehiclesDetailsList.Add(vehicleData);
                i++;

            }
            if(VehiclesDetailsList != null && VehiclesDetailsList.Count > 0)
            {
                // Set through the field, so no change notice is raised during construction; the
                // first row starts selected.
                _selectedVehicle = VehiclesDetailsList[0];
            }

            // Each command passes the same argument to its can-execute check as to its action, so
            // a button is enabled only when the list extension allows that exact move.
            MoveTopCommand = new RelayCommand(() => MoveBy(0), () => CanMove(0));
            MoveUpCommand = new RelayCommand(() => MoveBy(-1), () => CanMove(-1));
            MoveDownCommand = new RelayCommand(() => MoveBy(1), () => CanMove(1));
            MoveBottomCommand = new RelayCommand(() => MoveBy(VehiclesDetailsList.Count), () => CanMove(VehiclesDetailsList.Count));

            
        }

        /// <summary>
        /// Leaves Setting and every collection unset, so the properties that read Setting cannot be
        /// used on an instance built this way.
        /// </summary>
        public TalvedexESVAViewModel()
        {
        }

        public ObservableCollection<GridColumn> ColumnCollection { get; private set; }
        public RelayCommand MoveTopCommand { get; private set; }
        public RelayCommand MoveUpCommand { get; private set; }
        public RelayCommand MoveDownCommand { get; private set; }
        public RelayCommand MoveBottomCommand { get; private set; }
        public Dictionary<string, object> UnknownDataList { get; set; }
        public BindingList<VehicleData> VehiclesDetailsList { get; private set; }
        public TalvedexESVAVehicleDetails[] Vehicles { get; set; }
        /// <summary>
        /// Static, so PriceTypes and CurrencyNames are shared by all instances and hold the arrays
        /// from the most recent constructor call.
        /// </summary>
        public static TalvedexESVAPriceTypes[] PriceTypes { get; set; }
        public Dictionary<string, int> PriceTypesList { get; set; }
        public static CurrencyNames[] CurrencyNames { get; set; }
        public BindingList<string> CurrencyList { get; set; }
        /// <summary>
        /// A new list is built on each read, so callers cannot change the shared set.
        /// </summary>
        public IList<string> PropertiesToSearch { get { return new List<string>() { "sDescription", "sFilename" }; } }

        public TalvedexESVAValueSheetNames SelectedValueSheet
        {
            get { return _selectedValueSheet; }
            set
            {

                // A null value is ignored, so the selection can never be cleared once made.
                if (value != null)
                {
                    // Clears the flag on every sheet first, so only one sheet stays marked as
                    // selected.
                    foreach (var v in ValueSheetNamesList)
                        v.BSelected = false;

                    _selectedValueSheet = value;

                    if (_selectedValueSheet != null)
                    {
                        _selectedValueSheet.BSelected = true;

                        // When following the sheet's currency is on, the sheet's label goes
                        // through the SelectedCurrency setter, which also updates
                        // PsDefaultCurrencyCode.
                        if (Setting.PbUseValueSetCurrency == true)
                        {
                            SelectedCurrency = _selectedValueSheet.sCurrencyCountryAndCode;
                            NotifyPropertyChanged("SelectedCurrency");
                        }
                    }
                    
                    NotifyPropertyChanged("SelectedValueSheet");
                }
            }
        }

        public string SelectedCurrency
        {
            get { return _SelectedCurrency; }
            set
            {
                // A label that matches no currency is still stored and shown, but Setting keeps
                // its earlier code.
                if (value != null)
                {

                    foreach (var c in CurrencyNames)
                    {
                        if (value == c.SCountryName + " (" + c.SISOAbbr + ")")
                        {
                            Setting.PsDefaultCurrencyCode = c.SISOAbbr;
                            // Choosing a currency that differs from the sheet's own code turns off
                            // following the sheet. For example, with sheet code "EUR", picking
                            // "Japan (JPY)" sets the code to "JPY" and UseValueSetCurrency to
                            // false.
                            if (_selectedValueSheet != null && Setting.PsDefaultCurrencyCode != _selectedValueSheet.sCurrencyCode)
                            {
                                // This assigns false, so the UseValueSetCurrency setter skips its
                                // branch and does not call back into this setter.
                                this.UseValueSetCurrency = false;
                                NotifyPropertyChanged("UseValueSetCurrency");
                            }

                            break;
                        }
                    }

                }

                _SelectedCurrency = value;
                NotifyPropertyChanged("SelectedCurrency");
            }
        }

        public bool UseValueSetCurrency
        {
            get { return Setting.PbUseValueSetCurrency; }
            set
            {
                // Stored only in Setting; this property has no field of its own.
                Setting.PbUseValueSetCurrency = value;
                // Turning the option on copies the currency of the current sheet, when a sheet
                // is selected.
                if (Setting.PbUseValueSetCurrency == true && _selectedValueSheet != null)
                {
                    // If the sheet's label came from the constructor's fallback, its code differs
                    // from sCurrencyCode, so this call turns the option back off through the
                    // SelectedCurrency setter.
                    SelectedCurrency = _selectedValueSheet.sCurrencyCountryAndCode;
                    NotifyPropertyChanged("SelectedCurrency");
                }

                NotifyPropertyChanged("UseValueSetCurrency");
            }
        }
        IntPtr Parent { get; set; }

        public DelegateCommand OnLoadCommand { get; private set; }

        public BindingList<TalvedexESVAValueSheetNames> ValueSheetNamesList
        {
            get { return _ValueSheetNamesList; }
            set
            {
                _ValueSheetNamesList = value;
                NotifyPropertyChanged("ValueSheetNamesList");
            }
        }
        public object SelectedUnknownData
        {

            get
            {
                // Reads the flags in a fixed order: zero value first, then discard, and otherwise
                // benchmark.
                if (Setting.UseZeroValue == true)
                    return UnknownDataList["Use zero value"];
                else if (Setting.DiscardItemFromAnalysis == true)
                    return UnknownDataList["Discard item from analysis"];
                else
                    return UnknownDataList["Use benchmark value"];

            }
            set
            {
                if (value == null)
                    return;

                // UnknownDataType is private, so only values taken from UnknownDataList can match
                // here; any other object is ignored without a notice.
                if (value is UnknownDataType)
                {
                    UnknownDataType type = (UnknownDataType)value;

                    switch (type)
                    {
                        // Each case sets exactly one of the three flags, which keeps the getter's
                        // result the same as the case chosen.
                        case UnknownDataType.UseBenchmarkValue:
                            Setting.UseBenchmarkValue = true;
                            Setting.UseZeroValue = false;
                            Setting.DiscardItemFromAnalysis = false;
                            break;
                        case UnknownDataType.UseZeroValue:
                            Setting.UseBenchmarkValue = false;
                            Setting.UseZeroValue = true;
                            Setting.DiscardItemFromAnalysis = false;
                            break;
                        case UnknownDataType.DiscardItemFromAnalysis:
                            Setting.UseBenchmarkValue = false;
                            Setting.UseZeroValue = false;
                            Setting.DiscardItemFromAnalysis = true;
                            break;
                        default:
                            break;
                    }

                    NotifyPropertyChanged("SelectedUnknownData");

                }
            }
        }

        public int SelectedPriceType
        {
            // Passes straight through to Setting and raises no change notice.
            get { return Setting.piPriceTypeIndex; }
            set { Setting.piPriceTypeIndex = value; }
        }

        public TalvedexESVASettings Setting
        {
            get { return _Setting; }
            set
            {
                _Setting = value;
                NotifyPropertyChanged("Setting");
            }
        }

        public VehicleData SelectedVehicle
        {
            get
            {
                return _selectedVehicle;
            }
            set
            {
                if (value != _selectedVehicle)
                {
                    _selectedVehicle = value;
                    NotifyPropertyChanged("SelectedVehicle");
                }
            }
        }

        GridColumn CreateColumn(VehicleHeader vh)
        {
            // Builds a path like "Data[42]" for schema ID 42, which points at the same key the
            // constructor adds to each row's Data.
            string Bindingpath = string.Format("Data" + "[{0}]", vh.lSchemaID);
            DataTemplate ToolTipTemplate = CreateToolTipDataTemplate(vh.sFullHeader);

            // Type 4 gets a date column shown as a short date; every other type gets a text
            // column, with its member type set below.
            if (vh.iDBIType == 4)
            {
                GridDateTimeColumn gridDateTimeColumnVehicle = new GridDateTimeColumn
                {
                    HeaderText = vh.sAbbrHeader,
                    MappingName = Bindingpath,
                    ShowHeaderToolTip = true,
                    ColumnMemberType = typeof(DateTime),
                    ShowToolTip = true,
                    AllowFiltering = false,
                    UseBindingValue = true,
                    FilterBehavior = FilterBehavior.StringTyped,
                    HeaderToolTipTemplate = ToolTipTemplate,
                    Pattern = DateTimePattern.ShortDate,
                    TextAlignment = TextAlignment.Center,
                };
                return gridDateTimeColumnVehicle;
            }
            else
            {
                //Added to fill data in Grid columns
                GridTextColumn gridTextColumnVehicle = new GridTextColumn
                {
                    HeaderText = vh.sAbbrHeader,
                    MappingName = Bindingpath,
                    ShowHeaderToolTip = true,
                    ShowToolTip = true,
                    AllowFiltering = false,
                    UseBindingValue = true,
                    FilterBehavior = FilterBehavior.StringTyped,
                    HeaderToolTipTemplate = ToolTipTemplate,
                };

                if (vh.iDBIType == 2)
                {
                    gridTextColumnVehicle.ColumnMemberType = typeof(float);
                    // Float columns get a display binding with two decimal places, so 3.14159
                    // shows as 3.14.
                    gridTextColumnVehicle.DisplayBinding = new Binding() { Path = new System.Windows.PropertyPath(Bindingpath), StringFormat = "{0:N2}" };
                    gridTextColumnVehicle.TextAlignment = TextAlignment.Center;
                }
                else if (vh.iDBIType == 1)
                {
                    gridTextColumnVehicle.ColumnMemberType = typeof(int);
                    gridTextColumnVehicle.TextAlignment = TextAlignment.Center;
                }
                else
                {
                    gridTextColumnVehicle.ColumnMemberType = typeof(string);
                }

                return gridTextColumnVehicle;
            }

        }

        DataTemplate CreateToolTipDataTemplate(string ToolTip)
        {
            // The header text passes through SecurityElement.Escape, so quotes, ampersands and
            // angle brackets in it cannot break the XAML before XamlReader parses it.
            string Content = @"<DataTemplate
            xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""> 
            <TextBlock Text=""" + SecurityElement.Escape(ToolTip) + @"""/>
            </DataTemplate>";
            var stringReader = new StringReader(Content);
            var xmlReader = XmlReader.Create(stringReader);

            return XamlReader.Load(xmlReader) as DataTemplate;
        }

        #region Move-Up / Move-Down
        private bool CanMove(int howToMove)
        {
            if (SelectedVehicle != null)
            {
                // The list extension takes a collection, so the single selected row is wrapped in
                // one.
                ObservableCollection<VehicleData> selectedItems = new ObservableCollection<VehicleData>();
                selectedItems.Add(SelectedVehicle);

                return VehiclesDetailsList != null && VehiclesDetailsList.Count > 0 && VehiclesDetailsList.CanMove(selectedItems, howToMove);
            }
            // With no selected row, every move command is disabled.
            return false;
        }

        private void MoveBy(int variation)
        {
            // A move needs at least two rows; otherwise nothing happens.
            if (SelectedVehicle != null && VehiclesDetailsList != null && VehiclesDetailsList.Count > 1)
            {
                // you can move only one item at a time
                ObservableCollection<VehicleData> selectedItems = new ObservableCollection<VehicleData>();
                selectedItems.Add(SelectedVehicle);

                VehiclesDetailsList.MoveBy(selectedItems, variation);
                // Assigns from the collection handed to the extension; the setter raises a notice
                // only when the reference changes.
                SelectedVehicle = selectedItems[0];
            }
        }
        #endregion


        public override void ExecuteOKCommand(object parameter)
        {

            if (ValueSheetNamesList != null)
            {

                // OK does nothing unless some sheet is marked selected, and then OKAction is not
                // called.
                var item = ValueSheetNamesList.Where(x => x.BSelected).FirstOrDefault();
                if (item != null)
                {
                    Setting.PsDefaultValueSet = item.sFilename;
                    Setting.PiValueSetSheetNameIndex = item.PiValueSetIndex;
                    // Writes each row's grid position into the source vehicle through its recorded
                    // index. For example, if the vehicle first at index 3 is now the top row,
                    // Vehicles[3].iPosition becomes 0.
                    for (int j = 0; j < VehiclesDetailsList.Count(); j++)
                    {
                        Vehicles[VehiclesDetailsList[j].iIndex].iPosition = j;

                    }
                    if (OKAction != null)
                        OKAction();
                }
            }
        }

        private enum UnknownDataType
        {
            UseBenchmarkValue,
            UseZeroValue,
            DiscardItemFromAnalysis
        }

        public override bool CanExecuteOkCommand(object parameter)
        {
            // OK is enabled only once a sheet has been selected.
            return !(null == SelectedValueSheet);
        }

        public void OnLoadCommandHandler(object obj)
        {
            // Restores the sheet the caller marked as selected; if none is marked, the null result
            // is ignored by the setter.
            SelectedValueSheet = ValueSheetNamesList.FirstOrDefault(v => v.BSelected == true);
        }
    }
}
