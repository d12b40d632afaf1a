/*
 * Lets the user reorder, remove and benchmark the vehicles of the current query's result, and
 * reorder or remove the query's selections, then writes the outcome back to the shared
 * QuerySharedData when OK is pressed. The constructor loads the rows and builds grid columns from
 * the first vehicle's headers, and lists the selections with each attribute linked to the item
 * before it. Any edit that needs the query rerun asks once through notification 61118; after a
 * Yes, bQueryRerun suppresses further prompts. Data.IsOrganiseOnly starts true and is cleared by
 * such edits, and PopulateQuery then replaces the query conditions with a UID condition listing
 * the remaining rows.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.Utility;
using EVVOTIA.V5.Core.UI.Utility.Extensions;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Viewmodel class for swapping selections
    /// </summary>
    public class OrganiseVehiclesAndSelectionsVM : ViewBaseModel<OrganiseVehiclesAndSelectionsVM>, IDisposable
    {
        #region Properties

        public RelayCommand BenchmarkVehicleCommand { get; private set; }
        /// <summary>
        /// Vehicle commands act on SelectedVehicles and on the grid's multi-selection in
        /// SelectedVersions; the Sel commands act on Selections and on the IsSelected flags of its
        /// items.
        /// </summary>
        public RelayCommand<object> RemoveSelectedVehicleCommand { get; set; }
        public RelayCommand<object> RemoveAllVehicleCommand { get; private set; }
        public RelayCommand VehMoveTopCommand { get; private set; }
        public RelayCommand VehMoveUpCommand { get; private set; }
        public RelayCommand VehMoveDownCommand { get; private set; }
        public RelayCommand VehMoveBottomCommand { get; private set; }
        public RelayCommand<object> RemoveSelectedSelectionsCommand { get; internal set; }
        public RelayCommand<object> RemoveAllSelectionsCommand { get; private set; }
        public RelayCommand SelMoveTopCommand { get; private set; }
        public RelayCommand SelMoveUpCommand { get; private set; }
        public RelayCommand SelMoveDownCommand { get; private set; }
        public RelayCommand SelMoveBottomCommand { get; private set; }

        /// <summary>
        /// Shared query state; this view model reads the current query from it and sets its
        /// IsOrganiseOnly, IsQueryChanged, IsAppendQuery, IsChooseByMakeModel and VersionItems
        /// members.
        /// </summary>
        public QuerySharedData Data { get; private set; }
        /// <summary>
        /// Grid rows in display order; at OK their vehicle indexes, in this order, are passed to
        /// RearrangeQueryResult and their UIDs form the rebuilt condition.
        /// </summary>
        public BindingList<VersionItem> SelectedVehicles { get; private set; }
        /// <summary>
        /// Grid columns: an Availability column followed by one column per header element of the
        /// first loaded vehicle, each bound to Data[id] of the row.
        /// </summary>
        public ObservableCollection<GridColumn> ColumnBasketCollection { get; private set; }
        public VersionItem SelectedVehicle
        {
            get { return _selectedVehicle; }
            set
            {
                // Skips the notification when the same row is set again.
                if ((_selectedVehicle == value))
                    return;
                _selectedVehicle = value;
                NotifyPropertyChanged("SelectedVehicle");
            }
        }

        private VersionItem _selectedVehicle;

        /// <summary>
        /// Rows highlighted in the grid; items are cast to VersionItem wherever they are used.
        /// Unlike the other setters, it notifies even when the value is unchanged.
        /// </summary>
        public ObservableCollection<Object> SelectedVersions
        {
            get { return _selectedVersions; }
            set
            {
                _selectedVersions = value;
                NotifyPropertyChanged("SelectedVersions");
            }
        }

        /// <summary>
        /// Flat list of the query's selections in which each attribute follows the item it belongs
        /// to and has that item as its Parent; top-level items have a null Parent.
        /// </summary>
        public ObservableCollection<SchemaItem> Selections { get; private set; }
        public SchemaItem SelectedSelection
        {
            get { return _selectedSelection; }
            set
            {
                if (_selectedSelection == value)
                {
                    return;
                }

                _selectedSelection = value;
                NotifyPropertyChanged("SelectedSelection");
            }
        }

        /// <summary>
        /// Button caption: the plain remove text, or the "X of Y" format once the remove command's
        /// can-execute has counted a multi-selection. For 3 highlighted rows out of 10 the format
        /// receives "3" and 10.
        /// </summary>
        public String RemoveVehicles
        {
            get
            {
                var remove = (LanguageManager.GetLanguageString("KeyRemove"));
                // The count form is only shown while every UID is unique, since the count compares
                // against SelectedVehicles.Count.
                if (HasNoDuplicateVehicles && SelectedToRemove > 0 && SelectedVehicles.Count > 0)
                {
                    var indx = new object[] { SelectedToRemove.ToString(), SelectedVehicles.Count };
                    var format = LanguageManager.GetLanguageString("KeyDeleteXofY");
                    remove = string.Format(format, indx);
                }
                return remove;
            }
        }

        public bool HasNoDuplicateVehicles
        {
            // Rows are deduplicated on UID, DataDate and vehicle index together, so one UID can
            // still occur on several rows; any such repeat makes this false.
            get { return !SelectedVehicles.GroupBy(v => v.UID).Any(g => g.Count() > 1); }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Sets IsOrganiseOnly to true before anything is loaded, so later edits can clear it; the
        /// commands exist before the lists are filled.
        /// </summary>
        public OrganiseVehiclesAndSelectionsVM(QuerySharedData data, bool conditionUID)
        {
            Data = data;
            Data.IsOrganiseOnly = true;
            _conditionUID = conditionUID;
            ColumnBasketCollection = new ObservableCollection<GridColumn>();
            Selections = new ObservableCollection<SchemaItem>();
            SelectedVehicles = new BindingList<VersionItem>();
            InitialiseCommands();
            InitialiseVehiclesAndSelections();
        }

        private void InitialiseCommands()
        {
            BenchmarkVehicleCommand = new RelayCommand(() => BenchmarkVehicle(), CanBenchmarkVehicle);
            // Besides deciding availability, the can-execute stores the size of a list parameter
            // in SelectedToRemove and raises RemoveVehicles, so the caption follows the grid
            // selection whenever commands are requeried. A single VersionItem is enabled without
            // touching the count.
            RemoveSelectedVehicleCommand = new RelayCommand<Object>(items => Remove(items),
                items =>
                {
                    if (items == null)
                    {
                        return false;
                    }
                    if (items is VersionItem)
                    {
                        return true;
                    }
                    var versionItems = items as IList;
                    if (versionItems != null)
                    {
                        SelectedToRemove = versionItems.Count;
                        NotifyPropertyChanged("RemoveVehicles");
                        return versionItems.Count > 0;
                    }
                    return false;
                }   
                );
            // Enabled only while at least one row exists.
            RemoveAllVehicleCommand = new RelayCommand<Object>(o => ClearAll(),
                o =>
                {
                    return SelectedVehicles != null && SelectedVehicles.Count() > 0;
                });

            // 0 and SelectedVehicles.Count are passed as the top and bottom markers, -1 and 1 as
            // single steps.
            VehMoveTopCommand = new RelayCommand(() => MoveBy(0), () => CanMove(0));
            VehMoveUpCommand = new RelayCommand(() => MoveBy(-1), () => CanMove(-1));
            VehMoveDownCommand = new RelayCommand(() => MoveBy(1), () => CanMove(1));
            VehMoveBottomCommand = new RelayCommand(() => MoveBy(SelectedVehicles.Count), () => CanMove(SelectedVehicles.Count));

            // Enabled by SelectedSelection, but SelMoveBy acts on every item whose IsSelected is
            // true.
            SelMoveUpCommand = new RelayCommand(() => SelMoveBy(-1), () => SelectedSelection != null);
            SelMoveDownCommand = new RelayCommand(() => SelMoveBy(1), () => SelectedSelection != null);
            SelMoveBottomCommand = new RelayCommand(() => SelMoveBy(Selections.Count), () => SelectedSelection != null);
            SelMoveTopCommand = new RelayCommand(() => SelMoveBy(0), () => SelectedSelection != null);
            RemoveSelectedSelectionsCommand = new RelayCommand<Object>(RemoveSelectedSelections, CanRemoveSelectedSelections);
        }

        private void InitialiseVehiclesAndSelections()
        {
            // Without a query or with no conditions, both lists stay empty.
            if (Data.CurrentQuery == null || !Data.CurrentQuery.HasConditions)
                return;
            var queryResult = Data.CurrentQuery.GetQueryResult();
            var vehicleResults = queryResult.Vehicles;
            // Kept so rows loaded below can be marked as the benchmark.
            benchmarkVehicle = queryResult.BenchmarkVehicle;
            PopulateVehicleAndBasketVehicleData(vehicleResults, string.Empty, string.Empty, string.Empty);

            AddCurrentQuerySelectionsToSelections();
        }

        /// <summary>
        /// Turns each vehicle into a VersionItem whose Data dictionary holds one value per item or
        /// attribute header, keyed by the element id as a string to match the Data[id] column
        /// bindings. The first vehicle also defines the columns and becomes SelectedVehicle, even
        /// when it is later skipped as a duplicate.
        /// </summary>
        private void PopulateVehicleAndBasketVehicleData(IEnumerable<IVehicle> vehicleResults, string countryCode, string makeID, string modelID)
        {
            VersionItem selectedVehicle = null;

            foreach (var vehicle in vehicleResults)
            {
                var versionItem = new VersionItem(vehicle);

                // Columns are built once, from the headers of the first vehicle seen.
                if (ColumnBasketCollection.Count == 0)
                {
                    var toolTip = CreateToolTipDataTemplate(LanguageManager.GetLanguageString("KeyUdvavailability"));
                    ColumnBasketCollection.Add(new GridTextColumn
                    {
                        HeaderText = LanguageManager.GetLanguageString("KeyUdvavailability"),
                        MappingName = "Availability",
                        ColumnMemberType = typeof(string),
                        AllowEditing = false,
                        ShowToolTip = true,
                        ShowHeaderToolTip = true,
                        HeaderToolTipTemplate = toolTip
                    });
                    foreach (var header in vehicle.Header)
                    {
                        // Columns here are created with filtering turned off.
                        ColumnBasketCollection.Add(CreateColumn(header.SchemaElement, false));
                    }
                }
                if (selectedVehicle == null)
                {
                    selectedVehicle = versionItem;
                }

                foreach (var value in vehicle.Header)
                {
                    // Only item and attribute headers are stored; other header kinds get no Data
                    // entry.
                    if (value.SchemaElement is IItem || value.SchemaElement is IAttribute)
                    {

                        object objValue = null;
                        // Numbers and dates are stored typed rather than as text; Long values are
                        // read as int.
                        switch (value.SchemaElement.DataType)
                        {
                            case DataType.Long:
                                objValue = value.GetValue<int>();
                                break;
                            case DataType.Float:
                                objValue = value.GetValue<float>();
                                break;
                            case DataType.DateTime:
                                objValue = value.GetValue<DateTime>();
                                break;
                            default:
                                // This element id takes the row's Availability value instead of
                                // the header value. For other types, a value whose state is not
                                // Valid stays null.
                                if (value.SchemaElement.Id == 141)
                                {
                                    objValue = versionItem.Availability;
                                }
                                else if (value.GetValueState() == ValueDataState.Valid)
                                {
                                    objValue = value.GetValue().ToString();
                                }
                                break;
                        }
                        versionItem.Data.Add(value.SchemaElement.Id.ToString(), objValue);
                    }
                }
                // A row with the same UID, DataDate and vehicle index already present is skipped.
                if (SelectedVehicles.Any(sv => sv.UID == versionItem.UID && sv.DataDate == versionItem.DataDate && sv.Vehicle.Index == versionItem.Vehicle.Index))
                {
                    continue;
                }

                // Both UID and vehicle index must match the query's benchmark vehicle.
                if (benchmarkVehicle != null && versionItem.UID == benchmarkVehicle.UID && versionItem.Vehicle.Index == benchmarkVehicle.Index)
                {
                    versionItem.IsBenchmark = true;
                }
                SelectedVehicles.Add(versionItem);
            }
            NotifyPropertyChanged("SelectedVehicles");
            SelectedVehicle = selectedVehicle;
            // Snapshot of the loaded vehicle indexes; PopulateQuery compares its count with the
            // final rows to detect removals.
            vehicleIndexes = SelectedVehicles.Select(x => x.Vehicle.Index).ToList();
        }

        //method to remove from selections
        private void RemoveSelectedSelections(Object obj)
        {
            // Prompts only until the user first answers Yes; after that every edit that needs a
            // rerun proceeds silently.
            if (bQueryRerun || StylesManager.ShowNotification<Window>(null, 61118) == MessageBoxResult.Yes)
            {
                bQueryRerun = true;


                // For each ticked item, its children come first and the item itself last, so a
                // parent is removed after its attributes. PrepareRemoveFromSelections ignores
                // items already gone, so an item reached twice is harmless.
                Selections.Where(s => s.IsSelected != null && s.IsSelected.Value)
                    .SelectMany(s => Selections.Where(child => child.Parent == s).ToList()
                    .Concat(new List<SchemaItem>() { s })).ToList().ForEach(s => PrepareRemoveFromSelections(s, false));


                // Marks the query as changed and forces PopulateQuery to rebuild the conditions.
                Data.IsQueryChanged = true;
                Data.IsOrganiseOnly = false;
            }
        }

        protected virtual bool CanRemoveSelectedSelections(object parameter)
        {
            // Enabled by SelectedSelection, while the removal itself works on the ticked items.
            return SelectedSelection != null;
        }

        /// <summary>
        /// Removes one item from both the query and Selections. When it was an attribute and none
        /// of its remaining siblings is available, those siblings are removed from Selections as
        /// well.
        /// </summary>
        private void PrepareRemoveFromSelections(SchemaItem schemaItem, bool select)
        {
            var selected = Selections.FirstOrDefault(s => s.Equals(schemaItem));
            if (selected == null)
            {
                return;
            }

            RemoveFromSelections(selected);


            if (selected.Parent == null)
            {
                return;
            }

            var siblings = GetSiblings(selected);

            // A single available sibling keeps the group in place.
            if (siblings.Where(s => s.IsAvailable).Count() > 0)
            {
                return;
            }

            siblings.ForEach(s => Selections.Remove(s));
        }

        private void RemoveFromSelections(SchemaItem selected)
        {
            // Passes the selection stored under the item's key as the value to remove.
            Data.CurrentQuery.Selections.Remove(selected.Data, Data.CurrentQuery.Selections.Get(selected.Data));
            Selections.Remove(selected);
        }

        /// <summary>
        /// Builds a DataTemplate with a TextBlock showing the text by parsing a small XAML string.
        /// Escape replaces characters such as &amp;, &lt;, &gt; and quotes with entities, so
        /// "A&amp;B" becomes "A&amp;amp;B" and the XML still parses.
        /// </summary>
        private DataTemplate CreateToolTipDataTemplate(string ToolTip)
        {
            string templateString;
            templateString = "<DataTemplate\r\n";
            templateString += "            xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"> \r\n";
            templateString += "            <TextBlock Text=\"" + System.Security.SecurityElement.Escape(ToolTip) + "\"/>\r\n";
            templateString += "            </DataTemplate>";
            StringReader stringReader = new StringReader(templateString);
            System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stringReader);
            return XamlReader.Load(xmlReader) as DataTemplate;
        }

        /// <summary>
        /// The Data[id] mapping binds through the row's Data dictionary indexer to the value stored
        /// under that element id.
        /// </summary>
        private GridColumn CreateColumn(ISchemaElement element, bool allowFiltering = true)
        {
            var mappingName = string.Format("Data[{0}]", element.Id);
            var toolTip = CreateToolTipDataTemplate(element.Description);

            // dates

            if (element.DataType == DataType.DateTime)
            {
                // Dates are shown in short date form and centred.
                return new GridDateTimeColumn
                                  {
                                      HeaderText = element.AbbreviatedDescription,
                                      MappingName = mappingName,
                                      ShowHeaderToolTip = true,
                                      ColumnMemberType = element.Type,
                                      ShowToolTip = true,
                                      AllowFiltering = allowFiltering,
                                      UseBindingValue = true,
                                      FilterBehavior = Syncfusion.Data.FilterBehavior.StringTyped,
                                      HeaderToolTipTemplate = toolTip,
                                      Pattern = DateTimePattern.ShortDate,
                                      TextAlignment = System.Windows.TextAlignment.Center,
                                  };
                                  
            }
            
            // numbers + string

            var result = new GridTextColumn
                                        {
                                            HeaderText = element.AbbreviatedDescription,
                                            MappingName = mappingName,
                                            ShowHeaderToolTip = true,
                                            ColumnMemberType = element.Type,
                                            ShowToolTip = true,
                                            AllowFiltering = allowFiltering,
                                            UseBindingValue = true,
                                            FilterBehavior = Syncfusion.Data.FilterBehavior.StringTyped,
                                            HeaderToolTipTemplate = toolTip,
                                        };
            // Floats are displayed with the element's precision: a precision of 2 gives "{0:N2}",
            // so 1234.5 shows as 1,234.50 in a culture using those separators.
            if (element.DataType == DataType.Float)
            {
                result.DisplayBinding = new System.Windows.Data.Binding
                                   {
                                       Path = new System.Windows.PropertyPath(mappingName),
                                       StringFormat = "{0:N" + element.Precision + "}"
                                   };
                result.TextAlignment = System.Windows.TextAlignment.Center;
            }
            else if (element.DataType == DataType.Long)
            {
                // Longs are centred as well; strings keep the column's default alignment.
                result.TextAlignment = System.Windows.TextAlignment.Center;
            }
            return result;
        }

        #endregion

        #region Vehicle Moving Methods
        //Below check used to check if Vehicles can be moved within selectedvehicles grid
        private bool CanMove(int howToMove)
        {
            // Requires both lists and at least one row. Passes 1 as the extension's last argument
            // when the first row is the benchmark, otherwise 0.
            if (SelectedVehicles != null && SelectedVersions != null)
            {
                if (SelectedVehicles.Count > 0)
                {
                    return SelectedVehicles.CanMove(SelectedVersions.Select(o => o as VersionItem).ToList(),
                        howToMove, SelectedVehicles[0].IsBenchmark? 1 : 0);
                }
            }
            return false;
        }

        private void MoveBy(int variation)
        {
            // With no rerun yet and neither a sort nor _conditionUID, the move goes ahead without
            // a prompt and IsOrganiseOnly stays true. Otherwise the user is asked, and a Yes
            // commits to a rerun.
            var bSortApplied = IsSortApplied();
            var bTrueSortTypes = bQueryRerun || !bSortApplied;
            if (!bQueryRerun)
            {
                if (bSortApplied || _conditionUID)
                {
                    bTrueSortTypes = StylesManager.ShowNotification<Window>(null, 61118) == MessageBoxResult.Yes;
                }
            }
            if (bTrueSortTypes)
            {
                // Set for every confirmed move, even one that changes nothing; PopulateQuery uses
                // it to strip sorts.
                _vehiclesMoved = true;
                if (bSortApplied || _conditionUID)
                {
                    bQueryRerun = true;
                }
                if (SelectedVersions != null)
                    if (SelectedVehicles != null && SelectedVehicles.Count > 1)
                    {
                        // The highlighted rows are captured before the move and written back into
                        // SelectedVersions afterwards.
                        var selectedItems = SelectedVersions.Select(o => o as VersionItem).ToArray();
                        SelectedVehicles.MoveBy(
                            SelectedVersions.Select(o => o as VersionItem).ToList(),
                            variation);
                        UpdateVersionSelection(selectedItems);
                    }

                if (Data.IsOrganiseOnly)
                {
                    // IsOrganiseOnly stays true only while no rerun has been agreed.
                    Data.IsOrganiseOnly = bQueryRerun ? false : true;
                }
            }
        }

        /// <summary>
        /// Replaces the contents of the bound collection, keeping the same instance, with the given
        /// rows in order.
        /// </summary>
        private void UpdateVersionSelection(VersionItem[] selectedItems)
        {
            if (SelectedVersions != null)
            {
                SelectedVersions.Clear();
                foreach (var i in selectedItems) SelectedVersions.Add(i);
            }
        }
        
        //Below Method used to remove the selected versions from the list
        private void Remove(Object items)
        {
            // Same one-time prompt as the other edits that need a rerun.
            if (bQueryRerun || StylesManager.ShowNotification<Window>(null, 61118) == MessageBoxResult.Yes)
            {
                bQueryRerun = true;

                if (items is VersionItem)
                {
                    var vehicle = items as VersionItem;
                    SelectedVehicles.Remove(vehicle);
                    NotifyPropertyChanged("SelectedVehicles");
                    return;
                }
                var versionItems = items as IList;
                if (versionItems != null)
                {
                    // Copied into an array first, so the loop does not enumerate a list that may
                    // change as rows leave SelectedVehicles.
                    var bindingItems = versionItems.Cast<Object>().Where(item => item is VersionItem)
                        .Select(item=>item as VersionItem).ToArray();
                    foreach (var vehicle in bindingItems)
                    {
                        SelectedVehicles.Remove(vehicle);
                        NotifyPropertyChanged("SelectedVehicles");
                    }
                }

                // Forces the conditions to be rebuilt from the remaining rows and turns off
                // appending.
                Data.IsOrganiseOnly = false;
                Data.IsAppendQuery = false;
            }
        }

        //Method to clear all versions
        private void ClearAll()
        {
            // Clears without a prompt; PopulateQuery then sees a count that differs from the
            // loaded snapshot and rebuilds the conditions.
            SelectedVehicles.Clear();
            NotifyPropertyChanged("SelectedVehicles");
        }

        //Method used to set benchmark vehicle
        private void BenchmarkVehicle()
        {
            // Acts only when exactly one row is highlighted and a query exists.
            if (SelectedVersions != null && SelectedVersions != null &&
                SelectedVersions.Count == 1 && Data.CurrentQuery != null)
            {
                // Any other row flagged as the benchmark is unflagged first, so at most one
                // benchmark remains.
                var SelectedVersion = (VersionItem)SelectedVersions.First();
                (from v in SelectedVehicles where v.IsBenchmark && v.Vehicle.Index != SelectedVersion.Vehicle.Index select v)
                    .FirstOrDefault().IfNotNull(v => v.IsBenchmark = false);

                // Toggles, so running the command on the current benchmark clears it.
                SelectedVersion.IsBenchmark = !SelectedVersion.IsBenchmark;

                // A new benchmark is moved to the first row.
                if (SelectedVersion.IsBenchmark && SelectedVehicles.IndexOf(SelectedVersion) != 0)
                {
                    SelectedVehicles.Remove(SelectedVersion);
                    SelectedVehicles.Insert(0, SelectedVersion);
                }

                // With no benchmark, the query stores index 0 and UID -1.
                Data.CurrentQuery.BenchmarkVehicleIndex = SelectedVersion.IsBenchmark ? SelectedVersion.Vehicle.Index : 0;
                Data.CurrentQuery.BenchmarkVehicleUID = SelectedVersion.IsBenchmark ? SelectedVersion.UID : -1;
                Data.IsOrganiseOnly = false;
            }
        }

        private bool CanBenchmarkVehicle()
        {
            // Requires exactly one highlighted row.
            return SelectedVersions != null &&
                    SelectedVersions != null && SelectedVersions.Count == 1;
        }
        #endregion

        #region IDisposable Methods

        public void Dispose()
        {
           //Need not be here as presently there are no disposable managed resources.
        }
        #endregion

        #region Button Method Overrides

        public override bool CanExecuteOkCommand(object parameter)
        {
            // OK is always available.
            return true;
        }

        public override void ExecuteOKCommand(object parameter)
        {
            // When the query has a benchmark but the first row is not it, or no rows remain,
            // notification 61110 is shown and a No keeps the dialog open.
            if (Data.CurrentQuery.BenchmarkVehicleIndex != 0 && (SelectedVehicles.Count == 0 || !SelectedVehicles[0].IsBenchmark)
                && StylesManager.ShowNotification<Window>(null, 61110) == MessageBoxResult.No)
            {
                return;
            }
            PopulateQuery();
            base.ExecuteOKCommand(parameter);
        }

        /// <summary>
        /// Writes the dialog's result into the query. It returns false when there is no query or no
        /// UID item; any exception is logged and also gives false.
        /// </summary>
        public bool PopulateQuery()
        {
            try
            {
                if (Data.CurrentQuery == null)
                {
                    Log.Error("Failed to create query for the current session");
                    return false;
                }
                var vehicleIndexesAfterUserMovedVehicles = SelectedVehicles.Select(x => x.Vehicle.Index).ToList();

                // A different row count means rows were removed, so the conditions must be
                // rebuilt.
                if (vehicleIndexesAfterUserMovedVehicles.Count() != vehicleIndexes.Count())
                {
                    Data.IsOrganiseOnly = false;
                }

                // After a manual move, active sort orders are cleared; this also clears
                // IsOrganiseOnly when a sort was reset.
                if (_vehiclesMoved && IsSortApplied())
                {
                    RemoveSortFromSelections();
                }

                if (_conditionUID)
                {
                    Data.IsOrganiseOnly = false;
                }

                if (!Data.IsOrganiseOnly)
                {
                    // The first item with SchemaType.UID across all subjects is the target of the
                    // new condition.
                    var item =
                        Data.CurrentQuery.SubjectGroup.Subjects.SelectMany(
                            s => s.Items.Where(i => i.SchemaType == SchemaType.UID)).FirstOrDefault();
                    if (item == null)
                    {
                        Log.Error("Failed to find UID item");
                        return false;
                    }

                    // Replaces every condition with one Equals condition listing the UIDs of the
                    // rows in display order; rows with UIDs 5 and 9 give the criteria "5" and "9".
                    var condition = Data.CurrentQuery.CreateCondition();
                    condition.IsExclude = false;
                    condition.OperatorType = OperatorType.Equals;
                    foreach (var version in SelectedVehicles)
                    {
                        ((List<string>)condition.Criteria).Add(version.UID.ToString());
                    }
                    Data.CurrentQuery.Conditions.Clear();
                    Data.CurrentQuery.Conditions.Add(item, condition);
                }

                Data.IsChooseByMakeModel = true;

                // Element ids of the data columns, taken from their mapping names.
                Data.VersionItems = GetVersionItems();

                // Reorders the stored result by the vehicle indexes in the final row order.
                Data.CurrentQuery.RearrangeQueryResult(vehicleIndexesAfterUserMovedVehicles);

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to populate the query", ex);
                return false;
            }
        }

        /// <summary>
        /// Strips the Data[ prefix and the closing bracket, so "Data[7]" gives "7". The
        /// Availability column has no such prefix and is left out. Any exception is logged and
        /// gives null.
        /// </summary>
        private string[] GetVersionItems()
        {
            try
            {
                return ColumnBasketCollection.Where(c => c.MappingName.StartsWith("Data["))
                    .Select(c => c.MappingName.Replace("Data[", "").Trim(new[] { ']' })).ToArray(); 
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get version items", ex);
                return null;
            }
        }

        protected override void ExecuteCancelCommand(object parameter)
        {
            // Data.CleanUp runs before the base command handles the cancel.
            Data.CleanUp();
            base.ExecuteCancelCommand(parameter);
        }

        /// <summary>
        /// Rebuilds Selections from the query's selection keys in their stored order. An attribute
        /// whose parent is an item is linked to the last non-attribute key seen and never becomes a
        /// parent itself. Only keys that can take a selection are listed, but the parent link is
        /// set regardless.
        /// </summary>
        private void AddCurrentQuerySelectionsToSelections()
        {
            Selections.Clear();
            SchemaItem parent = null;
            Data.CurrentQuery.Selections.GetKeys().ForEach(key =>
            {
                var schemaItem = SchemaItem.Get(key);
                if (schemaItem.CanApplySelection && !Selections.Contains(schemaItem))
                {
                    Selections.Add(schemaItem);
                }
                if (key is IAttribute && key.Parent is IItem)
                {
                    schemaItem.Parent = parent;
                    return;
                }
                parent = schemaItem;
            });
        }

        /// <summary>
        /// Moves every ticked item: top-level items jump over whole groups, attributes move within
        /// their siblings, and each group is then re-placed after its parent. Ticks and
        /// SelectedSelection are restored afterwards and the new order is written into the query.
        /// </summary>
        private void SelMoveBy(int variation)
        {

            if (bQueryRerun || StylesManager.ShowNotification<Window>(null, 61118) == MessageBoxResult.Yes)
            {
                bQueryRerun = true;

                var selected = SelectedSelection;
                var selectedItems = Selections.Where(s => s.IsSelected != null && s.IsSelected.Value).ToList();
                var selectedItemData = selectedItems.Select(s => s.Data).ToList();
                // For a move to the top the items are processed in reverse: for ticked A then B, B
                // goes first and A last, so A ends above B as before.
                if (variation == 0)
                    selectedItems.Reverse();

                selectedItems.ForEach(s =>
                {
                    List<SchemaItem> siblings;
                    if (s.Parent == null)
                    {
                        // The parent moves by a group-aware offset; its children are collected and
                        // put back after it below.
                        Selections.MoveBy(s, CalculateJump(s, variation));
                        siblings = Selections.Where(sibling => s == sibling.Parent).ToList();
                    }
                    else
                    {
                        siblings = GetSiblings(s);
                        siblings.MoveBy(s, variation);
                    }
                    ReorderAttributes(siblings);
                });

                // Clears every tick, then re-ticks the items whose Data matches those captured
                // before the move.
                Selections.Where(s => s.IsSelected != null && s.IsSelected.Value)
                    .ToList().ForEach(s => s.IsSelected = false);
                selectedItemData.ForEach(s =>
                {
                    Selections.First(i => i.Equals(s)).IfNotNull(x => x.IsSelected = true);
                });

                SelectedSelection = selected;

                // Pushes the new order into the query and forces the conditions to be rebuilt.
                UpdateCurrentQuerySelectionsOrder();
                Data.IsOrganiseOnly = false;
            }
        }

        /// <summary>
        /// Returns the available items sharing the given item's parent, the item itself included; a
        /// top-level item or null gives an empty list.
        /// </summary>
        private List<SchemaItem> GetSiblings(SchemaItem schemaItem)
        {
            if (schemaItem == null || schemaItem.Parent == null)
            {
                return new List<SchemaItem>();
            }
            return Selections.Where(sibling => schemaItem.Parent.Equals(sibling.Parent)).Where(s => s.IsAvailable).ToList();
        }

        /// <summary>
        /// 0 and Selections.Count pass through unchanged as top and bottom markers; negative values
        /// jump back and positive values jump forward by whole groups.
        /// </summary>
        private int CalculateJump(SchemaItem schemaItem, int variation)
        {
            if (variation == 0 || variation == Selections.Count)
            {
                return variation;
            }
            if (variation <= 0)
            {
                return CalculateBackwardJump(schemaItem);
            }
            return CalculateForwardJump(schemaItem);
        }
        /// <summary>
        /// Walks back over attributes to the previous top-level item and returns the negative
        /// offset to it. For [P0, P1, c1, c2, X], X at index 4 stops at P1 at index 1, giving -3.
        /// With no earlier top-level item the loop ends at -1.
        /// </summary>
        private int CalculateBackwardJump(SchemaItem schemaItem)
        {
            var index = Selections.IndexOf(schemaItem);
            var jumpIndex = index - 1;
            for ( ; jumpIndex >= 0 && Selections[jumpIndex].Parent != null; jumpIndex--)
            {
                
            }
            return jumpIndex - index ;
        }
        /// <summary>
        /// Skips attributes to the next top-level item and adds that item's children, so the offset
        /// lands past the whole next group. For [X, P, d1, d2], X at 0 reaches P at 1 with two
        /// children, giving 1 + 2 - 0 = 3.
        /// </summary>
        private int CalculateForwardJump(SchemaItem schemaItem)
        {
            var index = Selections.IndexOf(schemaItem);
            var jumpIndex = index + 1;
            while (jumpIndex < Selections.Count && Selections[jumpIndex].Parent != null)
            {
                jumpIndex++;
            }
            var numberChildren = 0;
            if (jumpIndex < Selections.Count)
            {
                numberChildren = Selections.Count(s => s.Parent == Selections[jumpIndex]); 
            }
            return jumpIndex + numberChildren - index;
        }

        /// <summary>
        /// Removes the siblings from Selections and inserts them, in list order, directly after
        /// their shared parent; with the parent at index 2 they fill indexes 3, 4 and so on.
        /// </summary>
        private void ReorderAttributes(List<SchemaItem> siblings)
        {
            if (siblings.Count == 0)
            {
                return;
            }
            var attributesToMove = Selections.Where(sibling => siblings.Contains(sibling)).ToList();
            attributesToMove.ForEach(sibling => Selections.Remove(sibling));

            // The parent index is looked up after the removal, since removing siblings can shift
            // it.
            var parentIndex = Selections.IndexOf(siblings[0].Parent) + 1;

            siblings.ForEach(sibling => Selections.Insert(parentIndex++, sibling));
        }

        /// <summary>
        /// Rebuilds the query's selections in the order of Selections. Only available items that
        /// exist in the query are kept, the first occurrence of a key wins, and selections of the
        /// other keys are not added back. Failures are logged and leave the query as it was at that
        /// point.
        /// </summary>
        private void UpdateCurrentQuerySelectionsOrder()
        {
            try
            {
                var selections = new Dictionary<ISchemaElement, ISelection>();
                foreach (var s in Selections.Where(s => s.IsAvailable))
                {
                    if (Data.CurrentQuery.Selections.Has(s.Data) && !selections.ContainsKey(s.Data))
                    {
                        selections.Add(s.Data, Data.CurrentQuery.Selections.Get(s.Data));
                    }
                }
                Data.CurrentQuery.Selections.Clear();
                foreach (var s in Selections)
                {
                    if (selections.ContainsKey(s.Data))
                    {
                        Data.CurrentQuery.Selections.Add(s.Data, selections[s.Data]);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to reload selection", e);
            }
        }

        /// <summary>
        /// Same rebuild as UpdateCurrentQuerySelectionsOrder, but each kept selection with a sort
        /// is reset to None with priority 0, which also clears IsOrganiseOnly.
        /// </summary>
        private void RemoveSortFromSelections()
        {
            try
            {
                var selections = new Dictionary<ISchemaElement, ISelection>();
                foreach (var s in Selections.Where(s => s.IsAvailable))
                {
                    if (Data.CurrentQuery.Selections.Has(s.Data) && !selections.ContainsKey(s.Data))
                    {
                        var selection = Data.CurrentQuery.Selections.Get(s.Data);
                        if (selection.SortOrder != SortOrder.None)
                        {
                            selection.SortOrder = SortOrder.None;
                            selection.SortOrderPriority = 0;
                            Data.IsOrganiseOnly = false;
                        }
                        selections.Add(s.Data, selection);
                    }
                }
                Data.CurrentQuery.Selections.Clear();
                foreach (var s in Selections)
                {
                    if (selections.ContainsKey(s.Data))
                    {
                        Data.CurrentQuery.Selections.Add(s.Data, selections[s.Data]);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to reload selection", e);
            }
        }

        /// <summary>
        /// True when any available item has a query selection with a sort order other than None.
        /// </summary>
        private bool IsSortApplied()
        {
            foreach (var s in Selections.Where(s => s.IsAvailable))
            {
                if (Data.CurrentQuery.Selections.Has(s.Data))
                {
                    var selection = Data.CurrentQuery.Selections.Get(s.Data);
                    if (selection.SortOrder != SortOrder.None)
                        return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Size of the last list seen by the remove command's can-execute; feeds the RemoveVehicles
        /// caption.
        /// </summary>
        private int SelectedToRemove;
        /// <summary>
        /// Set once the user agrees that the query will be rerun; from then on no edit prompts
        /// again.
        /// </summary>
        private bool bQueryRerun;
        private bool _vehiclesMoved;
        /// <summary>
        /// Vehicle indexes as loaded, compared by count in PopulateQuery.
        /// </summary>
        private List<int> vehicleIndexes;
        /// <summary>
        /// Benchmark vehicle of the query result at load; null when there is none.
        /// </summary>
        private IVehicle benchmarkVehicle;
        private ObservableCollection<Object> _selectedVersions;
        /// <summary>
        /// When true, every vehicle move prompts until a rerun is agreed, and PopulateQuery always
        /// rebuilds the conditions.
        /// </summary>
        private readonly bool _conditionUID;
        private SchemaItem _selectedSelection;
    }
}
