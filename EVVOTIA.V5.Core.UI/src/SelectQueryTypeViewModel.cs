/*
 * Wizard page where the user picks either a query type or a manager type, writing the choice into
 * the shared QuerySharedData for the other wizard pages. The two choices exclude each other:
 * giving one a value clears the other through its setter. The query-type and manager lists are
 * cached and adjusted on each read to match whether the selected database holds volumes. Status
 * text, colour and tooltip come from the selected database, and staleness is judged against a day
 * threshold read once from user settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;


namespace EVVOTIA.V5.Core.UI
{
	public class SelectQueryTypeViewModel : WizardPageViewModelBase
	{
		/// <summary>
		/// Age limit in days for the database's last update; the constructor passes 43 to the
		/// settings query as the default.
		/// </summary>
		private int DatabaseOutOfDateDays;

		public SelectQueryTypeViewModel(QuerySharedData data)
		{
			Data = data;
			// Starts the page with no manager chosen; the shared query type is left as it was.
			Data.SelectedManagerType = null;

			var provider = new EVVOTIASettingsProvider();
			DatabaseOutOfDateDays = provider.Query<int>(SourceSettings.User, "User", "DatabaseOutOfDateDays", 43);
		}

		public QuerySharedData Data { get; set; }

		public string LastUpdateDate
		{
			get
			{
				var updateDate = Data.SelectedDatabase.GetLastUpdateDate();

				if (!updateDate.HasValue)
					return LanguageManager.GetLanguageString("KeyUnknown");
				return updateDate.Value.ToShortDateString();
			}
		}

		public override string DisplayName
		{
			get { return LanguageManager.GetLanguageString("KeySelectQueryType"); }
		}

		public override string DatabaseStatus
		{
			get
			{
				return DatabaseTypeToTranslatedTextConverter.Translate(Data.SelectedDatabase.Type.ToString()) +
					" " + CountryEVVOTIACodeToTranslatedNameConverter.Translate(Data.SelectedDatabase.Country.EvvotiaCode) +
					" (" + Data.SelectedSubjectGroup.Value.Value + ")     " +
					LanguageManager.GetLanguageString("KeyDateOfData") + " : " + Data.SelectedDatabase.GetLastUpdateDate();
			}
		}
		public string DatabaseStatusColour
		{
			get 
			{ 
				// When GetLastUpdateDate returns null, the difference and TotalDays are null and
				// the comparison is false, so an unknown date shows Black. For example, an update
				// 50 days ago with a limit of 43 gives 50 > 43, so the colour is Red.
				if ((DateTime.Now - Data.SelectedDatabase.GetLastUpdateDate())?.TotalDays > DatabaseOutOfDateDays) 
					return "Red";
				return "Black"; 
			}
		}

		public string DatabaseStatusTooltip
		{
			get
			{
				// Same age test as the colour. The message is formatted with the translated
				// database description and the day limit; otherwise the tooltip is null.
				if ((DateTime.Now - Data.SelectedDatabase.GetLastUpdateDate())?.TotalDays > DatabaseOutOfDateDays)
					return string.Format(LanguageManager.GetLanguageString("KeyDatabaseOutOfDate"), DatabaseTypeToTranslatedTextConverter.Translate(Data.SelectedDatabase.Type.ToString()) + " " + CountryEVVOTIACodeToTranslatedNameConverter.Translate(Data.SelectedDatabase.Country.EvvotiaCode), DatabaseOutOfDateDays.ToString());
				return null;
			}
		}

		List<QueryTypeItem> _queryTypes;

		public IEnumerable<QueryTypeItem> QueryTypes
		{
			get
			{
				if (_queryTypes == null || _queryTypes[1].IsEnabled != Data.SelectedDatabase.IsVolumes)
				{
					_queryTypes = new List<QueryTypeItem>();
					_queryTypes.Add(new QueryTypeItem(QueryType.QueryByCondition, true));
					// Query by condition is always enabled; choosing by make and model is enabled
					// only when the database does not hold volumes.
					_queryTypes.Add(new QueryTypeItem(QueryType.ChooseByMakeModel, !Data.SelectedDatabase.IsVolumes));
				}
				else
				{
					// On the cached list, only the make/model item's enabled flag is updated, and
					// IfNotNull skips the update if that item is absent.
					_queryTypes.FirstOrDefault(t => t.Type == QueryType.ChooseByMakeModel).IfNotNull(t => t.IsEnabled = !Data.SelectedDatabase.IsVolumes);
				}
				return _queryTypes;
			}
		}

		public QueryType? SelectedQueryType
		{
			get { return Data.SelectedQueryType; }
			set
			{
				if (Data.SelectedQueryType != value)
				{
					Data.SelectedQueryType = value;
					OnPropertyChanged("SelectedQueryType");
					// Only a non-null value clears the manager. Setting the manager to null does
					// not clear back, so the two setters do not recurse endlessly.
					if (Data.SelectedQueryType.HasValue)
						SelectedManagerType = null;
				}
			}
		}

		List<ManagerType> _managers;

		public List<ManagerType> Managers
		{
			get
			{
				if (_managers == null)
				{
					_managers = new List<ManagerType>();
					// The value manager is offered only for non-volumes databases and is kept at
					// index 0. Later reads remove it or reinsert it at 0 when the database kind
					// changes, which is why RemoveAt(0) is used.
					if (!Data.SelectedDatabase.IsVolumes)
						_managers.Add(ManagerType.ValueManager);
					_managers.Add(ManagerType.CurrencyManager);
					_managers.Add(ManagerType.SegmentManager);					

				}
				else if (Data.SelectedDatabase.IsVolumes && _managers.Contains(ManagerType.ValueManager))
					_managers.RemoveAt(0);
				else if (!Data.SelectedDatabase.IsVolumes && !_managers.Contains(ManagerType.ValueManager))
					_managers.Insert(0, ManagerType.ValueManager);
				return _managers;
			}
		}

		public ManagerType? SelectedManagerType
		{
			get { return Data.SelectedManagerType; }
			set
			{
				if (Data.SelectedManagerType != value)
				{
					Data.SelectedManagerType = value;
					OnPropertyChanged("SelectedManagerType");
					if (Data.SelectedManagerType.HasValue)
					{
						SelectedQueryType = null;
					}
				}
			}
		}

		public override bool IsValid()
		{
			// The page can move on once either a query type or a manager type is selected.
			return SelectedQueryType.HasValue || SelectedManagerType.HasValue;
		}

		public override bool IsSingleSelection()
		{
			return false;
		}
	}
}
