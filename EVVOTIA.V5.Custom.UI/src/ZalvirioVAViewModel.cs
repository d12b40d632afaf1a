/*
 * Backs a settings dialog in which the user picks a value sheet, a currency, a price type and a
 * rule for unknown data, and reorders vehicles in a grid. The constructor turns the incoming
 * arrays into bindable lists, gives each sheet a currency display string, builds one grid column
 * per vehicle header and one row per vehicle, keying each row's values by the header's schema ID.
 * The selection properties write straight into the shared settings object, and the value sheet,
 * currency and value-set-currency setters update one another. The OK command copies the chosen
 * sheet and the final row order back into the settings and the vehicle array, then runs OKAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Security;

using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

using System.Xml;
using System.IO;

using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Core.UI.Utility.Extensions;
using EVVOTIA.V5.Core.UI.Utility;

using Syncfusion.Windows.Shared;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Data;


namespace EVVOTIA.V5.Custom.UI
{
    public class ZalvirioVAViewModel : ViewBaseModel<ZalvirioVAViewModel>
    {
        /// <summary>
        /// The boxed values of this enum are the values stored in UnknownDataList, and the
        /// SelectedUnknownData setter turns each one into exactly one of three true flags on the
        /// settings.
        /// </summary>
        private enum UnknownDataType
        {
            /// <summary>
            /// Use Benchmark Value
            /// </summary>
            UseBenchmarkValue,
            /// <summary>
            /// Use Zero Value
            /// </summary>
            UseZeroValue,
            /// <summary>
            /// Discard item from analysis
            /// </summary>
            DiscardItemFromAnalysis
        }

        /// <summary>
        /// Holds the sheet last chosen through SelectedValueSheet, and is read by the currency
        /// setters to compare or copy the sheet's currency.
        /// </summary>
        private ZalvirioVAValueSheetNames _selectedValueSheet;
        private string _SelectedCurrency;
        private BindingList<ZalvirioVAValueSheetNames> _ValueSheetNamesList;
        private ZalvirioVASettings _Setting;

        /// <summary>
        /// Row selected in the vehicle grid and the row the move commands act on.
        /// </summary>
        private ZalvirioVAVehicleData _selectedVehicle;


        /// <summary>
        /// The order of steps matters: sheets and currencies must be set up before the default
        /// currency is chosen, and the columns must be built from the same header array whose
        /// positions drive the per-vehicle switch below.
        /// </summary>
        public ZalvirioVAViewModel(IntPtr parent, ZalvirioVASettings settings, ZalvirioVAValueSheetNames[] ValueSheetNamesList,
			CurrencyNames[] currencyNames, ZalvirioVAPriceTypes[] pricetypes, ZalvirioVAVehicleDetails[] vehicles,
            ZalvirioVAVehicleHeader[] vehicleheaders)
        {
            Parent = parent;
            OnLoadCommand = new DelegateCommand(OnLoadCommandHandler);

            // Null entries are dropped into a new list, so later code can read every sheet's
            // members without null checks.
            this.ValueSheetNamesList = new BindingList<ZalvirioVAValueSheetNames>(ValueSheetNamesList.Where(x => x is not null).ToList());

            // A null settings argument falls back to a fresh settings object, so later code can
            // rely on Setting being non-null.
            this.Setting = settings != null ? settings : new ZalvirioVASettings();

            // Display text maps to the enum values. The SelectedUnknownData getter looks entries
            // up by these exact keys, so the keys and the getter must change together.
            UnknownDataList = new Dictionary<string, object>();
            UnknownDataList.Add("Use benchmark value", UnknownDataType.UseBenchmarkValue);
            UnknownDataList.Add("Use zero value", UnknownDataType.UseZeroValue);
            UnknownDataList.Add("Discard item from analysis", UnknownDataType.DiscardItemFromAnalysis);


            CurrencyNames = currencyNames;
            
			// Each entry has the form "Country (ISO)", for example "Country (ABC)". The same
			// format is rebuilt in the SelectedCurrency setter and in the loops below, and string
			// equality links them, so all of these must stay in step. Entries are sorted by
			// country name.
			CurrencyList = currencyNames != null && currencyNames.Count() != 0 ? new BindingList<string>
				(currencyNames.Where(x => x is not null).OrderBy(x => x.SCountryName).Select(val => val.SCountryName + " (" + val.SISOAbbr + ")").ToList()) : new BindingList<string>();

			
			PriceTypes = pricetypes;

            // Dictionary.Add throws ArgumentException if two price types share a PriceType name.
            PriceTypesList = new Dictionary<string, int>();
            foreach (var v in PriceTypes)
            {
                PriceTypesList.Add(v.PriceType, v.PriceIndex);
            }

            // Each sheet gets the display string of the currency whose ISO code matches its
            // sCurrencyCode, or the first currency in the array when there is no match.
            foreach (var item in this.ValueSheetNamesList)
            {
                item.sCurrencyCountryAndCode = null;
                item.SelectCurrencyItem = CurrencyNames.Where(x => x.SISOAbbr == item.sCurrencyCode).FirstOrDefault();
                if (item.SelectCurrencyItem is not null)
                    item.sCurrencyCountryAndCode = CurrencyNames.Where(x => x.SISOAbbr == item.SelectCurrencyItem.SISOAbbr).FirstOrDefault().SCountryName + " (" + item.SelectCurrencyItem.SISOAbbr + ")";
                else
                    item.sCurrencyCountryAndCode = CurrencyNames.FirstOrDefault().SCountryName + " (" + CurrencyNames.FirstOrDefault().SISOAbbr + ")";
            }

            // Preselects the default currency from the settings. Going through the
            // SelectedCurrency setter writes the same code back, and because no sheet is selected
            // yet, that setter leaves UseValueSetCurrency alone.
            foreach (var item in CurrencyNames)
            {
                if (Setting.PsDefaultCurrencyCode == item.SISOAbbr)
                {					
					this.SelectedCurrency = item.SCountryName + " (" + item.SISOAbbr + ")";
                    break;
                }
            }

            // With no match, the first sorted entry is used, and its setter overwrites
            // PsDefaultCurrencyCode with that entry's ISO code.
            if (this.SelectedCurrency == null)
                this.SelectedCurrency = this.CurrencyList[0];

            // Each column's MappingName "Data[id]" binds to the row's Data dictionary entry under
            // the same schema ID string.
            this.ColumnCollection = new ObservableCollection<GridColumn>();
            foreach (var vh in vehicleheaders)
            {
                this.ColumnCollection.Add(CreateColumn(vh));
            }

            this.Vehicles = vehicles;
            this.VehiclesDetailsList = new BindingList<ZalvirioVAVehicleData>();

            // i records each vehicle's position in the incoming array. ExecuteOKCommand uses it to
            // find the vehicle again after the rows have been reordered.
            var i = 0;
            foreach (var item in vehicles)
            {
                var vd = new ZalvirioVAVehicleData(i);
                // Headers are positional: the first five map to fixed vehicle fields, and each
                // later header j reads aVehicleDefaultSelect[j - 5]. For example, j = 7 reads
                // element 2, picking lValue, fValue, sFull or dtValue by iDBIType 1 to 4. Any
                // other iDBIType adds no entry for that header.
                for (var j = 0; j < vehicleheaders.Count(); j++)
                {
                    switch (j)
                    {
                        case 0:
                            vd.Data.Add(vehicleheaders[j].lSchemaID.ToString(), item.lUID);
                            break;
                        case 1:
                            vd.Data.Add(vehicleheaders[j].lSchemaID.ToString(), item.sMake);
                            break;
                        case 2:
                            vd.Data.Add(vehicleheaders[j].lSchemaID.ToString(), item.sModel);
                            break;
                        case 3:
                            vd.Data.Add(vehicleheaders[j].lSchemaID.ToString(), item.sVersionName);
                            break;
                        case 4:
                            vd.Data.Add(vehicleheaders[j].lSchemaID.ToString(), item.iModelGeneration);
                            break;
                        default:
                            switch (vehicleheaders[j].iDBIType)
                            {
                                case 1:
                                    vd.Data.Add(vehicleheaders[j].lSchemaID.ToString(), item.aVehicleDefaultSelect[j - 5].lValue);
                                    break;
                                case 2:
                                    vd.Data.Add(vehicleheaders[j].lSchemaID.ToString(), item.aVehicleDefaultSelect[j - 5].fValue);
                                    break;
                                case 3:
                                    vd.Data.Add(vehicleheaders[j].lSchemaID.ToString(), item.aVehicleDefaultSelect[j - 5].sFull);
                                    break;
                                case 4:
                                    vd.Data.Add(vehicleheaders[j].lSchemaID.ToString(), item.aVehicleDefaultSelect[j - 5].dtValue);
                                    break;
                            }
                            break;
                    }
                }
                this.VehiclesDetailsList.Add(vd);
                i++;
            }
            // The first row is preselected by writing the field directly, so no change
            // notification is raised during construction.
            if (this.VehiclesDetailsList != null && this.VehiclesDetailsList.Count > 0)
            {
                _selectedVehicle = this.VehiclesDetailsList[0];
            }

            // Each command passes a fixed argument to MoveBy and CanMove: 0 for top, -1 for up, 1
            // for down, and the row count for bottom. The count is read inside the lambda, so it
            // is the count at the time the command runs. The list extension methods decide what
            // each value means.
            this.MoveTopCommand = new RelayCommand(() => this.MoveBy(0), () => this.CanMove(0));
            this.MoveUpCommand = new RelayCommand(() => this.MoveBy(-1), () => this.CanMove(-1));
            this.MoveDownCommand = new RelayCommand(() => this.MoveBy(1), () => this.CanMove(1));
            this.MoveBottomCommand = new RelayCommand(() => this.MoveBy((this.VehiclesDetailsList.Count)), () => this.CanMove((this.VehiclesDetailsList.Count)));

		}

        /// <summary>
        /// Creates an instance with every list, command and Setting left null, so the members that
        /// read them cannot be used on such an instance.
        /// </summary>
        public ZalvirioVAViewModel()
        {
        }

        public ObservableCollection<GridColumn> ColumnCollection { get; private set; }

        public RelayCommand MoveTopCommand { get; private set; }
        public RelayCommand MoveUpCommand { get; private set; }
        public RelayCommand MoveDownCommand { get; private set; }
        public RelayCommand MoveBottomCommand { get; private set; }

        public Dictionary<string, object> UnknownDataList { get; set; }

        public BindingList<ZalvirioVAVehicleData> VehiclesDetailsList { get; private set; }

        public ZalvirioVAVehicleDetails[] Vehicles { get; set; }

        /// <summary>
        /// Static, so assigning it in the constructor replaces the value seen by every instance.
        /// </summary>
        public static ZalvirioVAPriceTypes[] PriceTypes { get; set; }

        public Dictionary<string, int> PriceTypesList { get; set; }

        /// <summary>
        /// Static and shared by every instance. The SelectedCurrency setter and the constructor
        /// loops both search it by ISO code or display string.
        /// </summary>
        public static CurrencyNames[] CurrencyNames { get; set; }

        public BindingList<string> CurrencyList { get; set; }

        /// <summary>
        /// Returns a new list on each read, naming the sheet members that are searched.
        /// </summary>
        public IList<string> PropertiesToSearch
        {
            get
            {
                var list = new List<string> { "sDescription", "sFilename" };
                return list;
            }
        }

        /// <summary>
        /// Null assignments are ignored and raise no notification. Otherwise every sheet's
        /// BSelected is cleared and only the new one is set, which keeps a single selected sheet
        /// for ExecuteOKCommand to find.
        /// </summary>
        public ZalvirioVAValueSheetNames SelectedValueSheet
        {
            get
            {
                return _selectedValueSheet;
            }
            set
            {
                if (value != null)
                {
                    foreach (ZalvirioVAValueSheetNames sn in this.ValueSheetNamesList)
                        sn.BSelected = false;

                    _selectedValueSheet = value;
                    if (_selectedValueSheet != null)
                    {
                        _selectedValueSheet.BSelected = true;
                    }
                    // When the value-set currency option is on, the sheet's display string passes
                    // through the SelectedCurrency setter, which also updates
                    // PsDefaultCurrencyCode.
                    if (Setting.PbUseValueSetCurrency)
                    {
						SelectedCurrency = _selectedValueSheet.sCurrencyCountryAndCode;
						NotifyPropertyChanged("SelectedCurrency");
					}
                    NotifyPropertyChanged("SelectedValueSheet");
                }
            }
        }

        /// <summary>
        /// Stores any string, even one that matches no currency, but only a matching "Country
        /// (ISO)" string updates PsDefaultCurrencyCode.
        /// </summary>
        public string SelectedCurrency
        {
            get
            {
                return _SelectedCurrency;
            }
            set
            {
                if(value != null)
                {
                    foreach(CurrencyNames cur in CurrencyNames)
                    {
                        if(value  == cur.SCountryName + " (" + cur.SISOAbbr + ")")
                        {
                            this.Setting.PsDefaultCurrencyCode = cur.SISOAbbr;
                            // Choosing a currency whose code differs from the selected sheet's
                            // code switches the value-set currency option off, so the manual
                            // choice is not overwritten by the sheet.
                            if(this._selectedValueSheet != null && this.Setting.PsDefaultCurrencyCode != this._selectedValueSheet.sCurrencyCode)
                            {
                                UseValueSetCurrency = false;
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

        /// <summary>
        /// Stored only in the settings object. Turning it on with a sheet selected copies that
        /// sheet's currency into SelectedCurrency.
        /// </summary>
        public bool UseValueSetCurrency
        {
            get
            {
                return Setting.PbUseValueSetCurrency;
            }

            set
            {
                Setting.PbUseValueSetCurrency = value;
                if (Setting.PbUseValueSetCurrency && _selectedValueSheet != null)
                {
					// Copies the selected sheet's currency; with no sheet selected yet, the
					// sheet's setter copies it once one is selected.
					SelectedCurrency = _selectedValueSheet.sCurrencyCountryAndCode;
					NotifyPropertyChanged("SelectedCurrency");
				}
                NotifyPropertyChanged("UseValueSetCurrency");
            }
        }

        private IntPtr Parent { get; set; }

        public DelegateCommand OnLoadCommand { get; private set; }

        public BindingList<ZalvirioVAValueSheetNames> ValueSheetNamesList
        {
            get
            {
                return this._ValueSheetNamesList;
            }
            set
            {
                this._ValueSheetNamesList = value;
                NotifyPropertyChanged("ValueSheetNamesList");
            }
        }

        /// <summary>
        /// The getter checks the zero flag first, then the discard flag, and otherwise reports the
        /// benchmark choice, so the benchmark value is the default when no flag is set.
        /// </summary>
        public object SelectedUnknownData
        {
            get
            {
                if (Setting.UseZeroValue)
                    return UnknownDataList["Use zero value"];
                else if (Setting.DiscardItemFromAnalysis)
                    return UnknownDataList["Discard item from analysis"];
                else
                    return UnknownDataList["Use benchmark value"];
            }
            set
            {
                if (value == null)
                    return;
                // Values that are not this enum type are ignored and raise no notification.
                if (value is UnknownDataType)
                {
                    UnknownDataType type = (UnknownDataType)value;
                    switch (type)
                    {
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
                    }
                    NotifyPropertyChanged("SelectedUnknownData");
                }
            }
        }

        /// <summary>
        /// Reads and writes the settings index directly without raising a change notification.
        /// </summary>
        public int SelectedPriceType
        {
            get
            {
                return Setting.piPriceTypeIndex;
            }
            set
            {
                Setting.piPriceTypeIndex = value;
            }
        }

        public ZalvirioVASettings Setting
        {
            get
            {
                return this._Setting;
            }
            set
            {
                this._Setting = value;
                NotifyPropertyChanged("Setting");
            }
        }

        public ZalvirioVAVehicleData SelectedVehicle
        {
            get
            {
                return this._selectedVehicle;
            }
            set
            {
                // Notifies only when the reference changes, so assigning the same row again raises
                // nothing.
                if (value != _selectedVehicle)
                {
                    _selectedVehicle = value;
                    NotifyPropertyChanged("SelectedVehicle");
                }
            }
        }

        /// <summary>
        /// Builds a date column for iDBIType 4. Every other type gets a text column typed by
        /// iDBIType: 2 is float, 1 is int, and anything else is string.
        /// </summary>
        private GridColumn CreateColumn(ZalvirioVAVehicleHeader vh)
        {
            var mappingName = $"Data[{vh.lSchemaID}]";

            var toolTipDataTemplate = CreateToolTipDataTemplate(vh.sFullHeader);

            if (vh.iDBIType == 4)
            {
                return new GridDateTimeColumn()
                {
                    HeaderText = vh.sAbbrHeader,
                    MappingName = mappingName,
                    ShowHeaderToolTip = true,
                    ColumnMemberType = typeof(DateTime),
                    ShowToolTip = true,
                    AllowFiltering = false,
                    UseBindingValue = true,
                    FilterBehavior = FilterBehavior.StringTyped,
                    HeaderToolTipTemplate = toolTipDataTemplate,
                    Pattern = DateTimePattern.LongDate,
                    TextAlignment = TextAlignment.Center
                };
            }

            var gridColumn = new GridTextColumn
            {
                HeaderText = vh.sAbbrHeader,
                MappingName = mappingName,
                ShowHeaderToolTip = true,
                ShowToolTip = true,
                AllowFiltering = false,
                UseBindingValue = true,
                FilterBehavior = FilterBehavior.StringTyped,
                HeaderToolTipTemplate = toolTipDataTemplate
            };

            if (vh.iDBIType == 2)
            {
                gridColumn.ColumnMemberType = typeof(float);
                // N2 shows two decimals with group separators in the current culture, for example
                // 1234.5 as "1,234.50".
                gridColumn.DisplayBinding = new Binding { Path = new PropertyPath(mappingName), StringFormat = "{0:N2}" };
                gridColumn.TextAlignment = TextAlignment.Center;
            }
            else if (vh.iDBIType == 1)
            {
                gridColumn.ColumnMemberType = typeof(int);
                gridColumn.TextAlignment = TextAlignment.Center;
            }
            else
            {
                gridColumn.ColumnMemberType = typeof(string);
            }

            return gridColumn;
        }

        /// <summary>
        /// Builds the tooltip template from XAML text. SecurityElement.Escape turns characters such
        /// as &amp;, &lt; and quotes in the header text into entities, so the XAML still parses.
        /// </summary>
        private DataTemplate CreateToolTipDataTemplate(string ToolTip)
        {
            var strAdvSearchResult =
            "<DataTemplate" + "\r\n" +
            "            xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"> "+ "\r\n" +
            "            <TextBlock Text=\"" + SecurityElement.Escape(ToolTip) + "\"/>"+ "\r\n" +
            "            </DataTemplate>";

            var reader = new StringReader(strAdvSearchResult);
            var xmlReader = XmlReader.Create(reader);
            return XamlReader.Load(xmlReader) as DataTemplate;
        }

        /// <summary>
        /// The list extension takes a collection of items, so the single selected row is wrapped in
        /// one. With no selected row, nothing can move.
        /// </summary>
        bool CanMove(int howToMove)
        {
            if (this.SelectedVehicle != null)
            {
                var selItems = new ObservableCollection<ZalvirioVAVehicleData>();
                selItems.Add(this.SelectedVehicle);

                return (this.VehiclesDetailsList != null && this.VehiclesDetailsList.Count > 0 &&
                        this.VehiclesDetailsList.CanMove(selItems, howToMove));
            }
            return false;
        }

        void MoveBy(Int32 variation)
        {
            // Moving needs a selected row and at least two rows.
            if (this.SelectedVehicle != null && this.VehiclesDetailsList != null && this.VehiclesDetailsList.Count > 1)
            {
                var selItems = new ObservableCollection<ZalvirioVAVehicleData>();
                selItems.Add(this.SelectedVehicle);
                this.VehiclesDetailsList.MoveBy(selItems, variation);
                // Reads the row back from the collection handed to the extension, so the selection
                // follows whatever item the move leaves there.
                this.SelectedVehicle = selItems[0];
            }
        }

        public override void ExecuteOKCommand(object parameter)
        {
            if (ValueSheetNamesList != null)
            {

                // The selected sheet is found through its BSelected flag rather than
                // SelectedValueSheet. If no sheet is flagged, nothing is saved and OKAction is not
                // run.
                var item = this.ValueSheetNamesList.Where(x => x.BSelected == true).FirstOrDefault();
                if(item is not null)
                {
                    Setting.PsDefaultValueSet = item.sFilename;
                    Setting.PiValueSetSheetNameIndex = item.PiValueSetIndex;

                    // Writes the final grid order back into the original array. For example, if
                    // the vehicle that started at index 2 is now the top row,
                    // Vehicles[2].iPosition becomes 0.
                    for (int i = 0; i < this.VehiclesDetailsList.Count(); i++)
                    {
                        this.Vehicles[this.VehiclesDetailsList[i].iIndex].iPosition = i;
                    }

                    if (OKAction != null)
                    {
                        OKAction();
                    }
                }
            }
        }

        /// <summary>
        /// OK stays disabled until a value sheet has been chosen.
        /// </summary>
        public override bool CanExecuteOkCommand(object parameter)
        {
            return !(null == SelectedValueSheet);
        }


        public void OnLoadCommandHandler(object obj)
        {
            // Reapplies the sheet already flagged in the incoming data through the setter, so the
            // currency sync and notifications run. If none is flagged, the null result is ignored
            // by the setter.
            this.SelectedValueSheet = this.ValueSheetNamesList.Where(v => v.BSelected == true).FirstOrDefault();
        }

    }
}
