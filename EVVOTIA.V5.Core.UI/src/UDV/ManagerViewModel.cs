/*
 * Provides the shared base and factory for the view models of an item editing dialog, which edit
 * either a vehicle item or an item inside an option or pack. Get inspects the parameters and picks
 * a concrete subclass, choosing a location-aware variant whenever the item has locations. The
 * constructor resolves the edited item value and title. Subclasses then build the attribute
 * schemas, option schemas and location schemas that the view binds to. On OK, the input is
 * validated, entered values are pushed back into the model through the virtual Save chain, the
 * vehicle is saved, and the refresh callback held by the helper is invoked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.Utility.Extensions;
using EVVOTIA.V5.Core.UI.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using UtiHelper = EVVOTIA.V5.Shared.UI.Styles.UtiHelper;
using static EVVOTIA.V5.Core.UI.ErrorHandling.ExecuteSafely;
using static EVVOTIA.V5.Shared.UI.Languages.LanguageManager;

namespace EVVOTIA.V5.Core.UI.UDV
{
    public abstract class ManagerViewModel : ViewBaseModel<ManagerViewModel>, IDisposable, ISearchProperty
    {
        public static string CodeForAStandardEquipment = "S";
        public static string CodeForEquipmentNotAvailable = "-";
        /// <summary>
        /// Static initializers run once per type, so these two labels keep the language active when
        /// the class is first used and do not follow later language changes.
        /// </summary>
        static string _OptionLabel = GetLanguageString("KeyUdvstdOption");
        static string _PackLabel = GetLanguageString("KeyPackText");

        ///<summary>For locations</summary>
        protected static readonly int _MinimumLocation = 1;
        protected static readonly int _MaximumLocation = 8;

        public string ShortDescription => _helper.ShortDescription;

        public string Title => _title;

        string _message = string.Empty;
        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// The option area is shown only after Initialize_AvailabilityValues has filled the
        /// dictionary, and never for the vehicle variant.
        /// </summary>
        public bool ShowOption => AvailabilityValues != null && !IsDisplayingVehicleSchemas;

        public ObservableCollection<SchemaElementViewModel> Schemas => _schemas;

        public int CurrentSchemaId
        {
            get => _selectedSchemaId;
            set
            {
                _selectedSchemaId = value;
                NotifyPropertyChanged();
            }
        }

        public string ItemDescription => _itemValue == null ? string.Empty : _itemValue.Item.Description;

        public string SelectedAvailabilityValue
        {
            get => _selectedAvailabilityValue;
            set
            {
                _selectedAvailabilityValue = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(ShowOptionSchemas));
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this is true when a non-null selection differs
        /// from the standard code, or when the availability dictionary has exactly two entries,
        /// whatever is selected.
        /// </summary>
        public bool ShowOptionSchemas => SelectedAvailabilityValue != null && !SelectedAvailabilityValue.Equals(CodeForAStandardEquipment) ||
                                         AvailabilityValues != null && AvailabilityValues.Count == 2;
        public bool IsDisplayingVehicleSchemas => this is UpdateVehicle_ManagerViewModel;

        public Dictionary<string, string> AvailabilityValues => _availabilityValues;
        public ObservableCollection<SchemaElementViewModel> OptionSchemas => _optionSchemas;

        public ObservableCollection<LocationSchemaViewModel> LocationSchemas => _locationSchemas;

        public LocationSchemaViewModel CurrentLocationSchema
        {
            get => _currentLocationSchema;
            set
            {
                _currentLocationSchema = value;
                NotifyPropertyChanged();
            }
        }

        public bool AddMode { get; set; }

        /// <summary>
        /// Uses the same test as the AddCommand predicate. It is raised by name after every add or
        /// delete so bound controls re-read it. For example, if the location attribute allows 4
        /// values and 3 locations exist, another can be added, but not at 4.
        /// </summary>
        public bool CanAddInstance => LocationSchemas.Count < GetNumberOfPossibleLocations();

        public DelegateCommand AddCommand { get; set; }

        public DelegateCommand MoveToFirstPositionCommand { get; set; }
        public DelegateCommand MoveToPreviousPositionCommand { get; set; }
        public DelegateCommand MoveToNextPositionCommand { get; set; }
        public DelegateCommand MoveToLastPositionCommand { get; set; }
        /// <summary>
        /// A new list is built on each read, so callers cannot change the searched property set.
        /// </summary>
        public IList<string> PropertiesToSearch => new List<string> { nameof(SchemaElementViewModel.Description) };

        protected BaseHelper _helper;
        /// <summary>
        /// Stays null when an option is given but holds no value for the item; ItemDescription and
        /// Initialize_Title handle that case.
        /// </summary>
        protected IItemValue _itemValue;
        protected IItemValue _paramItemValue;
        protected IOption _option;
        protected ObservableCollection<SchemaElementViewModel> _schemas;
        protected ObservableCollection<SchemaElementViewModel> _optionSchemas;
        protected string _selectedAvailabilityValue;
        protected Dictionary<string, string> _availabilityValues;
        protected ObservableCollection<LocationSchemaViewModel> _locationSchemas;
        protected LocationSchemaViewModel _currentLocationSchema;
        protected string _title;
        protected int _selectedSchemaId = 0;

        /// <summary>
        /// Initialize_Title is virtual and is called here, so a subclass override runs before the
        /// subclass constructor body has run.
        /// </summary>
        protected ManagerViewModel(UDVParameters parameters)
        {
            _helper = new BaseHelper(parameters);
            Initialize_ItemValue(parameters);
            Initialize_Title();

            _selectedSchemaId = parameters.SelectedId;
        }

        /// <summary>
        /// Returns null for null parameters. Vehicle items take the first branch untouched. For
        /// every other case, parameters.ItemValue is replaced with the vehicle's retrieved values
        /// for the same item before any constructor sees it. Create mode then wins over the
        /// standard and option-or-pack checks.
        /// </summary>
        public static ManagerViewModel Get(UDVParameters parameters)
        {
            if(parameters == null)
            {
                return null;
            }

            if(IsUpdating_A_VehicleItem(parameters))
            {
                return new UpdateVehicle_ManagerViewModel(parameters);
            }

            IItemValue iValue = parameters.ItemValue;
            var vehicle = parameters.Vehicle;

            // The as-cast yields null if RetrieveValues returns something that is not an
            // IItemValue, and the later HasLocations calls would then receive null.
            parameters.ItemValue = vehicle.RetrieveValues(iValue.Item) as IItemValue;

            if(parameters.OpenMode == OpenMode.Create)
            {
                return GetAdd_ManagerViewModel(parameters);
            }

            if(IsUpdating_A_StandardItem(parameters))
            {
                return GetUpdateStandard_ManagerViewModel(parameters);
            }

            return GetUpdateOptionPack_ManagerViewModel(parameters);
        }

        /// <summary>
        /// Returns the first attribute value whose Attribute compares == to the argument, or null
        /// if none matches. It needs _itemValue to be set.
        /// </summary>
        public virtual IValue GetValueFor(IAttribute attribute)
        {
            return _itemValue.AttributeValues.FirstOrDefault(aV => aV.Attribute == attribute);
        }
   
        /// <summary>
        /// At least one location is always kept: removing the only remaining one is ignored.
        /// CanAddInstance is raised either way.
        /// </summary>
        internal void DeleteLocation(LocationSchemaViewModel locationSchemaViewModel)
        {
            if(LocationSchemas.Count > 1)
            {
                LocationSchemas.Remove(locationSchemaViewModel);
            }

            NotifyPropertyChanged(nameof(CanAddInstance));
        }

        /// <summary>
        /// Validation runs first, so Save never sees missing or duplicated location values. Save
        /// writes the model and saves the vehicle before the refresh callback runs, and the base OK
        /// handling comes last.
        /// </summary>
        public override void ExecuteOKCommand(object parameter)
        {
            if(!InputIsValid())
            {
                return;
            }

            UtiHelper.UiServices.SetBusyState();

            Save();
            RefreshData();

            base.ExecuteOKCommand(parameter);
        }

        /// <summary>
        /// ValidateLocationValues resets and sets Message as a side effect, so each re-query of
        /// this predicate also updates the displayed error text.
        /// </summary>
        public override bool CanExecuteOkCommand(object parameter)
        {
            return InputIsValid();
        }

        /// <summary>
        /// An item counts as a vehicle item when there is no item value, when its schema element is
        /// not a group, or when that element's parent is a version.
        /// </summary>
        static bool IsUpdating_A_VehicleItem(UDVParameters parameters)
        {
            return parameters.ItemValue == null ||
                   parameters.ItemValue.SchemaElement.SchemaType != SchemaType.Group ||
                   parameters.ItemValue.SchemaElement.Parent.IsVersion();
        }

        /// <summary>
        /// A standard item is a group item opened for update with no option attached. Create mode
        /// is tested before this in Get.
        /// </summary>
        static bool IsUpdating_A_StandardItem(UDVParameters parameters)
        {
            return parameters.ItemValue.Item.SchemaType == SchemaType.Group &&
                   parameters.Option == null &&
                   parameters.OpenMode == OpenMode.Update;
        }

        static ManagerViewModel GetUpdateOptionPack_ManagerViewModel(UDVParameters parameters)
        {
            if (DoesThisItemHasLocations(parameters.ItemValue))
            {
                return new UpdateOptionPack_Location_ManagerViewModel(parameters);
            }
            return new UpdateOptionPack_ManagerViewModel(parameters);
        }

        static ManagerViewModel GetUpdateStandard_ManagerViewModel(UDVParameters parameters)
        {
            if (DoesThisItemHasLocations(parameters.ItemValue))
            {
                return new UpdateStandard_Location_ManagerViewModel(parameters);
            }
            return new UpdateStandard_ManagerViewModel(parameters);
        }

        static ManagerViewModel GetAdd_ManagerViewModel(UDVParameters parameters)
        {
            if (DoesThisItemHasLocations(parameters.ItemValue))
            {
                return new Add_Location_ManagerViewModel(parameters);
            }
            return new Add_ManagerViewModel(parameters);
        }

        static bool DoesThisItemHasLocations(IItemValue itemValue) => itemValue.HasLocations();

        /// <summary>
        /// Builds one location view model per stored instance, using the count from the first
        /// instance-capable attribute. Indices for which LocationSchemaViewModel.Get returns null
        /// are skipped. The collection is replaced with a new instance, and the location commands
        /// are created here.
        /// </summary>
        internal static void Initialize_SchemasLocation(ManagerViewModel manager)
        {
            int locationCount = manager.HowManyLocationsAreThere();

            List<LocationSchemaViewModel> locations = new List<LocationSchemaViewModel>();

            Enumerable.Range(0, locationCount).ToList().ForEach(i =>
            {
                LocationSchemaViewModel location = LocationSchemaViewModel.Get(manager._itemValue.AttributeValues, i, manager);

                if (location != null)
                {
                    locations.Add(location);
                }
            });

            manager._locationSchemas = new ObservableCollection<LocationSchemaViewModel>(locations);

            manager.InitializeLocationCommands();
        }

        /// <summary>
        /// Each location's position in LocationSchemas is used as the instance index. The counter
        /// advances even when a location holds no schema equal to iValue, so the collection order
        /// must match the model's instance order.
        /// </summary>
        internal static void SetEntered_LocationAttributeValue_ToModel(ManagerViewModel manager, IValue iValue)
        {
            int instanceIndex = 0;

            foreach(LocationSchemaViewModel locationViewModel in manager.LocationSchemas)
            {
                SchemaElementViewModel schema = null;

                if(locationViewModel.LocationSchema.Equals(iValue))
                {
                    schema = locationViewModel.LocationSchema;
                }
                else
                {
                    schema = locationViewModel.Schemas.FirstOrDefault(a => a.Equals(iValue));
                }

                if(schema != null)
                {
                    var modelValue = schema.GetValue();
                    var viewModelValue = iValue.GetValue(instanceIndex);

                    // Values are compared through their string forms, so two nulls count as equal
                    // and nothing is written. The model is written and marked modified only when
                    // the texts differ.
                    if (modelValue?.ToString() != viewModelValue?.ToString())
                    {
                        iValue.SetValue(modelValue, instanceIndex);
                        iValue.SetValueEditState(instanceIndex, ValueEditState.Modified);
                    }
                }

                instanceIndex++;
            }
        }

        /// <summary>
        /// With no option, the parameter's item value is edited directly. Otherwise the option's
        /// own value for the same item is used. If the option has none, _itemValue stays null and
        /// the parameter value is kept in _paramItemValue instead.
        /// </summary>
        void Initialize_ItemValue(UDVParameters parameters)
        {
            if (parameters.Option == null)
            {
                _itemValue = parameters.ItemValue;
                return;
            }

            _option = parameters.Option;

            _itemValue = _option.ItemValues.FirstOrDefault(iV => iV.Item.IsSameAs(parameters.ItemValue.Item));
            if (_itemValue == null)
            {
                _paramItemValue = parameters.ItemValue;
            }
        }

        protected virtual void Initialize_Title()
        {
            if (_itemValue != null)
            {
                _title = _itemValue.Item.Description;
            }
        }

        /// <summary>
        /// Price attributes are left out, since option prices are edited through the option
        /// schemas. With no item value, _schemas stays null, and SetEntered_AttributeValue_ToModel
        /// checks for that.
        /// </summary>
        protected virtual void Initialize_Schemas()
        {
            if (_itemValue != null)
            {
                _schemas = new ObservableCollection<SchemaElementViewModel>(
                    _itemValue.AttributeValues.Where(attributeVal => !attributeVal.Attribute.IsPrice())
                        .Select(attributeVal => SchemaElementViewModel.Get(AddMode, attributeVal.Attribute, attributeVal)));
            }
        }

        /// <summary>
        /// The first attribute value that can apply instances defines the location count. If there
        /// is none, the result is 0 and no locations are built.
        /// </summary>
        protected virtual int HowManyLocationsAreThere()
        {
            var attributeValue = _itemValue.AttributeValues.FirstOrDefault(aV => aV.CanApplyInstance());
            
            if (attributeValue == null)
            {
                return 0;
            }

            return attributeValue.GetValueCount();
        }

        /// <summary>
        /// The keys are OptionType names because PrepareOption_ForSave parses the selected key back
        /// with Enum.Parse. Any key added here must therefore be an OptionType member name. The
        /// selection starts on Standard.
        /// </summary>
        protected void Initialize_AvailabilityValues()
        {
            _availabilityValues = new Dictionary<string, string>()
            {
                { OptionType.Standard.ToString(), _OptionLabel },
                { OptionType.Pack.ToString(), _PackLabel }
            };

            SelectedAvailabilityValue = OptionType.Standard.ToString();
        }

        /// <summary>
        /// The option schemas are later found by SchemaType. The ShortLongString entry supplies the
        /// code, limited to 40 characters, and the ShortString entry supplies the description. The
        /// three price entries start at 0.
        /// </summary>
        protected void Initialize_Option()
        {
            SchemaElementViewModel modelVM = SchemaElementViewModel.Get(AddMode, LanguageManager.GetLanguageString("KeyCode"), SchemaType.ShortLongString);

            modelVM.MaxLength = 40;

            _optionSchemas = new ObservableCollection<SchemaElementViewModel>
            {
                modelVM,
                SchemaElementViewModel.Get(AddMode, LanguageManager.GetLanguageString("KeyUdvoptname"), SchemaType.ShortString),
                Float_SchemaViewModel.Get(AddMode, LanguageManager.GetLanguageString("KeyRetailPrice"), SchemaType.RetailPrice, 0),
                Float_SchemaViewModel.Get(AddMode, LanguageManager.GetLanguageString("KeyBasePrice"), SchemaType.BasePrice, 0),
                Float_SchemaViewModel.Get(AddMode, LanguageManager.GetLanguageString("KeyWholesalePrice"), SchemaType.WholeSalePrice, 0)
            };
        }

        /// <summary>
        /// In this class the add and move commands are only created here, so they remain null for
        /// managers that never build location schemas. Adding is enabled only while more locations
        /// are allowed.
        /// </summary>
        protected void InitializeLocationCommands()
        {
            AddCommand = new DelegateCommand(p => AddLocation(), p => ConstrainAccordingToItem());
            MoveToFirstPositionCommand = new DelegateCommand(p => MoveToFirstPosition());
            MoveToPreviousPositionCommand = new DelegateCommand(p => MoveToPreviousPosition());
            MoveToNextPositionCommand = new DelegateCommand(p => MoveToNextPosition());
            MoveToLastPositionCommand = new DelegateCommand(p => MoveToLastPosition());
        }

        bool ConstrainAccordingToItem()
        {
            return _locationSchemas.Count < GetNumberOfPossibleLocations();
        }

        /// <summary>
        /// The maximum is the number of allowed values of the first instance-capable attribute, so
        /// each allowed location can appear once. The result is 0 when no such attribute exists.
        /// </summary>
        int GetNumberOfPossibleLocations()
        {
            var attributeValue = _itemValue.AttributeValues.Where(aV => aV.CanApplyInstance()).FirstOrDefault();

            if (attributeValue == null)
            {
                return 0;
            }

            return attributeValue.Attribute.AllowValues.Values.Count();
        }

        /// <summary>
        /// The new location becomes the current one so the view shows it for editing straight away.
        /// </summary>
        protected void AddLocation()
        {
            LocationSchemaViewModel newLocationSchemaViewModel = LocationSchemaViewModel.GetNew(this);

            _locationSchemas.Add(newLocationSchemaViewModel);
            CurrentLocationSchema = newLocationSchemaViewModel;
            NotifyPropertyChanged(nameof(CanAddInstance));
        }

        /// <summary>
        /// The current location is stored before Rotate and set back afterwards. LocationSchemas is
        /// then raised so bound views re-read the reordered collection. The three following moves
        /// work the same way with offsets -1, +1 and Count.
        /// </summary>
        protected void MoveToFirstPosition()
        {
            var temp = CurrentLocationSchema;

            _locationSchemas.Rotate(CurrentLocationSchema, 0);
            CurrentLocationSchema = temp;

            NotifyPropertyChanged(nameof(LocationSchemas));
        }

        protected void MoveToPreviousPosition()
        {
            var temp = CurrentLocationSchema;

            _locationSchemas.Rotate(CurrentLocationSchema, -1);
            CurrentLocationSchema = temp;

            NotifyPropertyChanged(nameof(LocationSchemas));
        }

        protected void MoveToNextPosition()
        {
            var temp = CurrentLocationSchema;

            _locationSchemas.Rotate(CurrentLocationSchema, 1);
            CurrentLocationSchema = temp;

            NotifyPropertyChanged(nameof(LocationSchemas));
        }

        protected void MoveToLastPosition()
        {
            var temp = CurrentLocationSchema;

            _locationSchemas.Rotate(CurrentLocationSchema, _locationSchemas.Count);
            CurrentLocationSchema = temp;

            NotifyPropertyChanged(nameof(LocationSchemas));
        }

        /// <summary>
        /// Managers without location schemas have nothing to check and are always valid.
        /// </summary>
        bool InputIsValid()
        {
            return LocationSchemas == null || ValidateLocationValues();
        }

        /// <summary>
        /// All chosen values must be set and pairwise different. For example, values A, B, A give 3
        /// selections but 2 distinct values, so the duplicate message is shown. A null among them
        /// is reported first.
        /// </summary>
        bool ValidateLocationValues()
        {
            var selectedLocationValues = LocationSchemas.Select(lA => lA.LocationSchema.Value);
            var selectedDistinctValues = selectedLocationValues.Distinct();

            Message = string.Empty;

            if (selectedDistinctValues.Any(dV => dV == null))
            {
                Message = GetLanguageString("KeySpecifyLocation");
                return false;
            }

            bool haveDuplicatedLocation = selectedDistinctValues.Count() < selectedLocationValues.Count();

            if (haveDuplicatedLocation)
            {
                Message = GetLanguageString("KeyDuplicatedValues");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pending WLTP edits are cleared after the entered values are written and before the
        /// vehicle is saved.
        /// </summary>
        protected virtual void Save()
        {
            PrepareSchemas_ForSave();
            _helper._vehicle.ClearWLTPEdits(false);
            _helper._vehicle.SaveVehicle();
        }

        /// <summary>
        /// Does nothing for non-option managers. The option type comes from the selected
        /// availability key, and the description is overwritten only when one was entered.
        /// </summary>
        protected void PrepareOption_ForSave()
        {
            if (_option == null)
            {
                return;
            }

            _option.Type = (OptionType)System.Enum.Parse(typeof(OptionType), SelectedAvailabilityValue);

            var optionCodeValue = GetEnteredOption_AttributeValue(SchemaType.ShortLongString);

            if (optionCodeValue != null)
            {
                _option.Code = optionCodeValue.ToString();
            }
            else
            {
                // With no entered code, the smallest positive integer not used as a code by any
                // existing option is chosen. For example, existing codes 1, 2 and 4 give 3. With
                // no option list, the code is 1.
                int optionCode = 1;
                var allOptions = _helper._vehicle.GetOptions();
                
                if(allOptions != null)
                {
                    while (allOptions.Any(o => o.Code == optionCode.ToString()))
                    {
                        optionCode++;
                    }
                }

                _option.Code = optionCode.ToString();
            }

            var optionDescriptionValue = GetEnteredOption_AttributeValue(SchemaType.ShortString);

            if(optionDescriptionValue !=  null)
            {
                _option.Description = optionDescriptionValue.ToString();
            }

            SetOption_NewPrice(PriceDataType.RetailPrice);
            SetOption_NewPrice(PriceDataType.BasePrice);
            SetOption_NewPrice(PriceDataType.WholeSalePrice);
            PrepareSchemas_ForSave();
        }

        /// <summary>
        /// The option schema is matched by comparing the integer values of SchemaType and
        /// PriceDataType, so the two enums must agree numerically for each price type. Find returns
        /// null when nothing matches, and the option must already hold a price of that type. The
        /// text is read back with float.Parse under the current culture.
        /// </summary>
        void SetOption_NewPrice(PriceDataType schemaType)
        {
            var priceValue = OptionSchemas.ToList().Find(oA => (int)oA.SchemaType == (int)schemaType).GetValue();

            if (priceValue != null)
            {
                _option.AllPrices.FirstOrDefault(p => p.Type == schemaType).Value = float.Parse(priceValue.ToString());
            }
        }

        object GetEnteredOption_AttributeValue(SchemaType schemaType)
        {
            return OptionSchemas.ToList().Find(oA => oA.SchemaType == schemaType).GetValue();
        }

        /// <summary>
        /// Instances are adjusted first through the virtual PrepareInstances, so that the
        /// per-instance writes below target instances that exist. Price attributes are skipped.
        /// </summary>
        protected virtual void PrepareSchemas_ForSave()
        {
            PrepareInstances();

            if (_itemValue != null)
            {
                _itemValue.AttributeValues.Where(aV => !aV.Attribute.IsPrice()).ToList()
                    .ForEach(aV => SetEntered_AttributeValue_ToModel(aV));
            }
        }
        /// <summary>
        /// The base version only forces every instance to the standard code, and subclasses can
        /// replace that.
        /// </summary>
        protected virtual void PrepareInstances()
        {
            SetAvailabilityToStandard();
        }

        /// <summary>
        /// Instances whose location no longer appears in LocationSchemas are deleted, walking from
        /// the last index down so each deletion leaves the indices still to visit unchanged. For
        /// example, with A, B, C stored and the user having removed B and added D, B is deleted and
        /// one instance is appended holding D.
        /// </summary>
        protected virtual void PrepareLocationInstances()
        {
            var locationAttributeValue = _itemValue.AttributeValues.FirstOrDefault(x => x.CanApplyInstance());

            int valueCount = _itemValue.GetValueCount();

            for(int valueIndex = valueCount - 1; valueIndex >= 0; valueIndex--)
            {
                object locationValue = locationAttributeValue.GetValue(valueIndex);

                if(locationValue != null)
                {
                    LocationSchemaViewModel locationSchemaViewModel = LocationSchemas.FirstOrDefault(x => x.LocationSchema.GetValue().ToString() == locationValue.ToString());

                    if(locationSchemaViewModel == null)
                    {
                        _itemValue.DeleteInstance(valueIndex);
                    }
                }
            }

            // After any deletion, all remaining location values are marked modified, since their
            // instance positions may have shifted.
            if(valueCount != _itemValue.GetValueCount())
            {
                for (int valueIndex = 0; valueIndex < locationAttributeValue.GetValueCount(); valueIndex++)
                {
                    locationAttributeValue.SetValueEditState(valueIndex, ValueEditState.Modified);
                }
            }

            // Locations beyond the stored instance count are taken to be new ones at the end of
            // the collection. Each gets a fresh instance whose location value is set and marked
            // modified.
            for (int locationIndex = _itemValue.GetValueCount(); locationIndex < LocationSchemas.ToList().Count(); locationIndex++)
            {
                int valueIndex = _itemValue.AddInstance();

                locationAttributeValue.SetValue(LocationSchemas[locationIndex].LocationSchema.Value, valueIndex);
                locationAttributeValue.SetValueEditState(valueIndex, ValueEditState.Modified);
            }
        }

        /// <summary>
        /// The standard code's allowed value is looked up for each instance. An instance is
        /// rewritten to the code and marked modified unless its current value's text equals that
        /// allowed value's description.
        /// </summary>
        protected void SetAvailabilityToStandard()
        {
            for (int instanceIndex = 0; instanceIndex < _itemValue.GetValueCount(); instanceIndex++)
            {
                object valueViewModel = _itemValue.GetValue(instanceIndex);
                IAllowValue allowValue = _itemValue.Item.AllowValues.FindFromValue(CodeForAStandardEquipment);

                if (valueViewModel == null || allowValue == null || valueViewModel.ToString() != allowValue.Description)
                {
                    _itemValue.SetValue(CodeForAStandardEquipment, instanceIndex);
                    _itemValue.SetValueEditState(instanceIndex, ValueEditState.Modified);
                }
            }
        }

        /// <summary>
        /// Only schemas the user can modify and has edited are written. The value is set without an
        /// instance index, and instance 0 is marked modified.
        /// </summary>
        protected virtual void SetEntered_AttributeValue_ToModel(IValue iValue)
        {
            if (CanIValueBeSet(iValue))
            {
                if (Schemas != null)
                {
                    var schema = Schemas.FirstOrDefault(avm => avm.Equals(iValue));

                    if (schema != null && schema.IsModifiable && schema.IsEdited)
                    {
                        var viewModelValue = schema.GetValue();

                        iValue.SetValue(viewModelValue);
                        iValue.SetValueEditState(0, ValueEditState.Modified);
                    }
                }
            }
        }

        /// <summary>
        /// Attribute values with no instances are logged and skipped, because there is no instance
        /// to write into. Values that are not attribute values always pass.
        /// </summary>
        bool CanIValueBeSet(IValue iValue)
        {
            if (iValue is IAttributeValue && iValue.GetValueCount() == 0)
            {
                LogInfo($"UDV - no instance set for {iValue.SchemaElement.Description} - parent {(iValue.SchemaElement.Parent == null ? "no parent" : iValue.SchemaElement.Parent.Description)} of {_helper.ShortDescription}");
                return false;
            }

            return true;
        }

        void RefreshData()
        {
            _helper._RefreshData?.Invoke();
        }

        /// <summary>
        /// The refresh callback is cleared and the helper released. After this, RefreshData does
        /// nothing, and members that read the helper, such as ShortDescription and Save, must not
        /// be called.
        /// </summary>
        public void Dispose()
        {
            if (_helper != null)
            {
                _helper._RefreshData = null;
            }

            _helper = null;
        }
    }
}
