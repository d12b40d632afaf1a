/*
 * Lists one make's vehicles from a chosen database, then builds an option on the first vehicle.
 * Main finds the database by code and opens a session on its default subject group. It runs a
 * query filtered on the master element, with one selection per id in Shown, sorted by retail
 * price. It then builds a pack (or, failing that, the first option) on the cheapest vehicle, and
 * prints what that option includes, which options are now built and the price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Core.Api;
using EVVOTIA.V5.Core.Api.Interface;

namespace CoreApiExample
{
    /// <summary>
    /// Opens a session on a database of the user's database list, runs a query for the vehicles of
    /// one make with their model, version, power, fuel and retail price, then builds an option
    /// (a pack when there is one) on the first vehicle and shows what it includes.
    /// Arguments: [database code, default Cars_Current_UK] [make code, default AB].
    /// </summary>
    internal static class Program
    {
        private const int RetailPrice = 302;

        /// <summary>
        /// Each id here becomes one selection, in this order; RetailPrice must stay in the list, as
        /// the sort and the last price line look it up.
        /// </summary>
        private static readonly int[] Shown = { (int)SchemaType.Model, 2000101, 201, 202, RetailPrice };

        private static int Main(string[] args)
        {
            string databaseCode = args.Length > 0 ? args[0] : "Cars_Current_UK";
            string makeCode = args.Length > 1 ? args[1] : "AB";
            // The code comparison is exact and case-sensitive; FirstOrDefault gives null when no
            // database matches.
            IDatabase database = new DatabaseManager().GetDatabases().FirstOrDefault(d => d.Code == databaseCode);
            if (database == null)
            {
                Console.Error.WriteLine("{0} is not in the user's database list.", databaseCode);
                return 1;
            }

            using (var sessions = new SessionManager())
            using (ISession session = sessions.CreateSession(database, database.DefaultSubjectGroupId))
            {
                ISubjectGroup schema = session.GetSubjectGroup();
                IQuery query = session.CreateQuery();
                query.EnableOptionsIncentives = true;
                ICondition make = query.CreateCondition();
                make.OperatorType = OperatorType.Equals;
                make.Criteria.Add(makeCode);
                query.Conditions.Add(schema.Search((int)SchemaType.Master), make);
                foreach (int id in Shown)
                {
                    query.Selections.Add(schema.Search(id), query.CreateSelection());
                }
                query.Selections.Get(schema.Search(RetailPrice)).SortOrder = SortOrder.Asc;

                List<IVehicle> vehicles = query.Run().Vehicles.ToList();
                Console.WriteLine("{0} ({1}), make {2}: {3} vehicles", database.Description, database.Code, makeCode, vehicles.Count);
                foreach (IVehicle vehicle in vehicles)
                {
                    Console.WriteLine("  {0}  {1}", vehicle.UID,
                        string.Join(" | ", vehicle.SchemaValues.Select(v => v.SchemaElement.Description + ": " + v.GetValue())));
                }
                // With no vehicles there is nothing to build on, and vehicles[0] would throw.
                if (vehicles.Count == 0)
                {
                    return 0;
                }

                IVehicle first = vehicles[0];
                // OrderBy puts false before true, so packs come first, and its stable order keeps
                // the listed order within each group. First throws when the vehicle has no
                // options.
                IOption option = first.GetOptions().OrderBy(o => o.Type != OptionType.Pack).First();
                Console.WriteLine("Building {0} ({1}, {2}) on {3}:", option.Code, option.Description, option.Prices.First().Value, first.UID);
                // The callback runs for each rule the build meets; returning true goes on each
                // time, and the out list has to be assigned.
                first.BuildOption(new[] { option }, (IOption built, IOptionRelationship rule, out List<IOption> unwanted) =>
                {
                    Console.WriteLine("  {0}: {1} - going on", rule.RelationshipType, rule.RelationshipText);
                    unwanted = null;
                    return true;
                });
                foreach (IOptionRelationship rule in option.Relationships.Where(r => r.RelationshipType == RelationshipType.Includes))
                {
                    Console.WriteLine("  it includes {0}", string.Join(", ", Options(rule).Select(o => o.Code + " (" + o.Description + ")")));
                }
                Console.WriteLine("  built now: {0}", string.Join(", ", first.GetOptions().Where(o => o.BuildState == OptionBuildState.BUILT).Select(o => o.Code)));
                // This is read after the build, so it shows the vehicle's price with the option
                // built.
                Console.WriteLine("  {0}: {1}", schema.Search(RetailPrice).Description, first.SchemaValues.First(v => v.SchemaElement.Id == RetailPrice).GetValue());
            }
            return 0;
        }

        /// <summary>The options a rule names, at any depth.</summary>
        private static IEnumerable<IOption> Options(IRelationshipNode node)
        {
            // Walks the tree depth-first: the node's own option (if it is an option node) comes
            // before those of its children.
            var optionNode = node as IRelationshipOptionNode;
            return (optionNode == null ? Enumerable.Empty<IOption>() : new[] { optionNode.Option }).Concat(node.Children.SelectMany(Options));
        }
    }
}
