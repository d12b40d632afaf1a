/*
 * Wraps one vehicle held by the native core, which is addressed by Index and mirrored locally by a
 * list of item and attribute values, a long-header list and a lazily built option cache. Most
 * reads first call VehicleCoreWrapper.SelectVehicle(Index) so that later core calls act on this
 * vehicle. Missing values are created on demand by RetrieveValues and appended to the local list.
 * Operations that change the core (building or unbuilding options, saving, duplicating, reverting
 * to unbuilt or unedited data) end with Refresh, which reloads the local values and header,
 * re-binds item instances and re-maps cached options to core option states. Option building hands
 * the core a callback that resolves relationships and passes them to a caller-supplied warning
 * function.
 */
using EVVOTIA.V5.Core.Api.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Reflection;
using Evvotia_V5_Core_Api_CoreWrapper;

namespace EVVOTIA.V5.Core.Api
{
    /// <summary>
    /// Instances come only from the two internal constructors; Index, UID and Header are assigned
    /// afterwards by the creating code.
    /// </summary>
    public class Vehicle : EVVOTIA.V5.Core.Api.Interface.IVehicle
    {
        #region Private variables
        /// <summary>
        /// Logger for this type; here it is used only for the debug lines written while saving
        /// dirty items.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Local values known for this vehicle; each constructor replaces this initial list with
        /// the one it is given, and RetrieveValues appends to it, so the caller's list and this
        /// object share one list.
        /// </summary>
        private List<EVVOTIA.V5.Core.Api.Value> _values = new List<EVVOTIA.V5.Core.Api.Value>();
        /// <summary>
        /// Option cache; null means "not built yet". AddOption, DeleteOption and SaveVehicle set it
        /// back to null so the next GetOptions rebuilds it, and Refresh only re-maps option states
        /// while it is non-null.
        /// </summary>
        private IEnumerable<IOption> _options;
        /// <summary>
        /// Set only by the second constructor; when it is null and the cache is empty, GetOptions
        /// yields an empty sequence.
        /// </summary>
        private OptionBuilder _optionBuilder;
        /// <summary>
        /// Stored by BuildOption and UnbuildOption just before the core call and invoked from
        /// BuildWarningCallback while the core works; it stays set afterwards.
        /// </summary>
        private OptionBuildWarning _buildWarningFn;
        #endregion

        #region Private Ctor's
        /// <summary>
        /// With prebuilt options and no builder, once the cache is cleared by AddOption,
        /// DeleteOption or SaveVehicle, GetOptions returns an empty sequence.
        /// </summary>
        internal Vehicle(List<EVVOTIA.V5.Core.Api.Value> values, IEnumerable<IOption> options)
        {
            _values = values;
            _options = options;
        }
        /// <summary>
        /// Options are not built here; the builder runs on the first GetOptions call for the
        /// current Index.
        /// </summary>
        internal Vehicle(List<EVVOTIA.V5.Core.Api.Value> values, OptionBuilder optionBuilder)
        {
            _values = values;
            _optionBuilder = optionBuilder;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// True when the decimal text of UID is shorter than six characters: UID 12345 gives
        /// "12345" (length 5) and true, UID 123456 gives false. A minus sign counts as a character.
        /// </summary>
        public bool IsUDV
        {
            get
            {
                bool result = false;
                var duid = UID.ToString();
                // A common UDV DUID starts with zero
                if (duid.Length < 6)
                {
                    result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// Reads and writes go straight to the core by Index with no local copy, so the value
        /// always reflects the core's current state.
        /// </summary>
        public VehicleStatus Status
        {
            get
            {
                return (VehicleStatus)VehicleCoreWrapper.GetVehicleState(Index);
            }
            protected set
            {
                VehicleCoreWrapper.SetVehicleState(Index, (int)value);
            }
        }

        /// <summary>
        /// Core handle used by every wrapper call; Duplicate assigns it on the copy before calling
        /// Refresh, which depends on it.
        /// </summary>
        public int Index { get; protected internal set; }

        public int UID { get; protected internal set; }
        public int DataDate { get; protected internal set; }
        /// <summary>
        /// Selects the vehicle in the core first, then returns the internal Header list, which is
        /// null until the creating code assigns it.
        /// </summary>
        IEnumerable<IValue> IVehicle.Header
        {
            get
            {
                VehicleCoreWrapper.SelectVehicle(Index);
                return Header;
            }
        }

        /// <summary>
        /// Must be set before Refresh runs, because Refresh calls ForEach on it.
        /// </summary>
        internal List<Value> Header { get; set; }

        /// <summary>
        /// The filter is deferred over the live value list, so values added later by RetrieveValues
        /// show up on the next enumeration.
        /// </summary>
        public IEnumerable<IItemValue> Items
        {
            get
            {
                VehicleCoreWrapper.SelectVehicle(Index);
                return SchemaValues.OfType<IItemValue>();
            }
        }
        public IEnumerable<IAttributeValue> Attributes
        {
            get
            {
                VehicleCoreWrapper.SelectVehicle(Index);
                return SchemaValues.OfType<IAttributeValue>();
            }
        }
        /// <summary>
        /// Returns the live list itself, not a copy.
        /// </summary>
        public IEnumerable<EVVOTIA.V5.Core.Api.Interface.IValue> SchemaValues
        {
            get
            {
                VehicleCoreWrapper.SelectVehicle(Index);
                return _values;
            }
        }

        /// <summary>
        /// Returns the first local value whose schema element has this CoreId, or null when none is
        /// held locally.
        /// </summary>
        public IValue GetSchemaValue(int coreId)
        {
            VehicleCoreWrapper.SelectVehicle(Index);
            return _values.FirstOrDefault(x => (x.SchemaElement as SchemaElement).CoreId == coreId);
        }

        /// <summary>
        /// Reuses a held value for the attribute's CoreId, or builds a new AttributeValue refreshed
        /// from the core; the new value is not added to the list here, which is left to the caller.
        /// </summary>
        private AttributeValue GetSchemaValue(IAttribute attr)
        {
            AttributeValue result = null;
            var v = GetSchemaValue((attr as Attribute).CoreId);
            if (v == null)
            {
                result = new AttributeValue(attr as Attribute);
                result.RefreshValue();
            }
            else
            {
                result = v as AttributeValue;
            }
            return result;
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Dispatches on the element's runtime interface; an element that is neither an attribute
        /// nor an item yields null.
        /// </summary>
        public IValue RetrieveValues(EVVOTIA.V5.Core.Api.Interface.ISchemaElement schemaElement)
        {
            if (schemaElement is IAttribute)
                return RetrieveValues(schemaElement as IAttribute);
            if (schemaElement is IItem)
                return RetrieveValues(schemaElement as IItem);
            return null;
        }
        /// <summary>
        /// Matches by reference to the attribute object. An attribute whose parent is an item is
        /// answered from that item's refreshed attribute values and is not added to the top-level
        /// list; any other missing attribute is created and appended, so the next call finds it.
        /// </summary>
        private IAttributeValue RetrieveValues(IAttribute attr)
        {
            IAttributeValue result;

            result = Attributes.FirstOrDefault(x => x.Attribute == attr);
            if (result == null)
            {
                if (((ISchemaElement)attr).Parent is IItem)
                {
                    var item = RetrieveValues(((ISchemaElement)attr).Parent as IItem);
                    return item.AttributeValues.FirstOrDefault(x => x.Attribute == attr); 
                }
                result = GetSchemaValue(attr);
                _values.Add(result as Value);
            }
            return result;
        }
        /// <summary>
        /// Finds or creates and appends the item value, refreshes it from the core, then rebuilds
        /// its attribute value list in the item's attribute order, reusing and refreshing existing
        /// attribute values and creating the missing ones.
        /// </summary>
        private IItemValue RetrieveValues(IItem item)
        {
            IItemValue result = Items.FirstOrDefault(x => x.Item == item);
            if (result == null)
            {
                result = new ItemValue(item as Item, null);
                _values.Add(result as Value);
            }
            if (result != null)
            {
                (result as ItemValue).RefreshValue();
                // Number of item instances after the refresh; each attribute is padded to at least
                // this many entries.
                int itemCS = result.GetValueCount();
                List<IAttributeValue> attrValues = new List<IAttributeValue>();
                foreach (var attr in item.Attributes)
                {
                    var value = result.AttributeValues.FirstOrDefault(x => x.Attribute == attr);
                    if (value == null)
                    {
                        value = GetSchemaValue(attr);
                    }
                    else
                    {
                        (value as AttributeValue).RefreshValue();
                    }
                    // Padding example: with 3 item instances and an attribute holding 1 value, the
                    // loop adds two null entries so the attribute reaches 3; an attribute already
                    // at 3 or more is left unchanged.
                    int attrCS = value.GetValueCount();
                    // Account for core attributes that have more value entries then the instance has values
                    // required to handle some of the 'stupid' matrix things
                    for (int i = attrCS; i < itemCS; i++)
                    {
                        (value as AttributeValue).AddValue(null);
                    }
                    // The rebuilt list replaces the item's previous attribute values once every
                    // attribute of the item has been processed.
                    attrValues.Add(value);
                }
                (result as ItemValue).AttributeValues = attrValues;
            }

            return result;
        }
        #endregion

        #region IVehicle Members using CoreWrapper

        /// <summary>
        /// For each long-header id from the core session, in session order, takes the first item
        /// and the first attribute with that Id across all subjects; both are added when an item
        /// and an attribute share the id, and ids matching neither are skipped. The values are
        /// created without being refreshed.
        /// </summary>
        internal static List<Value> GetHeader(ISubjectGroup sg)
        {
            SessionCoreWrapper core = new SessionCoreWrapper();
            IList<int> lhSel = core.GetLongHeaderSelections();
            List<Value> result = new List<EVVOTIA.V5.Core.Api.Value>();

            foreach (var id in lhSel)
            {
                var items = sg.Subjects.SelectMany(subject => subject.Items, (subject, item) => new { subject, item }).Where(a => a.item.Id == id).Select(a => a.item);
                var item = items.FirstOrDefault();
                var attrs = sg.Subjects.SelectMany(subject => subject.Attributes, (subject, attribute) => new { subject, attribute }).Where(a => a.attribute.Id == id).Select(a => a.attribute);
                var attr = attrs.FirstOrDefault();
                if (item != null)
                {
                    ItemValue itmv = new ItemValue(item as Item, null);
                    result.Add(itmv);
                }
                if (attr != null)
                {
                    AttributeValue attrv = new AttributeValue(attr as Attribute);
                    result.Add(attrv);
                }
            }
            return result;
        }
        /// <summary>
        /// Each per-item call asks the core separately, and Distinct with default equality drops an
        /// option reached through more than one item.
        /// </summary>
        public IEnumerable<IOption> GetOptions(IEnumerable<IItem> items)
        {
            VehicleCoreWrapper.SelectVehicle(Index);

            // Bleah can be expensive for vehciles with many options 
            List<IOption> allOptions = new List<IOption>();
            IEnumerable<IOption> optionsFromItem;
            foreach (var item in items)
            {
                optionsFromItem = GetOptions(item);
                allOptions.AddRange(optionsFromItem);
            }
            return allOptions.Distinct();

        }
        /// <summary>
        /// Asks the core which option indices the item uses, then keeps the cached options whose Id
        /// equals one of them; the filter is deferred and runs when the result is enumerated.
        /// </summary>
        public IEnumerable<IOption> GetOptions(IItem item)
        {
            VehicleCoreWrapper.SelectVehicle(Index);
            // Grab all the options used by the item from the core
            List<OptionCoreWrapper> coreOpts = ItemCoreWrapper.GetOptionsForItem((item as Item).CoreId);
            var opts = GetOptions().Where(opt => coreOpts.Exists(x => x.optionIndex == opt.Id));

            return opts;
        }
        /// <summary>
        /// ToList makes the builder run once per cache fill rather than on every enumeration.
        /// </summary>
        public IEnumerable<IOption> GetOptions()
        {
            if (_options == null)
            {
                _options = _optionBuilder != null ? _optionBuilder.BuildVehicleOptions(Index).ToList() : Enumerable.Empty<IOption>();
            }

            return _options;
        }
        /// <summary>
        /// Builds a standalone Factory option for the item without registering it in the core
        /// (AddOption does that). Non-price attributes become blanked attribute values, price-type
        /// attributes become zero prices, and the option is marked Buildable with no relationships.
        /// </summary>
        public IOption CreateOption(IItem item)
        {
            var teeItems = (from attr in item.Attributes
                            where attr.SchemaType != SchemaType.Cash
                               && attr.SchemaType != SchemaType.FuelEconomyCity
                               && attr.SchemaType != SchemaType.FuelEconomyHighway
                               && attr.SchemaType != SchemaType.FuelQuantity
                               && attr.SchemaType != SchemaType.Len
                            select (IAttributeValue)new AttributeValue(attr as Attribute)).ToList();

            // BUG: 102590
            // Make sure all switch values are blank not the first value!
            foreach (var tee in teeItems)
            {
                // Attributes whose current value is null are left as they are.
                var teeValue = tee.GetValue();

                if (teeValue == null)
                    continue;

                int vc = tee.GetValueCount();

                // Every value slot is overwritten with the blank constant for its data type; data
                // types other than these four keep their values.
                switch (tee.SchemaElement.DataType)
                {
                    case DataType.Long:
                        for (int i = 0; i < vc; i++)
                            tee.SetValue(ItemCoreWrapper.LONG_BLANK, i);
                        break;
                    case DataType.Float:
                        for (int i = 0; i < vc; i++)
                            tee.SetValue(ItemCoreWrapper.FLOAT_BLANK, i);
                        break;
                    case DataType.String:
                        for (int i = 0; i < vc; i++)
                            tee.SetValue(ItemCoreWrapper.STR_BLANK, i);
                        break;
                    case DataType.Date:
                        for (int i = 0; i < vc; i++)
                            tee.SetValue(ItemCoreWrapper.DATE_BLANK, i);
                        break;
                }
            }

            // The item value gets exactly one instance, typed Factory by the following two calls.
            ItemValue itm = new ItemValue(item as Item, teeItems);
            itm.AddValue(null);
            itm.SetValue(OptionType.Factory);
            Option xOpt = new Option(new List<ItemValue> { itm }, null);
            xOpt.BuildState = OptionBuildState.Buildable;

            // Only the number of entries in this list matters below; the SchemaType values
            // themselves are not used.
            List<SchemaType> priceTypes = new List<SchemaType> (from attribute in item.Attributes
                    where attribute.SchemaType == SchemaType.Cash || attribute.SchemaType == SchemaType.FuelEconomyCity || attribute.SchemaType == SchemaType.FuelEconomyHighway
                  || attribute.SchemaType == SchemaType.FuelQuantity || attribute.SchemaType == SchemaType.Len
                    select attribute.SchemaType);

            // Example: an item with Cash and Len attributes produces two prices, Price(0, 0) and
            // Price(0, 1), in attribute order.
            var lstPrice = new List<IPrice>();
            // Cash, fuel economy, fuel quantity and length attributes do not become values of the
            // option; each becomes a zero price, typed by its position. The same list is used for both
            // AllPrices and Prices.
            priceTypes.ForEach(x => lstPrice.Add(new Price(0f, lstPrice.Count)));

            xOpt.AllPrices = lstPrice;
            xOpt.Prices = lstPrice;
            xOpt.Relationships = new List<IOptionRelationship>();
            return xOpt;
        }

        /// <summary>
        /// Called by the core during a build or unbuild for option optIndex. Each core relationship
        /// is matched by id against the option's relationship trees (id 0 is never searched), or
        /// else rebuilt from the core's child nodes by a new OptionBuilder over the current
        /// options, and then passed to the stored warning function.
        /// </summary>
        public bool BuildWarningCallback(int optIndex, List<CoreOptionRelationship> coreRels, ref List<int> selections)
        {
            var opt = GetOptions().FirstOrDefault(x => (x as Option).Id == optIndex);
            IOptionRelationship rel = null;
            bool result = true;

            foreach (var coreRel in coreRels)
            {
                rel = null;
                if (coreRel.id != 0)
                {
                    foreach (var _rel in opt.Relationships)
                    {
                        rel = FindRelationship(_rel, coreRel.id);
                        if (rel != null)
                            break;
                    }
                }
                if (rel == null)
                {
                    OptionRelationship optRel = new OptionRelationship
                    {
                        RelationshipType = (RelationshipType)coreRel.relType,
                        RelationshipText = coreRel.relationText,
                    };
                    var optBuild = new OptionBuilder(GetOptions());

                    coreRel.children.ForEach(coreNode => {
                        optBuild.BuildOptionRelationship(coreNode, optRel);
                    });
                    rel = optRel;
                }
                List<IOption> disabled = null;
                // Because of the break below, the first refusal ends the loop; options reported as
                // disabled are added to the core's selection list only while every answer so far
                // has accepted.
                result &= _buildWarningFn(opt, rel, out disabled);
                if (result && disabled != null)
                {
                    foreach (var o in disabled)
                    {
                        selections.Add((o as Option).Id);
                    }
                }
                if (!result) break;                               
            }

            return result;
        }
        /// <summary>
        /// Depth-first search: the node itself first, then each child that is a relationship,
        /// returning the first node whose Id matches.
        /// </summary>
        private IOptionRelationship FindRelationship(IOptionRelationship parent, int id)
        {
            // Check current node for the relationship
            if (parent != null)
                if ((parent as OptionRelationship).Id == id)
                    return parent;

            // Check all the children
            foreach (var child in parent.Children)
            {
                if (child is IOptionRelationship)
                {
                    var rel = FindRelationship(child as IOptionRelationship, id);
                    if (rel != null)
                        return rel;
                }
            }
            return null;
        }

        /// <summary>
        /// Each option is reduced to code, id and type for the core, which may call
        /// BuildWarningCallback during the build; WLTP flags are then cleared without resetting
        /// data, and Refresh re-syncs the local objects.
        /// </summary>
        public void BuildOption(IEnumerable<IOption> options, OptionBuildWarning fn)
        {
            _buildWarningFn = fn;
            var cOptions = options.Select(x => new OptionHeaderCoreWrapper { code = x.Code, id = x.Id, type = (sbyte)(int)x.Type }).ToList();
            VehicleCoreWrapper.BuildOption(Index, cOptions, BuildWarningCallback);
            VehicleCoreWrapper.ClearWLTPFlags(Index, false);
            Refresh();
        }
        /// <summary>
        /// Same sequence as BuildOption, but the core removes the options.
        /// </summary>
        public void UnbuildOption(IEnumerable<IOption> options, OptionBuildWarning fn)
        {
            _buildWarningFn = fn;
            var cOptions = options.Select(x => new OptionHeaderCoreWrapper { code = x.Code, id = x.Id, type = (sbyte)(int)x.Type }).ToList();
            VehicleCoreWrapper.UnbuildOption(Index, cOptions, BuildWarningCallback);
            VehicleCoreWrapper.ClearWLTPFlags(Index, false);
            Refresh();
        }
        /// <summary>
        /// Order matters: select the vehicle, refresh values and header, re-bind item instances to
        /// the core's rebuilt ones, then re-map cached options to the core's current option list.
        /// </summary>
        internal void Refresh()
        {
            VehicleCoreWrapper.SelectVehicle(Index);
            // This is done to refresh any lists in the attribute values, e.g. their allow values
            _values.ForEach(v => v.RefreshValue());
            
            // Do the same for the Long Header values
            Header.ForEach(h => h.RefreshValue());

            // Get all the items in the list and 'InitInstances' as when the core Reconstructs any of its old instances are gone
            // need to ensure that ItemValues in the list point to the correct instance.
            Items.ToList().ForEach(itmv => (itmv as ItemValue).InitInstances());

            if (_options != null)
            {
                // Options without a code match on id and type; coded options match on id, code and
                // type, falling back to code and type alone so an option whose core id changed is
                // still found. A match copies the core's build state and sets Id to the core's
                // optionIndex.
                var coreOpts = VehicleCoreWrapper.GetAllOptions(Index);
                foreach (var opt in GetOptions())
                {
                    Option option = opt as Option;

                    OptionCoreWrapper coreOption;
                    if (string.IsNullOrEmpty(option.Code))
                        coreOption = coreOpts.FirstOrDefault(opta => opta.id == option.Id && opta.type == (int)option.Type);
                    else
                    {
                        coreOption = coreOpts.FirstOrDefault(opta => opta.id == option.Id && opta.code == option.Code && opta.type == (int)option.Type);
                         if (coreOption == null)
                         {
                            coreOption = coreOpts.FirstOrDefault(opta => opta.code == option.Code && opta.type == (int)option.Type);
                         }
                    }
                    if (coreOption != null)
                    {
                        // Update the state of the option
                        option.BuildState = (OptionBuildState)coreOption.buildState;
                        option.Id = coreOption.optionIndex;
                    }
                }
            }
        }
        /// <summary>
        /// The core fills in the converted option's id, which is copied back to the caller's
        /// option; clearing the cache makes the next GetOptions rebuild from the builder.
        /// </summary>
        public void AddOption(IOption option)
        {
            VehicleCoreWrapper.SelectVehicle(Index);
            OptionCoreWrapper o = Option.Convert(option);
            VehicleCoreWrapper.AddOption(o);
            (option as Option).Id = o.id;
            _options = null;
        }
        /// <summary>
        /// Sends the converted option to the core; the cache is kept and no vehicle is selected
        /// first.
        /// </summary>
        public void UpdateOption(IOption option)
        {
            OptionCoreWrapper o = Option.Convert(option);
            VehicleCoreWrapper.UpdateOption(o);
        }
        /// <summary>
        /// Removes the option from the core by its Id and clears the cache.
        /// </summary>
        public void DeleteOption(IOption option)
        {
            VehicleCoreWrapper.DeleteOption((option as Option).Id);
            _options = null;
        }
        /// <summary>
        /// The core decides whether the vehicle can currently be saved.
        /// </summary>
        public bool ValidateForCommit()
        {
            return VehicleCoreWrapper.CanSaveVehicle(Index);
        }
        /// <summary>
        /// With no date, or DateTime.MinValue, 0 is passed; otherwise the date is packed as year *
        /// 10000 + month * 100 + day. The core fills uid through the ref argument, and that value
        /// is returned.
        /// </summary>
        public int Commit(bool update, bool create, DateTime? histDate = null)
        {
            int date = 0;
            if (histDate != null && histDate != DateTime.MinValue)
            {
                var dt = (DateTime)histDate;
                date = dt.Year * 10000 + histDate.Value.Month * 100 + histDate.Value.Day;
            }
            int uid = 0;
            VehicleCoreWrapper.SaveVehicle(Index, update, create, date, ref uid);
            return uid;
        }
        public void ClearWLTPEdits(bool resetData)
        {
            VehicleCoreWrapper.ClearWLTPFlags(Index, resetData);
        }
        /// <summary>
        /// Saves in three phases: the model description, body style and regulation items together,
        /// then each dirty item, then dirty subject-level attributes grouped by core item; the
        /// option cache is cleared and the vehicle refreshed last.
        /// </summary>
        public void SaveVehicle()
        {
            VehicleCoreWrapper.SelectVehicle(Index);
            // Test for special case:
            // 1.  Model Description (42)
            // 2.  Model Body Style (30)
            // 3.  Regulation (500006 & 111)
            bool condition = Items.Any(x => (x as ItemValue).Dirty && (x.Item.SchemaType == SchemaType.ModelDescription || x.Item.SchemaType == SchemaType.BodyStyle || x.Item.Id == 500006 || x.Item.Id == 111));
            // Triggered when any of those items is dirty, but then all of them that exist are
            // saved together whatever their own flag, and all are marked clean.
            if (condition)
            {
                List<int> indexs = new List<int>();
                List<object> values = new List<object>();
                List<byte> editStates = new List<byte>();

                // Only take data from dirty Items....
                var bsv = Items.FirstOrDefault(x => x.Item.SchemaType == SchemaType.ModelDescription) as ItemValue;
                // bsv holds the ModelDescription item and md the BodyStyle item; the three
                // parallel lists stay index-aligned in the order ModelDescription, regulation,
                // BodyStyle.
                var md = Items.FirstOrDefault(x => x.Item.SchemaType == SchemaType.BodyStyle) as ItemValue;
                // could be IReg or TW_CODE 
                var wvta = Items.FirstOrDefault(x => x.Item.Id == 111 || x.Item.Id == 500006) as ItemValue;
                
                // Add to parameter lists and reset dirty states...
                if (bsv != null)
                {
                    indexs.Add((bsv.Item as Item).CoreId);
                    // The displayed description is turned back into its allow value when one
                    // matches; otherwise the raw value is sent.
                    var bsvAllow = bsv.Item.AllowValues.FindFromDescription(Convert.ToString(bsv.GetValue()));
                    values.Add(bsvAllow != null ? bsvAllow.Value : bsv.GetValue());
                    // Only the first instance's edit state is sent for each of these items.
                    editStates.Add((byte)bsv.GetValueEditState(0));
                }
                if (wvta != null)
                {
                    indexs.Add((wvta.Item as Item).CoreId);
                    values.Add(wvta.GetValue());
                    editStates.Add((byte)wvta.GetValueEditState(0));
                }
                if (md != null)
                {
                    indexs.Add((md.Item as Item).CoreId);
                    values.Add(md.GetValue());
                    editStates.Add((byte)md.GetValueEditState(0));
                }
                // Calls the core only when at least one of the three items exists.
                if (bsv != null || wvta != null || md != null)
                {
                    ItemCoreWrapper.SaveItemValues(indexs, values, editStates);
                }
                // Refresh the value flags....
                if (bsv != null)
                {
                    bsv.Dirty = false;
                }
                if (wvta != null)
                {
                    wvta.Dirty = false;
                }
                if (md != null)
                {
                    md.Dirty = false;
                }
            }

            // Because the dirty flags of the special items were cleared above, they are saved
            // again here only if one of their attributes is dirty.
            foreach (ItemValue iv in Items)
            {
                // Find all attribute values for the item that are dirty
                var dirty = iv.AttributeValues.Where(aw => (aw as AttributeValue).Dirty).ToList();
                // Item or atleast one attribute are dirty
                bool save = iv.Dirty || dirty.Count() > 0;
                if (save)
                {
                    // DEBUG: Log all the dirty values for debugging
                    Log.DebugFormat("Item " + iv.Item.Description);
                    foreach (var av in dirty)
                    {
                        Log.DebugFormat(av.Attribute.Description);
                    }
                    // Item-level save, which covers the item and its attribute values.
                    iv.SaveValue();
                }
            }
            // Save each non core dirty value...
            SaveAttributeValues();
            
            // With the cache null, Refresh skips option re-mapping, and the next GetOptions
            // rebuilds the options from the builder.
            _options = null;
            // MAJOR CHANGE:  Made extensive change to the save api, some changes are back ported to here 
            // to 'refresh' the vehicle objects to make sure they still agree with the core objects after save...
            Refresh();
        }
        /// <summary>
        /// Collects the distinct core item indices of dirty attributes whose parent is a Subject,
        /// then saves each group in one call. Values are flattened attribute by attribute: two
        /// attributes A and B with two values each give ids [A, B] and values [a0, a1, b0, b1].
        /// </summary>
        private void SaveAttributeValues()
        {
            List<int> indexes = new List<int>();
            foreach (AttributeValue attrVal in Attributes.Where(a => a.SchemaElement.Parent != null && a.SchemaElement.Parent is Subject && (a as AttributeValue).Dirty))
            {
                var itemIndex = ItemCoreWrapper.ItemIndexFromId((attrVal.Attribute as Attribute).CoreId);
                if (!indexes.Contains(itemIndex))
                    indexes.Add(itemIndex);
            }

            foreach (var itemIndex in indexes)
            {
                List<object> values = new List<object>();
                List<int> coreIndexs = new List<int>();
                List<byte> editStates = new List<byte>();
                // Set by the first attribute in the group; every later attribute must have the
                // same count, otherwise an exception stops the save.
                int? valueCount = null;
                // Find all the core dirty attributes....
                foreach (AttributeValue attrVal in Attributes.Where(a => a.SchemaElement.Parent != null && a.SchemaElement.Parent is Subject && (a as AttributeValue).Dirty))
                {
                    var attrIndex = ItemCoreWrapper.ItemIndexFromId((attrVal.Attribute as Attribute).CoreId);
                    if (attrVal.Dirty && attrIndex == itemIndex)
                    {
                        coreIndexs.Add((attrVal.Attribute as Attribute).CoreId);
                        if (valueCount == null)
                        {
                            valueCount = attrVal.GetValueCount();
                        }
                        else if (valueCount != attrVal.GetValueCount())
                            throw new InvalidOperationException("The attributes of item " + itemIndex + " have different value counts and cannot be saved together.");

                        // Enumerate values, converting string descriptions to allow value values when possible...
                        for (int i = 0; i < attrVal.GetValueCount(); i++)
                        {
                            var val = attrVal.GetValueOrNull(i);
                            // For string-array allow values, a description is sent as its allow
                            // value when one matches, else as written.
                            if (val != null && attrVal.Attribute.AllowValues.Type == AllowValuesType.StringArray)
                            {
                                // Note: it might be possible to cheat and use up to first null value in trick
                                // as they are sorted from blank to all values
                                var av = attrVal.Attribute.AllowValues.FindFromDescription(val.ToString());
                                if (av != null)
                                {
                                    values.Add(av.Value);
                                }
                                else
                                {
                                    values.Add(val);
                                }
                            }
                            else
                            {
                                values.Add(val);
                            }

                            editStates.Add((byte)attrVal.GetValueEditState(i));
                        }
                        // Should already have called 'AddValue' or 'InsertValue' so this just updates
                        // the GS's Dirty list to no longer be dirty.
                        // PROBLEM:  other attributes as of yet inviolate... wont be updated!
                        attrVal.CommitDeletedValues();
                    }
                }

                // Call save ....
                if (coreIndexs.Count > 0)
                {
                    // valueCount is set here, since a non-empty id list means at least one
                    // attribute supplied it.
                    ItemValue.AddDuplicates(coreIndexs,values, editStates, (int)valueCount);
                    ItemCoreWrapper.SaveItemValues(coreIndexs, values, editStates);
                }
            }
        }

        /// <summary>
        /// Removes the vehicle in the core only; this object keeps its Index and values.
        /// </summary>
        public void DeleteVehicle()
        {
            VehicleCoreWrapper.DeleteVehicle(Index);
        }
        /// <summary>
        /// The copy keeps the same schema elements but no data; the core duplicates the vehicle and
        /// returns the new index, after which Refresh loads the copy's data.
        /// </summary>
        public IVehicle Duplicate()
        {
            // The copy gets its own values and header for the same schema elements, each item value
            // holding the copies of its attribute values, and builds its own options; Refresh after
            // setting the new index loads them from the copy.
            var copies = _values.ToDictionary(x => x, CopyValue);
            // Attribute values held only by an item and not in the top-level list get fresh copies
            // of their own here.
            foreach (ItemValue item in _values.OfType<ItemValue>())
            {
                (copies[item] as ItemValue).AttributeValues = item.AttributeValues.Cast<Value>()
                    .Select(a => copies.ContainsKey(a) ? copies[a] : CopyValue(a)).Cast<IAttributeValue>();
            }
            // The copy shares the option builder but not the cache, so its options are built for
            // its own Index.
            Vehicle v = new Vehicle(_values.Select(x => copies[x]).ToList(), _optionBuilder);
            int idx = VehicleCoreWrapper.DuplicateVehicle(Index);
            v.Header = Header.Select(CopyValue).ToList();
            v.Index = idx;
            v.Refresh();

            return v;
        }
        /// <summary>
        /// Creates an empty value for the same item or attribute; its data comes from a later
        /// refresh.
        /// </summary>
        private static Value CopyValue(Value value)
        {
            return value is ItemValue ? (Value)new ItemValue((value as ItemValue).Item as Item, null) : new AttributeValue((value as AttributeValue).Attribute as Attribute);
        }
        /// <summary>
        /// The core reverts the vehicle to its unbuilt data, then Refresh reloads the local
        /// objects.
        /// </summary>
        public void RetrieveUnbuilt()
        {
            VehicleCoreWrapper.GetUnbuiltVehicle(Index);
            Refresh();
        }
        /// <summary>
        /// The core reverts the vehicle to its unedited data, then Refresh reloads the local
        /// objects.
        /// </summary>
        public void RetrieveUnedited()
        {
            VehicleCoreWrapper.GetUneditedVehicle(Index);
            Refresh();
        }
        #endregion
    }
}
