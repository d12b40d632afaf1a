/*
 * Drives a vehicle price grid and its edit boxes. The constructor builds one grid column per
 * header and one row per vehicle, with row values keyed by schema id, then selects the first row.
 * Selecting a row fills six price boxes (retail, base and wholesale, each with an adjusted value)
 * from the vehicle's user prices, or from its stored prices when a user price is -1, and settles
 * the checked price type in settings. UpdateCommand is allowed only when every box parsed and some
 * box differs from what is stored; it writes the boxes back into the vehicle's user fields. A
 * stored price of -1 marks that kind as absent.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Syncfusion.UI.Xaml.Grid;
using System.Collections.ObjectModel;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System.Windows.Markup;
using System.IO;
using System.Security;
using System.Xml;
using Syncfusion.Data;
using Syncfusion.Windows.Shared;

namespace EVVOTIA.V5.Custom.UI
{    
    //===============================================//

    public class MelvirixGapChartViewModel : ViewBaseModel<MelvirixGapChartViewModel>
    {
        /// <summary>
        /// vehicleheaders gives both the columns and, by position, which vehicle field lands in
        /// each row cell, so header order must match the switch below; settings is shared and its
        /// piPriceType changes as rows are selected.
        /// </summary>
        public MelvirixGapChartViewModel(IntPtr parent, MelvirixGapChartVehicleDetails[] vehicles, MelvirixGapChartVehicleHeader[] vehicleheaders, MelvirixGapChartSettings settings)
        {
            Parent = parent;
            this.settings = settings;
  
            ColumnCollection = new ObservableCollection<GridColumn>();
            foreach (MelvirixGapChartVehicleHeader vh in vehicleheaders)
            {
                ColumnCollection.Add(CreateColumn(vh));
            }

            // Kept so a row's iIndex can reach the full details, including prices that are not
            // shown as columns.
            Vehicles = vehicles;
            VehiclesDetailsList = new BindingList<MelvirixGapChartVehicleData>();
            {
                // index is the vehicle's position in the array, which every later price lookup
                // uses through iIndex.
                int index = 0;
                foreach (MelvirixGapChartVehicleDetails vehicle in vehicles)
                {

                    var data = new MelvirixGapChartVehicleData(index);

                    for (int i = 0; i < vehicleheaders.Count(); i++)
                    {
                        object tempValue;
                        // Header position, not schema id, picks the field: header 0 gets lUID,
                        // header 9 the price, and headers past 9 get no cell. For example a header
                        // 9 with lSchemaID 42 and a price of 9999.5 stores Data["42"] = "9999.50".
                        switch (i)
                        {
                            case 0:tempValue = vehicle.lUID; break;
                            case 1: tempValue = vehicle.sMake; break;
                            case 2: tempValue = vehicle.sModel; break;
                            case 3: tempValue = vehicle.sVersionName; break;
                            case 4: tempValue = vehicle.sFuelType; break;
                            case 5: tempValue = vehicle.sNoDoors; break;
                            case 6: tempValue = vehicle.sBodyType; break;
                            case 7: tempValue = vehicle.sMaxPowerHP; break;
                            case 8: tempValue = vehicle.sPriceCurrency; break;
                            case 9: tempValue = vehicle.fPrice.ToString("0.00"); break;
                            default: continue;
                        }
                        // The key is the schema id as text, the same id CreateColumn puts in the
                        // binding path Data[id]; a repeated schema id makes Add throw.
                        data.Data.Add(vehicleheaders[i].lSchemaID.ToString(), tempValue);
                    }
                    VehiclesDetailsList.Add(data);
                    index++;
                }

                // Allowed only with a row selected, so the price methods below can read
                // Vehicles[_selectedVehicle.iIndex] without their own null check.
                UpdateCommand = new RelayCommand(() => UpdateVehiclePrices(),() => _selectedVehicle != null && IsUpdateEnabled()); 

                // Selected through the setter, which fills the price boxes and the price type.
                if (VehiclesDetailsList.Count > 0)
                    SelectedVehicle = VehiclesDetailsList[0];
            }
        }

        /// <summary>
        /// Vehicles, settings and the collections stay null on an instance made this way, and the
        /// selection and price members read them.
        /// </summary>
        public MelvirixGapChartViewModel()
        {

        }

        public RelayCommand UpdateCommand { get; private set; }
        /// <summary>
        /// One validity flag per price box, set by that box's setter; any false flag makes
        /// IsUpdateEnabled return false.
        /// </summary>
        private bool _ValidRetailPrice = true;
        private bool _ValidAdjustedRetailPrice = true;
        private bool _ValidBasePrice = true;
        private bool _ValidAdjustedBasePrice = true;
        private bool _ValidWholesalePrice = true;
        private bool _ValidAdjustedWholesalePrice = true;
        public ObservableCollection<GridColumn> ColumnCollection { get; private set; }
        public BindingList<MelvirixGapChartVehicleData> VehiclesDetailsList { get; private set; }
        public MelvirixGapChartVehicleDetails[] Vehicles { get; private set; }
        public MelvirixGapChartSettings settings { get; private set; }
        private IntPtr Parent { get; set; }

        /// <summary>
        /// A stored price of -1 means the vehicle has no retail price, which disables this choice
        /// and skips its fill and write-back; IsBaseEnabled and IsWholesaleEnabled apply the same
        /// rule to their own stored price.
        /// </summary>
        public bool IsRetailEnabled
        {
            get { return _selectedVehicle != null && Vehicles[_selectedVehicle.iIndex].fPrice != -1; }
        }
        private bool _IsRetailChecked;
        /// <summary>
        /// Checking this records price type 1 in the shared settings; unchecking leaves piPriceType
        /// as it was.
        /// </summary>
        public bool IsRetailChecked
        {
            get { return _IsRetailChecked; }
            set
            {
                _IsRetailChecked = value;
                if (_IsRetailChecked)
                    settings.piPriceType = 1;
                NotifyPropertyChanged("IsRetailChecked");
            }
        }

        public bool IsBaseEnabled
        {
            get { return _selectedVehicle != null && Vehicles[_selectedVehicle.iIndex].fBasePrice != -1; }
        }
        private bool _IsBaseChecked;
        /// <summary>
        /// Checking this records price type 2.
        /// </summary>
        public bool IsBaseChecked
        {
            get { return _IsBaseChecked; }
            set
            {
                _IsBaseChecked = value;
                if (_IsBaseChecked)
                    settings.piPriceType = 2;
                NotifyPropertyChanged("IsBaseChecked");
            }
        }

        public bool IsWholesaleEnabled
        {
            get { return _selectedVehicle != null && Vehicles[_selectedVehicle.iIndex].fWholesalePrice != -1; }
        }
        private bool _IsWholesaleChecked;
        /// <summary>
        /// Checking this records price type 3.
        /// </summary>
        public bool IsWholesaleChecked
        {
            get { return _IsWholesaleChecked; }
            set
            {
                _IsWholesaleChecked = value;
                if (_IsWholesaleChecked)
                    settings.piPriceType = 3;
                NotifyPropertyChanged("IsWholesaleChecked");
            }
        }

        private string _RetailPrice;
        /// <summary>
        /// Text that does not parse as a float marks the box invalid and throws FormatException,
        /// leaving the previous text in place; valid text is stored with two decimals, so "12.5"
        /// becomes "12.50". The other five price setters follow the same rule with their own flag.
        /// </summary>
        public string RetailPrice
        {
            get { return _RetailPrice; }
            set
            {
                float val = 0.0f;
                if (!float.TryParse(value, out val))
                {
                    _ValidRetailPrice = false;
                    throw new FormatException();
                }
                _ValidRetailPrice = true;

                _RetailPrice = val.ToString("0.00");
                NotifyPropertyChanged("RetailPrice");
            }
        }

        private string _BasePrice;
        public string BasePrice
        {
            get { return _BasePrice; }
            set
            {
                float val = 0.0f;
                if (!float.TryParse(value, out val))
                {
                    _ValidBasePrice = false;
                    throw new FormatException();
                }
                _ValidBasePrice = true;
                _BasePrice = val.ToString("0.00");
                NotifyPropertyChanged("BasePrice");
            }
        }

        private string _WholesalePrice;
        public string WholesalePrice
        {
            get { return _WholesalePrice; }
            set
            {
                float val = 0.0f;
                if (!float.TryParse(value, out val))
                {
                    _ValidWholesalePrice = false;
                    throw new FormatException();
                }
                _ValidWholesalePrice = true;
                _WholesalePrice = val.ToString("0.00");
                NotifyPropertyChanged("WholesalePrice");
            }
        }

        private string _AdjustedRetailPrice;
        public string AdjustedRetailPrice
        {
            get { return _AdjustedRetailPrice; }
            set
            {
                float val = 0.0f;
                if (!float.TryParse(value, out val))
                {
                    _ValidAdjustedRetailPrice = false;
                    throw new FormatException();
                }
                _ValidAdjustedRetailPrice = true;
                _AdjustedRetailPrice = val.ToString("0.00");
                NotifyPropertyChanged("AdjustedRetailPrice");
            }
        }

        private string _AdjustedBasePrice;
        public string AdjustedBasePrice
        {
            get { return _AdjustedBasePrice; }
            set
            {
                float val = 0.0f;
                if (!float.TryParse(value, out val))
                {
                    _ValidAdjustedBasePrice = false;
                    throw new FormatException();
                }
                _ValidAdjustedBasePrice = true;
                _AdjustedBasePrice = val.ToString("0.00");
                NotifyPropertyChanged("AdjustedBasePrice");
            }
        }

        private string _AdjustedWholesalePrice;
        public string AdjustedWholesalePrice
        {
            get { return _AdjustedWholesalePrice; }
            set
            {
                float val = 0.0f;
                if (!float.TryParse(value, out val))
                {
                    _ValidAdjustedWholesalePrice = false;
                    throw new FormatException();
                }
                _ValidAdjustedWholesalePrice = true;
                _AdjustedWholesalePrice = val.ToString("0.00");
                NotifyPropertyChanged("AdjustedWholesalePrice");
            }
        }

        /// <summary>
        /// Runs only through UpdateCommand, so a row is selected. For each price kind the vehicle
        /// has, both boxes are parsed back into the user fields of the Vehicles entry, the array
        /// the constructor received. Afterwards IsUpdateEnabled finds the boxes equal to what is
        /// stored and returns false until a box changes.
        /// </summary>
        private void UpdateVehiclePrices()
        {
            if (Vehicles[_selectedVehicle.iIndex].fPrice != -1)
            {
                Vehicles[_selectedVehicle.iIndex].fUserPrice = ConvertPrice(_RetailPrice);
                Vehicles[_selectedVehicle.iIndex].fUserAdjustedPrice = ConvertPrice(_AdjustedRetailPrice);
            }
            
            if (Vehicles[_selectedVehicle.iIndex].fBasePrice != -1)
            {
                Vehicles[_selectedVehicle.iIndex].fUserBasePrice = ConvertPrice(_BasePrice);
                Vehicles[_selectedVehicle.iIndex].fUserAdjustedBasePrice = ConvertPrice(_AdjustedBasePrice);
            }
            
            if (Vehicles[_selectedVehicle.iIndex].fWholesalePrice != -1)
            {
                Vehicles[_selectedVehicle.iIndex].fUserWholesalePrice = ConvertPrice(_WholesalePrice);
                Vehicles[_selectedVehicle.iIndex].fUserAdjustedWholesalePrice = ConvertPrice(_AdjustedWholesalePrice);
            }
        }

        /// <summary>
        /// Text that does not parse, such as a box never filled, gives -1, the same value the
        /// vehicle fields use for "no user price".
        /// </summary>
        private float ConvertPrice(string price)
        {
            float val = 0.0f;
            if (!float.TryParse(price, out val))
            {
                return -1;
            }
            return val;
        }

        /// <summary>
        /// All six flags must be valid, even for price kinds the vehicle lacks; after that the
        /// result is true when any available box differs from what is stored, as judged by
        /// ValidatePrice.
        /// </summary>
        private bool IsUpdateEnabled()
        {
            bool retail = false;
            bool adjRetail = false;
            bool basePrice = false;
            bool adjBase = false;
            bool wholesale = false;
            bool adjWholesale = false;

            if (!_ValidRetailPrice || !_ValidBasePrice || !_ValidWholesalePrice || !_ValidAdjustedRetailPrice || !_ValidAdjustedBasePrice || !_ValidAdjustedWholesalePrice)
                return false;

            if (Vehicles[_selectedVehicle.iIndex].fPrice != -1)
            {
                retail = ValidatePrice(ConvertPrice(_RetailPrice), Vehicles[_selectedVehicle.iIndex].fPrice, Vehicles[_selectedVehicle.iIndex].fUserPrice);
                adjRetail = ValidatePrice(ConvertPrice(_AdjustedRetailPrice), Vehicles[_selectedVehicle.iIndex].fAdjustedPrice, Vehicles[_selectedVehicle.iIndex].fUserAdjustedPrice);
            }
            if (Vehicles[_selectedVehicle.iIndex].fBasePrice != -1)
            {
                basePrice = ValidatePrice(ConvertPrice(_BasePrice), Vehicles[_selectedVehicle.iIndex].fBasePrice, Vehicles[_selectedVehicle.iIndex].fUserBasePrice);
                adjBase = ValidatePrice(ConvertPrice(_AdjustedBasePrice), Vehicles[_selectedVehicle.iIndex].fAdjustedBasePrice, Vehicles[_selectedVehicle.iIndex].fUserAdjustedBasePrice);
            }
            if (Vehicles[_selectedVehicle.iIndex].fWholesalePrice != -1)
            {
                wholesale = ValidatePrice(ConvertPrice(_WholesalePrice), Vehicles[_selectedVehicle.iIndex].fWholesalePrice, Vehicles[_selectedVehicle.iIndex].fUserWholesalePrice);
                adjWholesale = ValidatePrice(ConvertPrice(_AdjustedWholesalePrice), Vehicles[_selectedVehicle.iIndex].fAdjustedWholesalePrice, Vehicles[_selectedVehicle.iIndex].fUserAdjustedWholesalePrice);
            }            

            if (retail || basePrice || wholesale || adjRetail || adjBase || adjWholesale)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Compares the box with the user price when one exists, otherwise with the stored price.
        /// With a stored price of 100: no user price (-1) and box 120 gives true; user price 120
        /// and box 120 gives false; user price 120 and box 100 gives true, so going back to the
        /// stored value still counts as a change.
        /// </summary>
        private bool ValidatePrice(float updatedPrice, float vehiclePrice, float vehicleUserPrice)
        {
            if (updatedPrice != vehiclePrice && vehicleUserPrice == -1)
                return true;
            else if (updatedPrice != vehicleUserPrice && vehicleUserPrice != -1)
                return true;
            else
                return false;
        }

        private MelvirixGapChartVehicleData _selectedVehicle;
        /// <summary>
        /// Setting the same row again does nothing. A new row refills the boxes for each available
        /// kind, preferring user prices over stored ones.
        /// </summary>
        public MelvirixGapChartVehicleData SelectedVehicle
        {
            get { return _selectedVehicle; }
            set
            {
                if (value != _selectedVehicle)
                {
                    _selectedVehicle = value;

                    // Filling RetailPrice from a float goes through its parse-and-format setter,
                    // so 12345.5 shows as "12345.50".
                    if (IsRetailEnabled)
                    {
                        if (Vehicles[_selectedVehicle.iIndex].fUserPrice == -1)
                            RetailPrice = (Vehicles[_selectedVehicle.iIndex].fPrice).ToString();
                        else
                            RetailPrice = (Vehicles[_selectedVehicle.iIndex].fUserPrice).ToString();

                        if (Vehicles[_selectedVehicle.iIndex].fUserAdjustedPrice == -1)
                            AdjustedRetailPrice = (Vehicles[_selectedVehicle.iIndex].fAdjustedPrice).ToString();
                        else
                            AdjustedRetailPrice = (Vehicles[_selectedVehicle.iIndex].fUserAdjustedPrice).ToString();

                        // piPriceType 0 means no type is chosen, and the first available kind in
                        // the order retail, base, wholesale takes it. For example, starting at 0
                        // with no retail price, base sets it to 2 and wholesale leaves it alone.
                        if (settings.piPriceType == 0)
                            settings.piPriceType = 1;                     

                        if (settings.piPriceType == 1)
                            IsRetailChecked = true;
                    }
                    else
                    {
                        // A type the new vehicle lacks is reset to 0 so that a later kind in this
                        // setter can take over; with type 1 and no retail price, base becomes the
                        // choice if the vehicle has it.
                        if (settings.piPriceType == 1)
                            settings.piPriceType = 0;
                    }

                    if (IsBaseEnabled)
                    {
                        if (Vehicles[_selectedVehicle.iIndex].fUserBasePrice == -1)
                            BasePrice = (Vehicles[_selectedVehicle.iIndex].fBasePrice).ToString();
                        else
                            BasePrice = (Vehicles[_selectedVehicle.iIndex].fUserBasePrice).ToString();

                        if (Vehicles[_selectedVehicle.iIndex].fUserAdjustedBasePrice == -1)
                            AdjustedBasePrice = (Vehicles[_selectedVehicle.iIndex].fAdjustedBasePrice).ToString();
                        else
                            AdjustedBasePrice = (Vehicles[_selectedVehicle.iIndex].fUserAdjustedBasePrice).ToString();

                        if (settings.piPriceType == 0)
                            settings.piPriceType = 2;

                        if (settings.piPriceType == 2)
                            IsBaseChecked = true;
                    }
                    else
                    {
                        if (settings.piPriceType == 2)
                            settings.piPriceType = 0;
                    }

                    if (IsWholesaleEnabled)
                    {
                        if (Vehicles[_selectedVehicle.iIndex].fUserWholesalePrice == -1)
                            WholesalePrice = (Vehicles[_selectedVehicle.iIndex].fWholesalePrice).ToString();
                        else
                            WholesalePrice = (Vehicles[_selectedVehicle.iIndex].fUserWholesalePrice).ToString();

                        if (Vehicles[_selectedVehicle.iIndex].fUserAdjustedWholesalePrice == -1)
                            AdjustedWholesalePrice = (Vehicles[_selectedVehicle.iIndex].fAdjustedWholesalePrice).ToString();
                        else
                            AdjustedWholesalePrice = (Vehicles[_selectedVehicle.iIndex].fUserAdjustedWholesalePrice).ToString();

                        if (settings.piPriceType == 0)
                            settings.piPriceType = 3;

                        if (settings.piPriceType == 3)
                            IsWholesaleChecked = true;
                    }
                    else
                    {
                        // With none of the three prices available, a piPriceType of 0 to 3 ends at
                        // 0.
                        if (settings.piPriceType == 3)
                            settings.piPriceType = 0;
                    }

                    // Raised after the field changes, so the view reads the enabled states of the
                    // new row.
                    NotifyPropertyChanged("IsRetailEnabled");
                    NotifyPropertyChanged("IsBaseEnabled");
                    NotifyPropertyChanged("IsWholesaleEnabled");
                    NotifyPropertyChanged("SelectedVehicle");
                }
            }
        }

        // ========================================================================//

        private GridColumn CreateColumn(MelvirixGapChartVehicleHeader vh)
        {
            // Indexer path into the row's Data dictionary: a header with lSchemaID 42 binds to
            // Data[42], matching the "42" key the constructor stores.
            string mappingName = "Data[" + vh.lSchemaID + "]";
            DataTemplate template = CreateToolTipDataTemplate(vh.sFullHeader);

            // Code 4 gets a date column shown as a long date; every other code gets a text column.
            if(vh.iDBIType == 4) {//DB_VEHICLE_DATE_TIME
                var col = new GridDateTimeColumn()
                {
                    HeaderText = vh.sAbbrHeader,
                    MappingName = mappingName,
                    ShowHeaderToolTip = true,
                    ColumnMemberType = typeof(DateTime),
                    ShowToolTip = true,
                    AllowFiltering = false,
                    UseBindingValue = true,
                    FilterBehavior = FilterBehavior.StringTyped,
                    HeaderToolTipTemplate = template,
                    Pattern = DateTimePattern.LongDate,
                    TextAlignment = TextAlignment.Center
                };
                return col;
            }
            else {
                var col = new GridTextColumn()
                {
                    HeaderText = vh.sAbbrHeader,
                    MappingName = mappingName,
                    ShowHeaderToolTip = true,
                    ShowToolTip = true,
                    AllowFiltering = false,
                    UseBindingValue = true,
                    FilterBehavior = FilterBehavior.StringTyped,
                    HeaderToolTipTemplate = template,
                };

                // Code 2 shows two decimals through N2, code 1 is typed as int and any other code
                // as string; only codes 1 and 2 are centred.
                if (vh.iDBIType == 2)
                {
                    col.ColumnMemberType = typeof(float);
                    col.DisplayBinding = new Binding() { Path = new PropertyPath(mappingName), StringFormat = "{0:N2}" };
                    col.TextAlignment = TextAlignment.Center;
                }
                else if (vh.iDBIType == 1)
                {
                    col.ColumnMemberType = typeof(int);
                    col.TextAlignment = TextAlignment.Center;
                }
                else                    
                    col.ColumnMemberType = typeof(string);
         
                return col;
            }
        }

        private DataTemplate CreateToolTipDataTemplate(string ToolTip)
        {
            // Escaping XML special characters lets the header text sit inside the XAML attribute
            // below; a leading "{" gets a "{}" prefix so XAML reads it as literal text, not a
            // markup extension.
            string escapedToolTip = SecurityElement.Escape(ToolTip);
            if (escapedToolTip != null && escapedToolTip.StartsWith("{"))
                escapedToolTip = "{}" + escapedToolTip;

            // A null header leaves the Text attribute empty, since concatenating null adds
            // nothing.
            StringReader stringReader = new StringReader(  @"<DataTemplate
            xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""> 
            <TextBlock Text=""" + escapedToolTip + @"""/>
            </DataTemplate>");

            XmlReader xmlReader = XmlReader.Create(stringReader);
            // Parses the built string into a new DataTemplate for each column's header tooltip.
            return XamlReader.Load(xmlReader) as DataTemplate;
        }

        /// <summary>
        /// Calls OKAction when one is set; price edits were already written to Vehicles through
        /// UpdateCommand.
        /// </summary>
        public override void ExecuteOKCommand(object parameter)
        {
            if (OKAction != null)
                OKAction();
        }

        /// <summary>
        /// The OK command is always allowed, whatever the selection or box validity.
        /// </summary>
        public override bool CanExecuteOkCommand(object parameter)
        {
            return true;
        }
    }
}
