using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.Utility;
using EVVOTIA.V5.Core.UI.Utility.Extensions;
using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using UtiHelper = EVVOTIA.V5.Shared.UI.Styles.UtiHelper;
using Syncfusion.Data;
using Syncfusion.Windows.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml;
using Syncfusion.UI.Xaml.Grid;

namespace EVVOTIA.V5.Core.UI
{
	/// <summary>
	/// Represents the "Choose a basket of vehicles" ViewMode
	/// </summary>
	public class ChooseVehicleViewModel : WizardPageViewModelBase, IDisposable
	{
		private int SelectedToAdd = 0;
		private int SelectedToRemove = 0;
		/// <summary>
		/// When false, BenchmarkVehicle keeps the item's IsBenchmark as it is instead of toggling
		/// it. It is only false around the call made while rebuilding the basket.
		/// </summary>
		bool benchmarkViaButton = true;
		#region members

		/// <summary>
		/// The schema element id of the availability column
		/// </summary>
		private const int AvailabilitySchemaElementId = 141;

		/// <summary>
		/// Instance of the SfDataGrid for grid filtering events
		/// </summary>
		private SfDataGrid _dataGrid = null;

		/// <summary>
		/// Dictionary of grid column filters for saving and resetting after automatic refreshes of the grid 
		/// </summary>
		private Dictionary<string, List<FilterPredicate>> filterDictionary = null;

		/// <summary>
		/// Flag to determine automatic resetting of the filters
		/// </summary>
		private bool resetFilters = false;

		/// <summary>
		/// Collection of selected versions
		/// </summary>
		private ObservableCollection<object> _selectedVersions = null;

		/// <summary>
		/// The selected vehicle in the list to add to the basket
		/// </summary>
		private VersionItem _selectedVersion = null;

		/// <summary>
		/// The selected vehicle in the Choose a basket of vehicles list
		/// </summary>
		private VersionItem _selectedVehicle = null;

		// the query result will be used to populate vehicle list in the basket
		public IQueryResult QueryResultForBasket = null;

		/// <summary>
		/// The number of days after which the database will be considered out of date
		/// </summary>
		private int DatabaseOutOfDateDays = 0;

		#endregion

		/// <summary>
		/// Instantiate an instance of core ui view model
		/// </summary>
		/// <param name="data"></param>
		public ChooseVehicleViewModel(QuerySharedData data)
		{
			Data = data;
			Vehicles = new BindingList<VersionItem>();
			SelectedVehicles = new BindingList<VersionItem>();
			this.ColumnCollection = new ObservableCollection<GridColumn>();
			this.ColumnBasketCollection = new ObservableCollection<GridColumn>();

			// Hook up the event for receiving Model available changes
			EVVOTIA.V5.Core.UI.ModelItemEx.ModelSelectionChanges += ModelItem_ModelSelectionChanges;

			InitialiseCommands();
			InitialiseBasket();

			// get the number of days after which you should consider the database out of date
			IJATOSettingsProvider settings = new EVVOTIASettingsProvider();
			this.DatabaseOutOfDateDays = settings.Query<int>(SourceSettings.User, "User", "DatabaseOutOfDateDays", 43);
		}

		/// <summary>
		/// Initialise the various commands
		/// </summary>
		private void InitialiseCommands()
		{
			AddVehicleCommand = new RelayCommand<object>(
				items => this.Add(items),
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
					else if (items is IList)
					{
						// CanExecute also stores the selection count and raises AddItems, so the
						// button caption follows the grid selection whenever WPF re-queries the
						// command.
						SelectedToAdd = (items as IList).Count;
						base.OnPropertyChanged("AddItems");
						return (items as IList).Count > 0;
					}

					return false;
				});

			RemoveVehicleCommand = new RelayCommand<object>(
				items => this.Remove(items),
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
					else if (items is IList)
					{
						// Same as for adding: the count is stored and RemoveItems is raised so the
						// caption follows the basket selection.
						SelectedToRemove = (items as IList).Count;
						base.OnPropertyChanged("RemoveItems");
						return (items as IList).Count > 0;
					}

					return false;
				});

			this.ClearAllCommand = new RelayCommand<object>(
				o => this.ClearAll(),
				o => this.Vehicles != null && this.Vehicles.Count() > 0);

			// MoveTop passes 0, MoveUp -1, MoveDown 1 and MoveBottom the basket count. MoveBy and
			// CanMove pass the extensions 1 as the last argument when the first basket entry is
			// the benchmark, else 0.
			this.MoveTopCommand = new RelayCommand(() => MoveBy(0), () => CanMove(0));

			this.MoveUpCommand = new RelayCommand(() => MoveBy(-1), () => CanMove(-1));

			this.MoveDownCommand = new RelayCommand(() => MoveBy(1), () => CanMove(1));

			this.MoveBottomCommand = new RelayCommand(() => MoveBy(this.SelectedVehicles.Count), () => CanMove(this.SelectedVehicles.Count));

			this.BenchmarkVehicleCommand = new RelayCommand(() => BenchmarkVehicle(), () => CanBenchmarkVehicle());
			this.ModelDoubleClick = new DelegateCommand(o =>
			{
				ModelItem modelItem = o as ModelItem;
				if (modelItem != null)
				{
					modelItem.IsSelected = !modelItem.IsSelected;
				}
			});
			FilterChangedCommand = new DelegateCommand(OnFilterChangedCommand);
		}

		/// <summary>
		/// Send the simple command to take the form though the process
		/// </summary>
		/// <param name="obj">The grid object.</param>
		private void OnFilterChangedCommand(object obj)
		{

			// The grid is taken from the first command parameter and kept. A parameter that is not
			// an SfDataGrid throws on the cast.
			if (_dataGrid == null)
			{
				_dataGrid = (SfDataGrid)obj;
			}

			// get the filters for when refreshes occur
			if (resetFilters == false && _dataGrid != null && _dataGrid.View != null)
			{
				// Rebuilt on each change. It holds only columns that currently have predicates,
				// keyed by column mapping name.
				filterDictionary = new Dictionary<string, List<FilterPredicate>>();

				foreach (IFilterDefinition filterDefinition in _dataGrid.View.FilterPredicates.Where(f => f.FilterPredicates.Any()))
				{
					List<FilterPredicate> filterPredicates = new List<FilterPredicate>();
					foreach (FilterPredicate predicate in filterDefinition.FilterPredicates)
					{
						filterPredicates.Add(predicate);
					}

					filterDictionary.Add(filterDefinition.MappingName, filterPredicates);
				}
			}		
		}

		#region UI Methods
		/// <summary>
		/// Gets a display string to inform the user how many items they have selected. 
		/// </summary>
		public string AddItems
		{
			get
			{
				// The total is the grid's filtered record count when the view exists, so "3 of 20"
				// counts only visible rows. Before the grid is bound it falls back to all loaded
				// versions.
				int totalItems = this.Vehicles.Count;
				if (_dataGrid != null && _dataGrid.View != null && _dataGrid.View.Records != null)
				{
					totalItems = _dataGrid.View.Records.Count;
				}

				string translation = LanguageManager.GetLanguageString("KeyAdd");
				if (this.SelectedToAdd > 0 && totalItems > 0)
				{
					object[] args = new object[] { SelectedToAdd.ToString(), totalItems };
					translation = string.Format(LanguageManager.GetLanguageString("KeyAddXofY"), args);
				}

				return translation;
			}
		}

		/// <summary>
		/// Gets a display string to inform the user how many items they have selected. 
		/// </summary>
		public string RemoveItems
		{
			get
			{
				string translation = LanguageManager.GetLanguageString("KeyRemove");
				if (this.SelectedToRemove > 0 && this.SelectedVehicles.Count > 0)
				{
					object[] args = new object[] { SelectedToRemove.ToString(), this.SelectedVehicles.Count };
					translation = string.Format(LanguageManager.GetLanguageString("KeyDeleteXofY"), args);
				}

				return translation;
			}
		}

		/// <summary>
		/// Handles the indication if a selected vehicle can be moved
		/// </summary>
		/// <param name="howToMove"></param>
		/// <returns></returns>
		private bool CanMove(int howToMove)
		{
			if (this.SelectedVehicles != null && this.SelectedVersions != null && this.SelectedVehicles.Count > 0)
			{
				return this.SelectedVehicles.CanMove(this.SelectedVersions.Select(o => o as VersionItem).ToList(), howToMove, this.SelectedVehicles[0].IsBenchmark ? 1 : 0);
			}

			return false; 
		}

		/// <summary>
		/// Handles the movement of a single or collection of vehilces 
		/// </summary>
		/// <param name="variation">How to move</param>
		private void MoveBy(int variation)
		{
			// Needs at least two basket entries; with one there is nothing to reorder.
			if (this.SelectedVersions != null && this.SelectedVehicles != null && this.SelectedVehicles.Count > 1)
			{
				// The selection is copied before the move because reordering the bound basket can
				// change SelectedVersions. UpdateVersionSelection restores it afterwards.
				VersionItem[] selectedItems = this.SelectedVersions.Select(o => o as VersionItem).ToArray();
				this.SelectedVehicles.MoveBy(this.SelectedVersions.Select(o => o as VersionItem).ToList(), variation, this.SelectedVehicles[0].IsBenchmark ? 1 : 0);
				UpdateVersionSelection(selectedItems);
			}
		}

		/// <summary>
		/// Handles the clearing of all the collection of vehicles 
		/// </summary>
		private void ClearAll()
		{
			foreach (var countryItem in this.CountryItems)
			{
				foreach (var make in countryItem.Makes)
				{
					foreach (var model in make.Models)
					{
						model.SetIsSelected(false);
					}
				}
			}

			// Only the available versions list is emptied; SelectedVehicles, the basket, is left
			// as it is.
			this.Vehicles.Clear();
			// The items are copied before Clear empties the collection. The new collection
			// instance and the CountryItems notification make the bound tree read it again.
			var originCountryItems = _countryItems.ToList();
			var originSelectedCountry = this.SelectedCountry;
			_countryItems.Clear();
			_countryItems = new ObservableCollection<CountryItem>(originCountryItems);
			// Assigning the same country is ignored by the setter, so the makes are not reloaded
			// here.
			this.SelectedCountry = originSelectedCountry;
			base.OnPropertyChanged("CountryItems");
			base.OnPropertyChanged("Vehicles");
		}

		/// <summary>
		/// Handles the removal of a single or collection of vehilces
		/// </summary>
		/// <param name="items"> items to remove</param>
		private void Remove(object items)
		{
			if (items is VersionItem)
			{
				VersionItem item = items as VersionItem;
				this.SelectedVehicles.Remove(item);
				base.OnPropertyChanged("SelectedVehicles");
			}
			else if (items is IList)
			{
				IList selectedItems = items as IList;
				// The passed list is copied into an array first because it may be the grid's
				// selection, which can change while items leave the basket. Entries that are not
				// versions are skipped.
				VersionItem[] versions = selectedItems.Cast<object>().Where(item => item is VersionItem).Select(item => item as VersionItem).ToArray();
				foreach (VersionItem item in versions)
				{
					this.SelectedVehicles.Remove(item);
					base.OnPropertyChanged("SelectedVehicles");
				}
			}
		}

		/// <summary>
		/// Handles the addition of a single or collection of vehicles
		/// </summary>
		/// <param name="items">items to add</param>
		private void Add(object items)
		{
			if (items is VersionItem)
			{
				VersionItem item = items as VersionItem;

				// Verify if the item doesn't exist yet in the basket, then insert it.
				if (!this.SelectedVehicles.Any(v => v.UID == item.UID))
				{
					// A new VersionItem built from the row is added, not the row itself. UID
					// decides duplicates, so adding a version twice leaves one entry.
					this.SelectedVehicles.Add(new VersionItem(item));
					base.OnPropertyChanged("SelectedVehicles");
				}
				
			}
			else if (items is IList)
			{
				IList selectedItems = items as IList;
				VersionItem[] versions = selectedItems.Cast<object>().Where(item => item is VersionItem).Select(item => item as VersionItem).ToArray();
				foreach (VersionItem vi in versions)
				{
					// Verify if the item doesn't exist yet in the basket, then insert it.
					if (!this.SelectedVehicles.Any(v => v.UID == vi.UID))
					{
						this.SelectedVehicles.Add(new VersionItem(vi));
						base.OnPropertyChanged("SelectedVehicles");						
					}
				}
			}
		}

		/// <summary>
		/// Marks a selected vehicle as benchmark
		/// </summary>
		private void BenchmarkVehicle()
		{
			// Any other basket entry marked as benchmark is unmarked first, so at most one entry
			// stays marked.
			if (this.SelectedVersion != null && this.Data.CurrentQuery != null)
			{
				(this.SelectedVehicles.FirstOrDefault(v => v.IsBenchmark == true && v.UID != this.SelectedVersion.UID))
					.IfNotNull(v => v.IsBenchmark = false);

				if (benchmarkViaButton)
				{
					SelectedVersion.IsBenchmark = !SelectedVersion.IsBenchmark;
				}

				//  if is benchmark and not already at top of list - bring to top of list
				if (SelectedVersion.IsBenchmark && SelectedVehicles.IndexOf(SelectedVersion) != 0)
				{
					// A benchmark always ends up at index 0, which is why BenchmarkVehicleIndex is
					// always 0 below. SelectedVersion is set again after Remove and Insert because
					// removing the row from the bound list can change the grid selection.
					var sv = SelectedVersion;
					SelectedVehicles.Remove(sv);
					SelectedVehicles.Insert(0,sv);
					SelectedVersion = sv;
				}

				this.Data.CurrentQuery.BenchmarkVehicleIndex = 0;
				// -1 records that the basket has no benchmark, for instance after the button
				// toggles it off.
				this.Data.CurrentQuery.BenchmarkVehicleUID = SelectedVersion.IsBenchmark ? SelectedVersion.UID : -1;
			}
		}

		/// <summary>
		/// Checks to verify if a vehicle can be set to benchmark by defining if the item is a version
		/// </summary>
		/// <returns></returns>
		private bool CanBenchmarkVehicle()
		{
			// Exactly one selected row is needed to set a benchmark.
			return this.SelectedVersions != null && this.SelectedVersions != null && this.SelectedVersions.Count == 1;
		}

		/// <summary>
		/// Check if qurey has vehicle configurations if yes then populate the vehicle basket (when coming from step 2 to step 1)
		/// </summary> 
		private void InitialiseBasket()
		{
			// check if query has conditions > then populate vehicle basket
			if(this.Data.CurrentQuery == null || !this.Data.CurrentQuery.HasConditions)
			{
				// Without a query, or with a query that has no conditions, the basket starts
				// empty.
				return;
			}

			var queryResult = this.Data.CurrentQuery.GetQueryResult();
			IEnumerable<IVehicle> vehicleResults = queryResult.Vehicles;
			var vehicleUIDs = vehicleResults.Select(x => x.UID.ToString()).ToList();
			if (vehicleUIDs == null)
			{
				return;
			}

			// get the vehicle layout - maybe needed to be refreshed (haven't been got in step 2)
			this.QueryResultForBasket = this.Data.CurrentSession.GetVersionsForUID(vehicleUIDs);
			// The versions are fetched again by UID and go only into the basket. The stored
			// benchmark is marked again and placed first.
			this.PopulateVehicleAndBasketVehicleData(this.QueryResultForBasket.Vehicles,  string.Empty, string.Empty, string.Empty, true, this.Data.CurrentQuery.BenchmarkVehicleUID);
		}

		/// <summary>
		/// Update the selected version collection
		/// </summary>
		/// <param name="selectedItems">The versions that have been selected.</param>
		private void UpdateVersionSelection(VersionItem[] selectedItems)
		{
			if (this.SelectedVersions != null)
			{
				this.SelectedVersions.Clear();
				foreach (VersionItem item in selectedItems)
				{
					this.SelectedVersions.Add(item);
				}
			}
		}

		#endregion

		#region Query Methods

		/// <summary>
		/// Check that the query has changed
		/// </summary>
		/// <returns></returns>
		public bool PopulateQuery()
		{
			try
			{
				if (this.Data.CurrentQuery == null)
				{
					Log.Error("Failed to create query for the current session");
					return false;
				}

				ISubject[] subjects = this.Data.CurrentQuery.SubjectGroup.Subjects.ToArray();
				IItem uidItem = subjects.SelectMany(s => s.Items.Where(i => i.SchemaType == SchemaType.UID)).FirstOrDefault();
				if (uidItem == null)
				{
					Log.Error("Failed to find UID item");
					return false;
				}

				// Create the UID condition
				ICondition uidCondition = Data.CurrentQuery.CreateCondition();
				// A single inclusive Equal condition lists every basket UID in basket order. An
				// empty basket gives a condition with no criteria.
				uidCondition.IsExclude = false;
				uidCondition.OperatorType = OperatorType.Equals;

				foreach(VersionItem item in this.SelectedVehicles)
				{
					uidCondition.Criteria.Add(item.UID.ToString());
				}

				// check if there are any vehicles that bypassed by user if find delete from UserDefVehiclesSuquence
				if(this.QueryResultForBasket != null)
				{
					// Recreated on every call. It holds the versions that were loaded into the
					// basket from the earlier query and have since been removed by the user.
					this.Data.VehiclesToDelete = new List<IVehicle>();
                    foreach (IVehicle v in this.QueryResultForBasket.Vehicles)
					{
						VersionItem vers = new VersionItem(v);
                        if (this.SelectedVehicles.Where(x => x.UID == v.UID).Count() == 0)
						{
							this.Data.VehiclesToDelete.Add(v); // No point removing later in ChooseVehicle.xaml.cs just add to the lsit here - we'll just iterate through one list
						}
					}
				}

				// remove old conditions
				this.Data.CurrentQuery.Conditions.Clear();
				// The previous conditions are cleared first, so the UID condition is the only one
				// on the query.
				this.Data.CurrentQuery.Conditions.Add(uidItem, uidCondition);
				Data.IsChooseByMakeModel = true; //  flag up that we've changed the queryType
				this.Data.VersionItems = this.GetVersionItems();
				return true;
			}
			catch(Exception ex)
			{
				Log.Error("Failed to populate the query", ex);
				return false;
			}
		}

        ~ChooseVehicleViewModel()
        {
        }

		/// <summary>
		/// Gets an array of all the grid data column headers in the grid layout
		/// </summary>
		/// <returns>Returns the array of column names, else null on fail</returns>
		private string[] GetVersionItems()
		{
			try
			{
				// Turns mapping names back into schema ids, e.g. "Data[57]" gives "57". Columns
				// not mapped into Data are left out.
				string[] columnNames = this.ColumnCollection.Where(c => c.MappingName.StartsWith("Data[")).Select(c => c.MappingName.Replace("Data[", "").Trim(new char[] { ']' })).ToArray();
				return columnNames;
			}
			catch (Exception e)
			{
				Log.Error("Failed to get version items", e);
				// Returns null, not an empty array, on failure.
				return null;
			}
		}

		/// <summary>
		/// Creates the data template for the benchmark column
		/// </summary>
		/// <returns>Returns the data template</returns>
		private DataTemplate CreateBenchmarkTemplate()
		{
			StringReader strReader = new StringReader(@"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
            <Viewbox Height=""16"" Width=""16""> 
                <Image Height=""16"" Width=""16"" Source=""/EVVOTIA.V5.Core.UI;component/Images/selectbenchmark.png"" Visibility=""{Binding IsBenchmark, Converter={StaticResource BooleanToVisibilityConverter}}""/> 
            </Viewbox>
            </DataTemplate>");

			XmlReader xmlReader = XmlReader.Create(strReader);
			return XamlReader.Load(xmlReader) as DataTemplate;
		}

		/// <summary>
		/// Clears the selection binding "Vehicles" and clear grid columns
		/// </summary>
		private void ClearFilters()
		{
			// remove the items from the grid
			if (filterDictionary != null && this._dataGrid != null)
			{
				// resetFilters is true only while the filters are being cleared; see
				// OnFilterChangedCommand.
				this.resetFilters = true;
				foreach (var filter in filterDictionary)
				{
					_dataGrid.ClearFilter(filter.Key);
				}
				this.resetFilters = false;
			}
		}

		/// <summary>
		/// Resets the filters after the clearing of the collection and repopulating it
		/// </summary>
		private void ResetFilters()
		{
			// reset the filters on the grid
			if (filterDictionary != null && this._dataGrid != null && this._dataGrid.View != null)
			{ 
				foreach (var filter in filterDictionary)
				{
					foreach (var filterValue in filter.Value)
					{
						// Saved predicates go back onto the same columns by mapping name;
						// RefreshFilter then applies them to the view.
						this._dataGrid.Columns[filter.Key].FilterPredicates.Add(filterValue);
					}
				}

				_dataGrid.View.RefreshFilter(false);
			}
		}

		/// <summary>
		/// Populates the static representation of the data for grid filtering and populates the selectable models for vehicles as well as the vehicles in the basket
		/// </summary>
		/// <param name="vehicleResults">The vehicle set of data to populate</param>
		/// <param name="countryCode">The country code, used for model selection in the model list</param>
		/// <param name="makeID">the make id, used for modelis selection in the model list</param>
		/// <param name="modelID">the model id, used for modelis selection in the model list</param>
		/// <param name="onlyBasket">if true, will not populate the "Vehicles collection (CKS-23406 fix)	</param>
		private void PopulateVehicleAndBasketVehicleData(IEnumerable<IVehicle> vehicleResults, string countryCode, string makeID, string modelID, bool onlyBasket, int benchMarkVUID) // CKS-28220
		{
			// The first version of this batch becomes SelectedVehicle afterwards so the list
			// scrolls to it. With no vehicles it becomes null.
			VersionItem firstVersion = null;

			// iterate through the results and put them into the dictionary items
			foreach (IVehicle vehicle in vehicleResults)
			{
				VersionItem versionItem;

				// only populate the version item with country/make/model data if we don't want to add it simply to the basket
				if (!onlyBasket)
				{
					// Country, make and model are attached only for the available list; the model
					// deselect handler removes rows by these three values.
					versionItem = new VersionItem(countryCode, makeID, modelID, vehicle);
				}
				else
				{
					versionItem = new VersionItem(vehicle);
				}


				// if we have no columns then populate the column list first
				if (this.ColumnCollection.Count == 0)
				{
					foreach (IValue n in vehicle.SchemaValues)
					{
						this.ColumnCollection.Add(CreateColumn(n.SchemaElement));
						this.ColumnBasketCollection.Add(CreateColumn(n.SchemaElement, false));
					}
				}

				// give it a default vehicle in the basket
				if (firstVersion == null)
				{
					firstVersion = versionItem;
				}

				// add the item to the dictionary of values
				foreach (IValue value in vehicle.SchemaValues)
				{
					if (value.SchemaElement is IItem || value.SchemaElement is IAttribute)
					{
						object valueFound = null;

						switch (value.SchemaElement.DataType)
						{
							case DataType.Long:
								// If the the value has multiple values then use the key:values row else just display the value
								if (value.GetValueCount() > 1)
								{
									valueFound = GetKeyAttributeValues(value);
								}
								else
								{
									valueFound = value.GetValue<int>(0);
								}

								break;
							case DataType.Float:

								// If the value has multiple values then use the key:values row else just display the value
								if (value.GetValueCount() > 1)
								{
									valueFound = GetKeyAttributeValues(value);
								}
								else
								{
									valueFound = value.GetValue<float>(0);
								}

								break;
							case DataType.Date:
								if (value.GetValueCount() > 1)
								{
									valueFound = GetKeyAttributeValues(value);
								}
								else
								{
									DateTime? temp = value.GetValue<DateTime>(0);
									valueFound = temp;
								}

								break;
							default:
								// The availability column shows the item's Availability instead of
								// the schema value.
								if (value.SchemaElement.Id == AvailabilitySchemaElementId)
								{
									valueFound = versionItem.Availability;
								}
								else
								{
									// Other values are stored only when tagged; the rest stay null
									// and show as empty cells.
									if (value.GetValueState(0) == ValueDataState.Tagged)
									{
										if (value.GetValueCount() > 1)
										{
											valueFound = GetKeyAttributeValues(value);
										}
										else
										{
											valueFound = value.GetValue().ToString();
										}
									}
								}

								break;
						}

						// Keyed by the schema id as text, so the "Data[id]" mapping names from
						// CreateColumn bind to these values.
						versionItem.Data.Add(value.SchemaElement.Id.ToString(), valueFound);
					}
				}

				// add into the global version collection

				if (!onlyBasket)
				{
					this.Vehicles.Add(versionItem);
				}
				else if (!this.SelectedVehicles.Any(sv => sv.UID == versionItem.UID)) // CKS-29926 - Avoid dupliucate versions in basket)
				{
					// CKS-28220 benchmark has to be re-highlighted.
					if (versionItem.UID == benchMarkVUID)
					{
						// The benchmark goes through BenchmarkVehicle with benchmarkViaButton off,
						// so IsBenchmark is not toggled back. The item is not in the basket yet,
						// so IndexOf returns -1 and BenchmarkVehicle inserts it at index 0. That
						// is why the else branch does not add it as well. The flag is set back
						// afterwards for the button path.
						versionItem.IsBenchmark = true;
						this.SelectedVersion = versionItem;
						benchmarkViaButton = false;
						this.BenchmarkVehicle();
						benchmarkViaButton = true;
					}
					else
					{
						this.SelectedVehicles.Add(new VersionItem(versionItem));
					}
				}
			}

			// SelectedVehicles is raised only when the basket was filled.
			if (onlyBasket)
			{
				base.OnPropertyChanged("SelectedVehicles");
			}
			base.OnPropertyChanged("Vehicles");

			// select the item in the list and scroll to it
			this.SelectedVehicle = firstVersion;
		}
		#endregion

		#region Column Values

		/// <summary>
		/// This deals with getting the correct list of values for a column 
		/// </summary>
		/// <returns>Returns the common set of values</returns>
		private string GetKeyAttributeValues(IValue item)
		{
			string returnValue = string.Empty;
			var xAllKeys = new ObservableCollection<object>(item.GetValues());
			//Select all multi key attr
			foreach (object key in xAllKeys)
			{
				string keyColumn = string.Empty;

				switch (item.SchemaElement.DataType)
				{
					case DataType.Long:
						if (key == null)
						{
							keyColumn = " ";
						}
						else
						{
							// The "F" format pads to the schema precision, e.g. 5 at precision 2
							// gives "5.00".
							string decimalPrecessionval = "F" + item.SchemaElement.Precision.ToString();
							int intKey = (int)key;
							keyColumn = intKey.ToString(decimalPrecessionval);
						}

						break;
					case DataType.Float:
						if (key == null)
						{
							keyColumn = " ";
						}
						else
						{
							string decimalPrecessionvalFloat = "F" + item.SchemaElement.Precision.ToString().ToString();
							float floatKey = (float)key;
							keyColumn = floatKey.ToString(decimalPrecessionvalFloat);
						}

						break;
					case DataType.Date:
						if (key == null)
						{
							keyColumn = " ";
						}
						else
						{
							var dateKey = (DateTime)key;
							// "d" is the current culture's short date.
							keyColumn = dateKey.ToString("d");
						}

						break;
					case DataType.String:
						if (key == null)
						{
							keyColumn = " ";
						}
						else
						{
							keyColumn = key.ToString();
						}

						break;
				}

				// Values are joined with ":" and a null value becomes a space, so positions stay
				// aligned. For example, 120, null and 150 at precision 0 give "120: :150".
				if (string.IsNullOrEmpty(returnValue))
				{
					returnValue = keyColumn;
				}
				else
				{
					returnValue = returnValue + ":" + keyColumn;
				}
			}

			return returnValue;
		}

		#endregion

		#region Dynamic Column Creation

		/// <summary>
		/// This deals with creating a dynamic grid column
		/// </summary>
		/// <param name="element">The item/attribute/property that the column represents</param>
		/// <returns>Returns the correct grid column</returns>
		private GridColumn CreateColumn(ISchemaElement element, bool allowFiltering = true)
		{
			// Binds to the VersionItem.Data entry keyed by this element's id, as filled in
			// PopulateVehicleAndBasketVehicleData.
			string mappingName = string.Format("Data[{0}]", element.Id);
			string toolTip = string.Empty;

			// tooltip format the description with the parent description if an item
			if ((element.Parent as IItem) != null)
			{
				// For an item, the parent's description is put before its own in the tooltip.
				toolTip = element.Parent.Description + " " + element.Description;
			}
			else
			{
				toolTip = element.Description;
			}

			// create the tooltip for the column header
			var toolTipTemplateHeaders = CreateToolTipDataTemplate(toolTip);
			GridColumn column = null;
			// Availability is always a string column with a translated header, whatever its schema
			// type.
			if (element.Id == AvailabilitySchemaElementId)
			{
				column = new GridTextColumn
				{
					HeaderText = LanguageManager.GetLanguageString("KeyUdvavailability"),
					MappingName = mappingName,
					ColumnMemberType = typeof(string),
					AllowEditing = false,
					AllowFiltering = allowFiltering,
					UseBindingValue = true,
					FilterBehavior = FilterBehavior.StringTyped,
					ShowToolTip = true,
					ShowHeaderToolTip = true,
					HeaderToolTipTemplate = toolTipTemplateHeaders
				};
			}
			else
			{
				if (element.DataType == DataType.Date)
				{
					column = new GridDateTimeColumn()
					{
						HeaderText = element.AbbreviatedDescription,
						MappingName = mappingName,
						ShowHeaderToolTip = true,
						ColumnMemberType = element.Type,
						ShowToolTip = true,
						AllowFiltering = allowFiltering,
						UseBindingValue = true,
						FilterBehavior = FilterBehavior.StringTyped,
						HeaderToolTipTemplate = toolTipTemplateHeaders,
						Pattern = DateTimePattern.ShortDate,
						TextAlignment = TextAlignment.Center
					};
				}
				else
				{
					column = new GridTextColumn()
					{
						HeaderText = element.AbbreviatedDescription,
						MappingName = mappingName,
						ShowHeaderToolTip = true,
						ColumnMemberType = element.Type,
						ShowToolTip = true,
						AllowFiltering = allowFiltering,
						UseBindingValue = true,
						FilterBehavior = FilterBehavior.StringTyped,
						HeaderToolTipTemplate = toolTipTemplateHeaders
					};

					// format the column data according to the data type
					if (element.DataType == DataType.Float)
					{
						// The N format uses the schema precision, e.g. 1234.5 at precision 2 shows
						// "1,234.50" in an English culture.
						column.DisplayBinding = new Binding
						{
							Path = new PropertyPath(mappingName),
							StringFormat = string.Concat("{0:N", element.Precision, "}")
						};
						column.TextAlignment = TextAlignment.Center;
					}
					else if (element.DataType == DataType.Long)
					{
						column.TextAlignment = TextAlignment.Center;
					}
				}
			}

			return column;
		}

		/// <summary>
		/// Creates the data template for the grid header to show the tooltips
		/// </summary>
		/// <param name="ToolTip">The tooltip to be displayed</param>
		/// <returns>Returns the data template</returns>
		private DataTemplate CreateToolTipDataTemplate(string ToolTip)
		{
			// The text is HTML-encoded because it lands in a XAML attribute. A quote, < or & in a
			// description would otherwise break XamlReader.Load.
			StringReader strReader = new StringReader(@"<DataTemplate
            xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""> 
            <TextBlock Text=""" + HttpUtility.HtmlEncode(ToolTip) + @"""/>
            </DataTemplate>");

			XmlReader xmlReader = XmlReader.Create(strReader);
			return XamlReader.Load(xmlReader) as DataTemplate;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the grid layout and values to be displayed for the "Choose a basket of vehicles" list
		/// </summary>
		public BindingList<VersionItem> Vehicles { get; private set; }

		/// <summary>
		/// Gets the grid layout and values to be displayed in the basket, for the vehicles that have been selelected
		/// </summary>
		public BindingList<VersionItem> SelectedVehicles { get; private set; }

		/// <summary>
		/// Gets a list of columns to dynamically build the basket header of vehilces to be selected in the "Choose a basket of vehicles" list
		/// </summary>
		public ObservableCollection<GridColumn> ColumnCollection { get; private set; }

		/// <summary>
		/// Gets a list of columns to dynamically build the basket header of vehilces that have been selelected
		/// </summary>
		public ObservableCollection<GridColumn> ColumnBasketCollection { get; private set; }

		/// <summary>
		/// Holds the selected version items in the choose a basket of vehicles list
		/// </summary>
		public ObservableCollection<object> SelectedVersions
		{
			get { return _selectedVersions; }
			set
			{
				_selectedVersions = value;
				base.OnPropertyChanged("SelectedVersions");
			}
		}

		/// <summary>
		/// Gets and sets the currently selected vehicle version in the left hand list
		/// </summary>
		public VersionItem SelectedVersion
		{
			get { return this._selectedVersion; }
			set
			{
				if (value != this._selectedVersion)
				{
					this._selectedVersion = value;
					base.OnPropertyChanged("SelectedVersion");
				}
			}
		}

		/// <summary>
		/// Gets and sets the currently selected vehicle from the basket for scrolling purposes only
		/// </summary>
		public VersionItem SelectedVehicle
		{
			get { return this._selectedVehicle; }
			set
			{
				if (value != this._selectedVehicle)
				{
					this._selectedVehicle = value;
					base.OnPropertyChanged("SelectedVehicle");
				}
			}
		}

		/// <summary>
		/// Gets and sets the shared data - to avoid messy child model access in the view
		/// </summary>
		public QuerySharedData Data { get; private set; }


		public string LastUpdateDate
		{
			get
			{
				DateTime? lastUpdate = this.Data.SelectedDatabase.GetLastUpdateDate();
				if (!lastUpdate.HasValue)
				{
					// A database without a date shows the translated unknown text.
					return LanguageManager.GetLanguageString("KeyUnknown");
				}
                return  lastUpdate.Value.ToShortDateString();
			}
		}

		/// <summary>
		/// Gets the display name of the current page
		/// </summary>
		public override string DisplayName
		{
			get { return LanguageManager.GetLanguageString("KeyChooseabasketofvehicles"); }
		}

		/// <summary>
		/// Gets the current database status
		/// </summary>
		public override string DatabaseStatus
		{
			get
			{
				return DatabaseTypeToTranslatedTextConverter.Translate(this.Data.SelectedDatabase.Type.ToString()) + " " + CountryEVVOTIACodeToTranslatedNameConverter.Translate(this.Data.SelectedDatabase.Country.EvvotiaCode) + " (" + this.Data.SelectedSubjectGroup.Value.Value + ")" + "     " + LanguageManager.GetLanguageString("KeyDateOfData") + " : " + (this.Data.SelectedDatabase.GetLastUpdateDate()?.ToString() ?? LanguageManager.GetLanguageString("KeyUnknown"));
			}
		}

		/// <summary>
		/// Gets the colour of the date of details in the toolbar - red if out of date
		/// </summary>
		public string DatabaseStatusColour
		{
			get
			{
				// Red once the data is more than DatabaseOutOfDateDays old. With 43 days, an
				// update 43.5 days ago is red and one exactly 43 days ago is black. An unknown
				// last-update date stays black.
				return (DateTime.Now - this.Data.SelectedDatabase.GetLastUpdateDate())?.TotalDays > this.DatabaseOutOfDateDays ? "Red" : "Black";
			}
		}

		/// <summary>
		/// Returns the data out of data message if updated date is more than the configured number of days
		/// </summary>
		public string DatabaseStatusTooltip
		{
			get
			{
				// Returns null, so no tooltip is shown, while the data is within the limit.
				if ((DateTime.Now - this.Data.SelectedDatabase.GetLastUpdateDate())?.TotalDays > this.DatabaseOutOfDateDays)
				{
					object[] args = new object[] { DatabaseTypeToTranslatedTextConverter.Translate(this.Data.SelectedDatabase.Type.ToString()) + " " + CountryEVVOTIACodeToTranslatedNameConverter.Translate(this.Data.SelectedDatabase.Country.EvvotiaCode), this.DatabaseOutOfDateDays.ToString() };
					return string.Format(LanguageManager.GetLanguageString("KeyDatabaseOutOfDate"), args);
				}

				return null;
			}
		}

		/// <summary>
		/// Gets a list of countries
		/// </summary>
		public IEnumerable<string> Countries
		{
			get
			{
				if (this.Data != null && this.Data.CurrentSession != null)
				{
					// Sorted by translated country name, but the codes are returned.
					return this.Data.CurrentSession.GetCountries().OrderBy(s => CountryEVVOTIACodeToTranslatedNameConverter.Translate(s.EvvotiaCode)).Select(s => s.EvvotiaCode);
				}

				return null;
			}
		}

		/// <summary>
		/// Gets or sets the selected country
		/// </summary>
		public string SelectedCountry
		{
			get { return _selectedCountry; }
			set
			{
				// Only a change of country reloads the makes.
				if( value != _selectedCountry )
				{
					_selectedCountry = value;
					this.OnPropertyChanged( "SelectedCountry" );
					this.GetModelAndMakes( this._selectedCountry );
				}
			}
		}

		/// <summary>
		/// Gets or sets the selected country
		/// </summary>
		private string _selectedCountry;

		/// <summary>
		/// Gets and sets the flag to determine if the options and incentives collection form the available data should be added to the currently selected vehicle configuration
		/// </summary>
		public bool IncludeOptionsIncentives
		{
			get
			{
				return this.Data.IncludeOptionsIncentives;
			}

			set
			{
				if (this.Data.IncludeOptionsIncentives != value)
				{
					this.Data.IncludeOptionsIncentives = value;
					this.OnPropertyChanged("IncludeOptionsIncentives");
				}
			}
		}

		/// <summary>
		/// Gets and sets the flag to determine if the user defined collection from the available data should be added to the currently selected vehicle configuration
		/// </summary>
		public bool IncludeUserDefinedVehicles
		{
			get
			{
				return this.Data.IncludeUserDefinedVehicles;
			}

			set
			{
				if (this.Data.IncludeUserDefinedVehicles != value)
				{
					this.Data.IncludeUserDefinedVehicles = value;
					this.OnPropertyChanged("IncludeUserDefinedVehicles");
				}
			}
		}

		/// <summary>
		/// Gets and sets the flag to determine if the ougoing vehicles collection from the available data should be added to the currently selected vehicle configuration
		/// </summary>
		public bool IncludeOutgoingVehicles
		{
			get
			{
				return this.Data.IncludeOutgoingVehicles;
			}

			set
			{
				if (this.Data.IncludeOutgoingVehicles != value)
				{
					this.Data.IncludeOutgoingVehicles = value;
					this.OnPropertyChanged("IncludeOutgoingVehicles");
				}
			}
		}

		/// <summary>
		/// Gets and sets the flag to determine if the advanced data collection from the available data should be added to the currently selected vehicle configuration
		/// </summary>
		public bool IncludeAdvancedVehicles
		{
			get
			{
				return this.Data.IncludeAdvancedVehicles;
			}

			set
			{
				if (this.Data.IncludeAdvancedVehicles != value)
				{
					this.Data.IncludeAdvancedVehicles = value;
					this.OnPropertyChanged("IncludeAdvancedVehicles");
				}
			}
		}


		/// <summary>
		/// Gets and sets the flag to determine if the embargo data collection from the available data should be added to the currently selected vehicle configuration
		/// </summary>
		public bool IncludeEmbargoVehicles
		{
			get
			{
				return this.Data.IncludeEmbargoVehicles;
			}

			set
			{
				if (this.Data.IncludeEmbargoVehicles != value)
				{
					this.Data.IncludeEmbargoVehicles = value;
					this.OnPropertyChanged("IncludeEmbargoVehicles");
				}
			}
		}

		/// <summary>
		/// Gets and sets the flag to determine if the previous model year should be retrieved
		/// </summary>
		public bool RetrievePreviousModelYear
		{
			get
			{
				return this.Data.RetrievePreviousModelYear;
			}

			set
			{
				if (this.Data.RetrievePreviousModelYear != value)
				{
					this.Data.RetrievePreviousModelYear = value;
					this.OnPropertyChanged("RetrievePreviousModelYear");
				}
			}
		}
		#endregion

		#region queryable properties

		/// <summary>
		/// Gets and sets the add a vehicle version ommand, used to add vehicle versions from the left to the right panel
		/// </summary>
		public RelayCommand<object> AddVehicleCommand { get; set; }

		/// <summary>
		/// Gets and sets the remove a vehicle version from the basket collection
		/// </summary>
		public RelayCommand<object> RemoveVehicleCommand { get; set; }

		/// <summary>
		/// Gets and sets the clear all command, used to clear all vehicles selected and current in the right panel
		/// </summary>
		public RelayCommand<object> ClearAllCommand { get; private set; }

		/// <summary>
		/// Gets and sets the move top command, which will mnove the selected vehilces to the top of the basket collection
		/// </summary>
		public RelayCommand MoveTopCommand { get; private set; }

		/// <summary>
		/// Gets and sets the move up command, which will mnove the selected vehilces up 1 spot in the basket collection
		/// </summary>
		public RelayCommand MoveUpCommand { get; private set; }

		/// <summary>
		/// Gets and sets the move down command, which will mnove the selected vehilces down 1 spot in the basket collection
		/// </summary>
		public RelayCommand MoveDownCommand { get; private set; }

		/// <summary>
		/// Gets and sets the move bottom command, which will mnove the selected vehilces to the bottom of the basket collection
		/// </summary>
		public RelayCommand MoveBottomCommand { get; private set; }

		/// <summary>
		/// Gets and sets the benchmark vehicle command. Used to mark a selected vehicle as benchmark
		/// </summary>
		public RelayCommand BenchmarkVehicleCommand { get; private set; }


		/// <summary>
		/// Gets and sets the loaded choose vehicle command, used to bind visibility to check if chooice has been made, to progress to next step
		/// </summary>
		public RelayCommand LoadedChooseVehicle { get; private set; }


		public DelegateCommand ModelDoubleClick { get; private set; }

		public DelegateCommand FilterChangedCommand { get; private set; }

		#endregion

		#region new basket

		/// <summary>
		/// Get the models and makes available in a country
		/// </summary>
		/// <param name="countryCode">The code representing the desired country</param>
		/// <returns>Returns true if succesfull in populating all the data, else false</returns>
		private bool GetModelAndMakes(string countryCode)
		{
			try
			{
				// clear the previous set of data
				this._makes.Clear();

				// get the makes    
				IDictionary<string, string> makes = this.Data.CurrentSession.GetMakesForCountry(countryCode);
				foreach (KeyValuePair<string, string> pair in makes)
				{
					// Makes come as code-to-name pairs, and models are then requested by the make
					// code.
					MakeItem makeItem = new MakeItem() { Name = pair.Value, Id = pair.Key };
					this._makes.Add(makeItem);

					// get the model    
					IDictionary<int, string> models = this.Data.CurrentSession.GetModelsForMake(countryCode, pair.Key);
					foreach (KeyValuePair<int, string> pairModel in models)
					{
						makeItem.Models.Add(new ModelItemEx() { Name = pairModel.Value, Id = pairModel.Key.ToString(), MakeId = pair.Key, Make = pair.Value, CountryEvvotiaCode = countryCode });
					}
				}

				return true;
			}
			catch (Exception e)
			{
				{
					Log.Error("Failed to get Make&Makes for " + countryCode, e);
				}

				{
					return false;
				}
			}
		}

		/// <summary>
		/// Gets and sets the backing value of the MakesModels collection
		/// </summary>
		public BindingList<MakeItem> Makes
		{
			get { return this._makes; }
			set { this._makes = value; this.OnPropertyChanged("Makes"); }
		}

		/// <summary>
		/// The model view source of the makes and models
		/// </summary>
		private BindingList<MakeItem> _makes = new BindingList<MakeItem>();

		/// <summary>
		/// a list of country selections
		/// </summary>
		public ObservableCollection<CountryItem> CountryItems
		{
			get
			{
				// Reading this property has side effects. When the session's database differs from
				// the one last seen, the available list is emptied, the basket is emptied too for
				// a DeleteVehicle dialog, and the country tree is rebuilt.
				if( this.Data.CurrentSession.Database != _database )
				{
					_database = this.Data.CurrentSession.Database;

					Vehicles.Clear();

					if ( Data.DialogType == QueryDialogType.DeleteVehicle )
					{
						// Removes from the end so the remaining indexes stay valid during removal.
						for (int i = SelectedVehicles.Count() - 1; i >= 0; i--)
						{
							SelectedVehicles.Remove(SelectedVehicles[i]);
						}
					}
					_countryItems = null;
				}

				if (_countryItems != null)
					return _countryItems;

				if (this.Countries != null)
				{
					UtiHelper.UiServices.SetBusyState();

					this._countryItems = new ObservableCollection<CountryItem>();
					foreach (string countryCode in this.Countries)
					{
						CountryItem item = new CountryItem() { EvvotiaCode = countryCode };
						this._countryItems.Add(item);

						IDictionary<string, string> makes = this.Data.CurrentSession.GetMakesForCountry(countryCode);
						foreach (KeyValuePair<string, string> pair in makes)
						{
							MakeItem makeItem = new MakeItem() { Name = pair.Value, Id = pair.Key };
							item.Makes.Add(makeItem);
						}
					}
					// With a single country its models are loaded up front and its node opened.
					if (_countryItems.Count == 1)
					{
						AddModels(_countryItems.First());
						_countryItems.First().IsExpanded = true;
					}
					return _countryItems;
				}
				return null;
			}
		}

		// make sure all modles are in memory - used for dupliicate specs
		public void AddModels(CountryItem countryItem)
		{
			foreach (MakeItem makeItem in countryItem.Makes)
			{
				// Only makes without models are loaded, so calling this again does not duplicate
				// models.
				if (makeItem.Models.Count() == 0)
				{
					IDictionary<int, string> models = this.Data.CurrentSession.GetModelsForMake(countryItem.EvvotiaCode, makeItem.Id);
					foreach (KeyValuePair<int, string> pairModel in models)
					{
						makeItem.Models.Add(new ModelItemEx() { Name = pairModel.Value, Id = pairModel.Key.ToString(), MakeId = makeItem.Id, Make = makeItem.Name, CountryEvvotiaCode = countryItem.EvvotiaCode });
					}
				}
			}
			OnPropertyChanged("CountryItems");
		}

		/// <summary>
		/// Gets the list of properties to search against.
		/// </summary>
		public IList<string> CountryItemsPropertiesToSearch
		{
			get
			{
				return new List<string>() { "Name" };
			}
		}

		/// <summary>
		/// The model view source of the countries and sub models
		/// </summary>
		private ObservableCollection<CountryItem> _countryItems = null;

		/// <summary>
		/// The current database being read establishes change of database needing a rebuild of this model
		/// </summary>
		private IDatabase _database = null;

		#endregion

		/// <summary>
		/// Checks if the selected item on this page can be valid
		/// </summary>
		/// <returns>Returns true if there is one or more vehicle in the basket, else false</returns>
		public override bool IsValid()
		{
			// The wizard can go on only with at least one vehicle in the basket.
			return (SelectedVehicles != null && SelectedVehicles.Count > 0);
		}

		/// <summary>
		/// Checks if the current page has single selection
		/// </summary>
		/// <returns></returns>
		public override bool IsSingleSelection()
		{
			return false;
		}

		#region IDisposable members

		/// <summary>
		/// Dispose the instance of this class and its reference to the model item events
		/// </summary>
		public void Dispose()
		{
			// Mirrors the subscription made in the constructor.
			EVVOTIA.V5.Core.UI.ModelItemEx.ModelSelectionChanges -= ModelItem_ModelSelectionChanges;
		}

		#endregion

		/// <summary>
		/// Handles the list changes to adjust the selected vehicles and flag up them up to ensure consistency in this controller layer
		/// </summary>
		/// <param name="sender">the sender of the model changes</param>
		/// <param name="e">the changed event arguments</param>
		private void ModelItem_ModelSelectionChanges(object sender, ModelItemEventArgs e)
		{
			// only update the vehicle list if we are already attached to a session
			if (this.Data.CurrentSession != null)
			{
				//  model is getting set to available
				//  need to add vehicle tothe top of the Vehicles collection
				if (e.IsSelected)
				{
					try
					{
						UtiHelper.UiServices.SetBusyState();
						Log.InfoFormat("Getting Versions For Model {0} {1} {2}...", e.CountryEvvotiaCode, e.MakeId, e.ModelId);
						IEnumerable<IVehicle> vehicles = this.Data.CurrentSession.GetVersionsForModel(e.CountryEvvotiaCode, e.MakeId, e.ModelId).Vehicles;
                        Log.InfoFormat("Retrieved {0} Versions ", vehicles.Count());
						// Filters are cleared before the list is repopulated and re-applied
						// afterwards from the set saved in OnFilterChangedCommand. The
						// repopulation has to run between these two calls.
						this.ClearFilters();
						// 0 is passed as the benchmark UID because it is only read when filling
						// the basket.
						this.PopulateVehicleAndBasketVehicleData(vehicles, e.CountryEvvotiaCode, e.MakeId, e.ModelId, false, 0); // CKS-28220
						this.ResetFilters();	
						Log.Info("List populated");
					}
					catch (Exception ex)
					{
						Log.Error("Failed to load version vehicles", ex);
						StylesManager.ShowNotification<Window>(null, 54);
					}
				}
				//  Model is being set to unavailable, need to remove vehilces in the Vehicles collection
				else
				{
					// Storing the current versions
					var vehicleVersions = this.Vehicles.Where(v => v.CountryEvvotiaCode == e.CountryEvvotiaCode && v.Make == e.MakeId && v.Model == e.ModelId).ToList();

					// preserve the currently selected item if it wont be removed
					VersionItem curVersion = null;
					// Removing rows can leave SelectedVehicle on a removed item. It is kept only
					// if still present, otherwise the first remaining row is chosen, or null when
					// the list is empty.
					if (SelectedVehicle != null)
					{
						curVersion = SelectedVehicle;
					}

					// Removing the vehicles
					foreach (VersionItem item in vehicleVersions)
					{
						this.Vehicles.Remove(item);
					}

					// refresh the grid and ensure that the selection is unaffected
					base.OnPropertyChanged("Vehicles");
					this.ClearFilters();

					// if we have vehicles left then reset the select item
                    if ((Vehicles != null))
					{
						// force xaml value to be reset, even if we've selected the same value
						this.SelectedVehicle = null;
						// Set to null and raised first, so the view applies the selection again
						// even when the same item is chosen.
						base.OnPropertyChanged("SelectedVehicle");

                        // previously selected version may no longer be in Vehicles collection - so reselect first valid
						if ((curVersion != null) && (Vehicles.Contains(curVersion)))
						{
							this.SelectedVehicle = curVersion;
						}
						else
						{
							this.SelectedVehicle = this.Vehicles.FirstOrDefault();
						}

						base.OnPropertyChanged("SelectedVehicle");
					}

					this.ResetFilters();
				}
			}
		}
	}
}
