/*
 * Groups one location's attributes for display: a list schema for the attribute that can take an
 * instance, and element schemas for the other non-price attributes, all built at the same index.
 * Get builds a group from model attributes, and GetNew clones the first group in the manager's
 * LocationSchemas. DeleteCommand hands the group back to the manager for removal.
 */
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.Utility.Extensions;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Core.UI.UDV
{
	public class LocationSchemaViewModel : Notifier
	{
		private List<SchemaElementViewModel> _schemas;
		private List_SchemaViewModel _locationSchema;
		private ManagerViewModel _manager;

		public List<SchemaElementViewModel> Schemas { get { return _schemas; } }
		public List_SchemaViewModel LocationSchema { get { return _locationSchema; } }

		public DelegateCommand DeleteCommand { get; set; }

		private LocationSchemaViewModel()
		{
			DeleteCommand = new DelegateCommand(p => Delete());
		}

		public static LocationSchemaViewModel Get(IEnumerable<IAttributeValue> attributes, int index, ManagerViewModel manager)
		{
			var locationAttribute = attributes.FirstOrDefault(a => a.CanApplyInstance());
			// When no attribute can take an instance, no location group is built and the caller
			// gets null.
			if (locationAttribute == null) return null;

			// The as cast yields null if the factory returns a schema of another type.
			List_SchemaViewModel locationSchema = SchemaElementViewModel.Get(manager.AddMode, locationAttribute.Attribute, manager.GetValueFor(locationAttribute.Attribute), index) as List_SchemaViewModel;
			return new LocationSchemaViewModel
			{
				_manager = manager,
				_locationSchema = locationSchema,
				_schemas = new List<SchemaElementViewModel>(attributes.Where(attribute => !attribute.CanApplyInstance() && !attribute.Attribute.IsPrice())
					.Select(attribute => SchemaElementViewModel.Get(manager.AddMode, attribute.Attribute, manager.GetValueFor(attribute.Attribute), index)))
			};
		}

		public static LocationSchemaViewModel GetNew(ManagerViewModel manager)
		{
			LocationSchemaViewModel locationSchema = new LocationSchemaViewModel{_manager = manager};
			// Duplicate reads LocationSchemas[0], so the manager must already hold at least one
			// location group.
			locationSchema.Duplicate();

			// Only the element schemas are hidden here; the duplicated location list keeps its own
			// setting.
			locationSchema.Schemas.ForEach(s => s.ShowCurrentValue = false);

			return locationSchema;
		}

		internal void Delete()
		{
			_manager.DeleteLocation(this);
		}

		private void Duplicate()
		{
			_locationSchema = _manager.LocationSchemas[0]._locationSchema.Duplicate() as List_SchemaViewModel;
			_schemas = new List<SchemaElementViewModel>(_manager.LocationSchemas[0]._schemas.Select(item => item.Duplicate()));
		}
	}
}
