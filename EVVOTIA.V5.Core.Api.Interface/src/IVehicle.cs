using System;
using System.Collections.Generic;

namespace EVVOTIA.V5.Core.Api.Interface
{
    /// <summary>
    /// A vehicle of a query result: its values, options and edits.
    /// </summary>
    public interface IVehicle
    {
        /// <summary>A user-defined vehicle, whose UID has fewer than six digits.</summary>
        bool IsUDV { get; }

        VehicleStatus Status { get; }

        /// <summary>The vehicle's index in the core's query result.</summary>
        int Index { get; }

        int UID { get; }

        /// <summary>The data date as yyyyMMdd.</summary>
        int DataDate { get; }

        IEnumerable<IValue> Header { get; }

        IEnumerable<IItemValue> Items { get; }

        IEnumerable<IAttributeValue> Attributes { get; }

        IEnumerable<IValue> SchemaValues { get; }

        IValue GetSchemaValue(int coreId);

        IValue RetrieveValues(ISchemaElement schemaElement);

        IEnumerable<IOption> GetOptions();

        IEnumerable<IOption> GetOptions(IItem item);

        IEnumerable<IOption> GetOptions(IEnumerable<IItem> items);

        IOption CreateOption(IItem item);

        void AddOption(IOption option);

        void UpdateOption(IOption option);

        void BuildOption(IEnumerable<IOption> options, OptionBuildWarning fn);

        void UnbuildOption(IEnumerable<IOption> options, OptionBuildWarning fn);

        bool ValidateForCommit();

        /// <summary>
        /// Saves the edited vehicle to the database, over the vehicle it came from (update) or as
        /// a new one (create); with no arguments as a new one, as the commit dialog proposes.
        /// Returns the saved vehicle's UID.
        /// </summary>
        int Commit(bool update = false, bool create = true, DateTime? histDate = null);

        void ClearWLTPEdits(bool createTimeStamb);

        void SaveVehicle();

        void DeleteVehicle();

        IVehicle Duplicate();

        /// <summary>Unbuilds every option of the vehicle.</summary>
        void RetrieveUnbuilt();
    }
}
