using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.Shared.DataProvider
{
    /// <summary>
    /// A plug-in that gets external data for vehicles of a query result (the WLTP data) and writes
    /// it into them.
    /// </summary>
    public interface IDataProvider
    {
        /// <summary>The subscription key of the data API, from the access the doc service gives.</summary>
        string SubscriptionKey { get; set; }

        decimal ContractId { get; set; }

        /// <summary>An error for a vehicle or the whole request, with the EVVOTIA notification id it maps to (0: none).</summary>
        event Action<ErrorInfo, int> OnError;

        event Action<ProgressInfo> OnChanged;

        /// <summary>Gets the data of the vehicles; false when none came, Error then says why.</summary>
        Task<bool> GetDataAsync(ISubjectGroup subjectGroup, IEnumerable<IVehicle> vehicles, CancellationTokenSource cancellation, int timeout, int retry);

        /// <summary>Writes the data got into the vehicles.</summary>
        void UpdateVehicles(ISubjectGroup subjectGroup, IEnumerable<IVehicle> vehicles);

        /// <summary>The error that ended the last request.</summary>
        ErrorInfo Error { get; }

        /// <summary>The EVVOTIA notification id of Error (0: none).</summary>
        int EVVOTIANotificationID { get; }

        /// <summary>The data got, by Tuple&lt;int, int&gt; of the vehicle's index and UID.</summary>
        IDictionary<object, object> Data { get; }
    }

    /// <summary>How far a request has come; ProgressState is the language key of its text.</summary>
    public class ProgressInfo
    {
        public object ProgressState { get; set; }

        public int VehicleProcessed { get; set; }

        public int TotalVehicleToProcess { get; set; }
    }
}
