// Stand-in for VehicleCoreWrapper of the native vehicle-data core's wrapper
// (Evvotia_V5_Core_Api_CoreWrapper), which is not shipped: a result vehicle's state, benchmark,
// options with the building and unbuilding of them by their rules, and the saving of edited
// (user-defined) vehicles into the database.
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;

namespace Evvotia_V5_Core_Api_CoreWrapper
{
    public static class VehicleCoreWrapper
    {
        /// <summary>UIDs of user-defined vehicles stay below this.</summary>
        private const int FirstDatabaseUid = 100000;

        /// <summary>
        /// Asked when building or unbuilding an option breaks rules: true goes on; the caller may
        /// add to selections the options it does not want.
        /// </summary>
        public delegate bool OptionWarning(int optionIndex, List<CoreOptionRelationship> relationships, ref List<int> selections);

        public static void SelectVehicle(int index)
        {
            TaskState task = CoreEngine.RequireCurrentTask();
            task.Current = task.Vehicle(index);
        }

        /// <summary>The vehicle's VehicleStatus flags.</summary>
        public static int GetVehicleState(int index)
        {
            return Vehicle(index).State;
        }

        public static void SetVehicleState(int index, int state)
        {
            Vehicle(index).State = state;
        }

        /// <summary>The index of the benchmark vehicle; 0 when there is none.</summary>
        public static int GetBenchmark()
        {
            return CoreEngine.CurrentTask == null ? 0 : CoreEngine.CurrentTask.Benchmark;
        }

        public static void SetBenchmark(int index)
        {
            CoreEngine.RequireCurrentTask().Benchmark = index;
        }

        public static int GetBenchmarkUID()
        {
            ResultVehicle benchmark = Benchmark();
            return benchmark == null ? 0 : benchmark.Uid;
        }

        public static int GetBenchmarkDataDate()
        {
            ResultVehicle benchmark = Benchmark();
            return benchmark == null ? 0 : benchmark.DataDate;
        }

        /// <summary>Whether the query builds options as it runs (its build support).</summary>
        public static bool AutomaticBuild()
        {
            return CoreEngine.CurrentTask != null && CoreEngine.CurrentTask.Query.BuildSupport;
        }

        public static List<OptionCoreWrapper> GetAllOptions(int index)
        {
            ResultVehicle vehicle = Vehicle(index);
            return vehicle.Options.Select(o => ToCore(vehicle, o)).ToList();
        }

        /// <summary>Adds an option to the selected vehicle; its new index is returned in id and optionIndex.</summary>
        public static void AddOption(OptionCoreWrapper option)
        {
            ResultVehicle vehicle = CoreEngine.RequireCurrentVehicle();
            var state = new OptionState(new OptionDef { Index = vehicle.Options.Select(o => o.Def.Index).DefaultIfEmpty(0).Max() + 1 });
            Describe(state.Def, option);
            vehicle.Options.Add(state);
            option.id = option.optionIndex = state.Def.Index;
            vehicle.Edited = true;
        }

        public static void UpdateOption(OptionCoreWrapper option)
        {
            ResultVehicle vehicle = CoreEngine.RequireCurrentVehicle();
            OptionState state = vehicle.Option(option.id);
            if (state == null)
            {
                throw new CoreException("No option " + option.id);
            }
            Describe(state.Def, option);
            vehicle.Edited = true;
        }

        public static void DeleteOption(int index)
        {
            ResultVehicle vehicle = CoreEngine.RequireCurrentVehicle();
            OptionState state = vehicle.Option(index);
            if (state != null)
            {
                Unbuild(vehicle, state, null);
                vehicle.Options.Remove(state);
                vehicle.Edited = true;
            }
        }

        public static void BuildOption(int index, List<OptionHeaderCoreWrapper> options, OptionWarning warning)
        {
            ResultVehicle vehicle = Vehicle(index);
            foreach (OptionHeaderCoreWrapper header in options)
            {
                Build(vehicle, Find(vehicle, header), warning);
            }
        }

        public static void UnbuildOption(int index, List<OptionHeaderCoreWrapper> options, OptionWarning warning)
        {
            ResultVehicle vehicle = Vehicle(index);
            foreach (OptionHeaderCoreWrapper header in options)
            {
                Unbuild(vehicle, Find(vehicle, header), warning);
            }
        }

        /// <summary>Whether the vehicle can be saved as it is: its make, model and version are given.</summary>
        public static bool CanSaveVehicle(int index)
        {
            ResultVehicle vehicle = Vehicle(index);
            return new[] { SchemaType.Master, SchemaType.Model }
                .Select(t => CoreData.ElementOfType(CoreEngine.CurrentTask.SubjectGroup, t).Id)
                .Concat(new[] { CoreData.PreferenceIds("LongHeaderSelections").Last() })
                .All(id => vehicle.Get(id).Any(v => !CoreData.IsBlank(v) && !CoreData.IsUnknown(v)));
        }

        /// <summary>
        /// Saves the vehicle as it is into the database: over the vehicle it came from (update) or
        /// as a new user-defined vehicle (create), dated yyyyMMdd (0 keeps its date); uid returns
        /// the saved vehicle's UID.
        /// </summary>
        public static void SaveVehicle(int index, bool update, bool create, int date, ref int uid)
        {
            TaskState task = CoreEngine.RequireCurrentTask();
            ResultVehicle vehicle = task.Vehicle(index);
            var saved = new VehicleDef
            {
                Uid = update && !create ? vehicle.Uid : task.Database.Vehicles.Select(v => v.Uid).Where(u => u < FirstDatabaseUid).DefaultIfEmpty(10000).Max() + 1,
                DataDate = date != 0 ? date : vehicle.DataDate,
                Model = vehicle.Source.Model
            };
            ElementDef uidElement = CoreData.ElementOfType(task.SubjectGroup, SchemaType.UID);
            ElementDef dateElement = CoreData.ElementOfType(task.SubjectGroup, SchemaType.DataDate);
            vehicle.Values[uidElement.Id] = new List<CoreWrapperValue> { new CoreWrapperValue { Value = saved.Uid } };
            vehicle.Values[dateElement.Id] = new List<CoreWrapperValue> { new CoreWrapperValue { Value = CoreData.Parse(saved.DataDate.ToString(), DataType.Date) } };
            saved.Values = vehicle.Values.ToDictionary(v => v.Key, v => v.Value.Select(x => x.Value).ToList());

            int position = task.Database.Vehicles.FindIndex(v => v.Uid == saved.Uid);
            if (position < 0)
            {
                task.Database.Vehicles.Add(saved);
            }
            else
            {
                task.Database.Vehicles[position] = saved;
            }
            vehicle.Uid = saved.Uid;
            vehicle.DataDate = saved.DataDate;
            vehicle.Source = saved;
            vehicle.Edited = false;
            vehicle.State |= (int)VehicleStatus.InVehicleDatabase;
            uid = saved.Uid;
        }

        /// <summary>Clears the vehicle's WLTP edit flags; resetData also drops its WLTP data flags.</summary>
        public static void ClearWLTPFlags(int index, bool resetData)
        {
            VehicleStatus cleared = VehicleStatus.WLTPEdited | VehicleStatus.WLTPEnabled_Errors | VehicleStatus.WLTPEnabled_Warnings;
            if (resetData)
            {
                cleared |= VehicleStatus.WithWLTPData | VehicleStatus.RequestedWLTPData;
            }
            Vehicle(index).State &= ~(int)cleared;
        }

        /// <summary>Removes the vehicle from the result, and a user-defined one from the database too.</summary>
        public static void DeleteVehicle(int index)
        {
            TaskState task = CoreEngine.RequireCurrentTask();
            ResultVehicle vehicle = task.Vehicle(index);
            new QueryCoreWrapper(task.Id).DeleteVehicle(index);
            if (vehicle.Uid < FirstDatabaseUid)
            {
                task.Database.Vehicles.RemoveAll(v => v.Uid == vehicle.Uid);
            }
        }

        /// <summary>Adds an edited copy of the vehicle after it and returns the copy's index.</summary>
        public static int DuplicateVehicle(int index)
        {
            TaskState task = CoreEngine.RequireCurrentTask();
            ResultVehicle vehicle = task.Vehicle(index);
            ResultVehicle copy = vehicle.Copy(task.NextIndex());
            copy.Edited = true;
            task.Results.Insert(task.Results.IndexOf(vehicle) + 1, copy);
            return copy.Index;
        }

        /// <summary>Unbuilds every option of the vehicle.</summary>
        public static void GetUnbuiltVehicle(int index)
        {
            ResultVehicle vehicle = Vehicle(index);
            foreach (OptionState option in vehicle.Options.Where(o => o.IsBuilt && o.IncludedBy == null).ToList())
            {
                Unbuild(vehicle, option, null);
            }
        }

        /// <summary>Brings the vehicle back to its database values, with no option built.</summary>
        public static void GetUneditedVehicle(int index)
        {
            Vehicle(index).Reset();
        }

        /// <summary>The elements saved with this one on a user-defined vehicle.</summary>
        public static List<int> udvGetRelatedItems(int coreId)
        {
            ElementDef element = CoreData.Element(coreId);
            return element == null ? new List<int>() : element.Related.ToList();
        }

        internal static OptionCoreWrapper ToCore(ResultVehicle vehicle, OptionState option)
        {
            var core = new OptionCoreWrapper
            {
                id = option.Def.Index,
                optionIndex = option.Def.Index,
                code = option.Def.Code,
                type = (sbyte)option.Def.Type,
                description = option.Def.Description,
                buildState = (int)option.BuildState,
                prices = option.IsBuilt && option.IncludedBy == null ? (float[])option.AddedPrices.Clone() : Prices(vehicle, option),
                relationships = option.Def.Rules.Select(ToCore).ToList()
            };
            foreach (KeyValuePair<int, string> item in option.Def.Items)
            {
                ElementDef element = CoreData.Element(item.Key);
                CoreWrapperItem entry = element == null ? new CoreWrapperItem { coreId = item.Key, id = item.Key, text = item.Value } : element.ToItem();
                entry.value = item.Value;
                core.optionItems.Add(entry);
            }
            return core;
        }

        private static CoreOptionRelationship ToCore(RuleDef rule)
        {
            return new CoreOptionRelationship
            {
                id = rule.Id,
                relType = (int)rule.Type,
                relationText = rule.Text,
                indentLevel = rule.Level,
                children = rule.Nodes.Select(ToCore).ToList()
            };
        }

        private static CoreRelationshipNode ToCore(NodeDef node)
        {
            return new CoreRelationshipNode
            {
                nodeType = node.Type,
                itemIdOrIndex = node.Target,
                newPrices = (float[])node.Prices.Clone(),
                children = node.Children.Select(ToCore).ToList()
            };
        }

        private static ResultVehicle Vehicle(int index)
        {
            return CoreEngine.RequireCurrentTask().Vehicle(index);
        }

        private static ResultVehicle Benchmark()
        {
            TaskState task = CoreEngine.CurrentTask;
            return task == null ? null : task.Results.FirstOrDefault(v => v.Index == task.Benchmark);
        }

        private static OptionState Find(ResultVehicle vehicle, OptionHeaderCoreWrapper header)
        {
            OptionState option = vehicle.Option(header.id)
                ?? vehicle.Options.FirstOrDefault(o => o.Def.Code == header.code && (sbyte)o.Def.Type == header.type);
            if (option == null)
            {
                throw new CoreException("No option " + header.code + " on vehicle " + vehicle.Index);
            }
            return option;
        }

        private static void Describe(OptionDef def, OptionCoreWrapper option)
        {
            def.Code = option.code;
            def.Description = option.description;
            def.Type = (char)(byte)option.type;
            def.Prices = Enumerable.Range(0, CoreData.PriceSlots).Select(i => option.prices != null && i < option.prices.Length ? option.prices[i] : 0f).ToArray();
            def.Items = option.optionItems.Select(i => new KeyValuePair<int, string>(i.coreId, i.value)).ToList();
        }

        /// <summary>What the option costs on the vehicle: the new prices of an If rule that holds, else its own.</summary>
        private static float[] Prices(ResultVehicle vehicle, OptionState option)
        {
            RuleDef rule = option.Def.Rules.FirstOrDefault(r => r.Type == RelationshipType.If && Holds(vehicle, r.Nodes[0]));
            NodeDef newPrice = rule == null ? null : rule.Nodes[0].Children.Concat(rule.Nodes).FirstOrDefault(n => n.Type == NodeType.NEW_PRICE);
            return (float[])(newPrice != null ? newPrice.Prices : option.Def.Prices).Clone();
        }

        /// <summary>Whether a rule's node holds on the vehicle: NEEDS and AVAILABLE want the option built, NOT unbuilt.</summary>
        private static bool Holds(ResultVehicle vehicle, NodeDef node)
        {
            switch (node.Type)
            {
                case NodeType.AND:
                    return node.Children.All(c => Holds(vehicle, c));
                case NodeType.OR:
                    return node.Children.Any(c => Holds(vehicle, c));
                case NodeType.NEEDS:
                case NodeType.AVAILABLE:
                    return vehicle.Option(node.Target) != null && vehicle.Option(node.Target).IsBuilt;
                case NodeType.NOT:
                    return vehicle.Option(node.Target) == null || !vehicle.Option(node.Target).IsBuilt;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Builds the option: first the options its Requires rules need (asking the caller, who may
        /// leave some out; of an OR only the first is built), then the unbuilding of the options
        /// it excludes or that exclude it (asking the caller), then the option itself with the
        /// options it Includes. False when the caller or a rule stops it.
        /// </summary>
        private static bool Build(ResultVehicle vehicle, OptionState option, OptionWarning warning)
        {
            if (option.IsBuilt || option.BuildState == OptionBuildState.StandardEquipment)
            {
                return true;
            }

            foreach (RuleDef rule in option.Def.Rules.Where(r => r.Type == RelationshipType.Requires && !Holds(vehicle, r.Nodes[0])))
            {
                List<int> unwanted;
                if (!Ask(warning, option, rule, out unwanted))
                {
                    return false;
                }
                List<OptionState> needed = rule.Nodes[0].Targets(NodeType.NEEDS).Where(i => !unwanted.Contains(i))
                    .Select(vehicle.Option).Where(o => o != null && !o.IsBuilt).ToList();
                if (rule.Nodes[0].Type == NodeType.OR)
                {
                    needed = needed.Take(1).ToList();
                }
                if (needed.Count == 0 || !needed.All(o => Build(vehicle, o, warning)))
                {
                    return false;
                }
            }

            var conflicts = option.Def.Rules.Where(r => r.Type == RelationshipType.Excludes)
                .SelectMany(r => r.Nodes[0].Targets(NodeType.NOT).Select(i => new { Rule = r, Option = vehicle.Option(i) }))
                .Concat(vehicle.Options.SelectMany(o => o.Def.Rules.Where(r => r.Type == RelationshipType.Excludes && r.Nodes[0].Targets(NodeType.NOT).Contains(option.Def.Index))
                    .Select(r => new { Rule = r, Option = o })))
                .Where(c => c.Option != null && c.Option.IsBuilt)
                .ToList();
            foreach (var conflict in conflicts)
            {
                List<int> unwanted;
                if (!Ask(warning, option, conflict.Rule, out unwanted) || !Unbuild(vehicle, conflict.Option.IncludedBy ?? conflict.Option, warning))
                {
                    return false;
                }
            }

            Apply(vehicle, option, null);
            foreach (int included in option.Def.Rules.Where(r => r.Type == RelationshipType.Includes).SelectMany(r => r.Nodes[0].Targets(NodeType.AVAILABLE)))
            {
                OptionState part = vehicle.Option(included);
                if (part != null && !part.IsBuilt)
                {
                    Apply(vehicle, part, option);
                }
            }
            return true;
        }

        /// <summary>
        /// Unbuilds the option with the options it included, after unbuilding the options whose
        /// Requires rules hold only with it (asking the caller). An option a built pack includes
        /// goes only with the pack. False when the caller stops it.
        /// </summary>
        private static bool Unbuild(ResultVehicle vehicle, OptionState option, OptionWarning warning)
        {
            if (!option.IsBuilt || option.IncludedBy != null)
            {
                return true;
            }

            option.BuildState = OptionBuildState.NotBuilt;
            var dependents = vehicle.Options.Where(o => o.IsBuilt && o.IncludedBy == null)
                .SelectMany(o => o.Def.Rules.Where(r => r.Type == RelationshipType.Requires && r.Nodes[0].Targets(NodeType.NEEDS).Contains(option.Def.Index) && !Holds(vehicle, r.Nodes[0]))
                    .Select(r => new { Rule = r, Option = o }))
                .ToList();
            option.BuildState = OptionBuildState.BUILT;
            foreach (var dependent in dependents)
            {
                List<int> unwanted;
                if (!Ask(warning, option, dependent.Rule, out unwanted) || !Unbuild(vehicle, dependent.Option, warning))
                {
                    return false;
                }
            }

            foreach (OptionState part in vehicle.Options.Where(o => o.IncludedBy == option).Reverse().ToList())
            {
                Revert(vehicle, part);
            }
            Revert(vehicle, option);
            return true;
        }

        private static bool Ask(OptionWarning warning, OptionState option, RuleDef rule, out List<int> unwanted)
        {
            unwanted = new List<int>();
            return warning == null || warning(option.Def.Index, new List<CoreOptionRelationship> { ToCore(rule) }, ref unwanted);
        }

        /// <summary>
        /// Marks the option built, gives the vehicle the option's values and, unless a pack
        /// includes it, adds its prices to the vehicle's prices.
        /// </summary>
        private static void Apply(ResultVehicle vehicle, OptionState option, OptionState includedBy)
        {
            option.AddedPrices = includedBy == null ? Prices(vehicle, option) : new float[CoreData.PriceSlots];
            option.BuildState = OptionBuildState.BUILT;
            option.IncludedBy = includedBy;
            foreach (KeyValuePair<int, string> item in option.Def.Items.Where(i => i.Value != null))
            {
                ElementDef element = CoreData.Element(item.Key);
                if (element == null)
                {
                    continue;
                }
                List<CoreWrapperValue> previous;
                vehicle.Values.TryGetValue(item.Key, out previous);
                option.Replaced[item.Key] = previous;
                vehicle.Values[item.Key] = new List<CoreWrapperValue> { new CoreWrapperValue { Value = CoreData.Parse(item.Value, element.DataType) } };
            }
            AddPrices(vehicle, option.AddedPrices, 1);
        }

        private static void Revert(ResultVehicle vehicle, OptionState option)
        {
            foreach (KeyValuePair<int, List<CoreWrapperValue>> replaced in option.Replaced)
            {
                if (replaced.Value == null)
                {
                    vehicle.Values.Remove(replaced.Key);
                }
                else
                {
                    vehicle.Values[replaced.Key] = replaced.Value;
                }
            }
            AddPrices(vehicle, option.AddedPrices, -1);
            option.Replaced.Clear();
            option.AddedPrices = new float[CoreData.PriceSlots];
            option.BuildState = OptionBuildState.NotBuilt;
            option.IncludedBy = null;
        }

        private static void AddPrices(ResultVehicle vehicle, float[] prices, int sign)
        {
            for (int slot = 0; slot < CoreData.PriceElements.Count && slot < prices.Length; slot++)
            {
                List<CoreWrapperValue> values;
                if (vehicle.Values.TryGetValue(CoreData.PriceElements[slot].Key, out values) && values.Count > 0 && values[0].Value is float
                    && !CoreData.IsBlank(values[0].Value) && !CoreData.IsUnknown(values[0].Value))
                {
                    values[0] = new CoreWrapperValue { Value = (float)values[0].Value + sign * prices[slot], EditFlag = values[0].EditFlag };
                }
            }
        }
    }
}
