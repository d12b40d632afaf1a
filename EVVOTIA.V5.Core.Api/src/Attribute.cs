/*
 * Attribute is a schema element built from a core wrapper item, with history periods loaded from
 * the core on first use. Reading CanApplyHistory or History fetches the history once per instance,
 * and copies share what was fetched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using AttributeInterface = EVVOTIA.V5.Core.Api.Interface.IAttribute;
using CoreWrapper = Evvotia_V5_Core_Api_CoreWrapper;

namespace EVVOTIA.V5.Core.Api
{
	/// <summary>
	/// Defines an attribute available from EVVOTIA.
	/// </summary>
    public class Attribute : SchemaElement, AttributeInterface
	{
		private IEnumerable<IHistoryValue> _history;

		public Attribute(Attribute other)
			: base(other)
		{
			Parent = other.Parent;
			// The copy gets the same history reference, so if the source has already loaded its
			// history, the copy does not call the core again.
			_history = other._history;
		}

		public Attribute()
		{
		}

		/// <summary>
		/// Internal only constructor used by EVVOTIA
		/// </summary>
		internal Attribute(CoreWrapper.CoreWrapperItem coreItem)
		{
			CoreId = coreItem.coreId;
			Id = coreItem.id;
			DataType = (DataType)coreItem.dataType;
            // check the coreItem schdatatype is in range
            if (!Enum.IsDefined(SchemaType.GetType(), coreItem.schemaDataType)) {
               // A schemaDataType outside the SchemaType enum becomes Unknown rather than being
               // cast to an undefined member.
               SchemaType = SchemaType.Unknown;
               
            }
            else
            {
                SchemaType = (SchemaType)coreItem.schemaDataType;
            }
            ConditionType = (ConditionType)coreItem.schemaDataConditionType;
			Code = coreItem.text;

            // For these three price types, both descriptions come from the same text that also
            // fills Code.
            if((SchemaType == SchemaType.GuidePrice) || (SchemaType == SchemaType.BasicPrice) || (SchemaType == SchemaType.HighPrice))
            {
                Description = coreItem.text;
                AbbreviatedDescription = coreItem.text;
            }
            else
            {
                Description = coreItem.fullDesc;
                AbbreviatedDescription = coreItem.abbrDesc;
            }
			
			Precision = coreItem.precision;
		}

		public override bool CanApplyHistory
		{
			get
			{
				// Count() runs the History getter, which calls the core the first time.
				return History.Count() > 0;
			}
		}

		public IEnumerable<IHistoryValue> History
		{
			get
			{
				if (_history == null)
				{
					// Get the history periods from EVVOTIA
					List<CoreWrapper.CoreWrapperHistory> evvotiaHistory = CoreWrapper.ItemCoreWrapper.GetAllowedHistoryPeriods(CoreId);

					// This query is deferred: the period list is fetched once, but each
					// enumeration creates new HistoryValue objects.
					_history = from x in evvotiaHistory
							   select (IHistoryValue)new HistoryValue(x.dateTime, (HistoryValueType)x.type, x.periodName);
				}

				return _history;
			}
		}
	}
}
