// Stands in for the WLTP data plug-in (EVVOTIA.WLTP.Client.UI.dll, not served), which gets the WLTP
// data of vehicles from the WLTP API with the subscription the doc service gives the licence. The
// API cannot be reached from here and no subscription is ever given (the doc service refuses every
// licence), so the API refuses each vehicle as it does a vehicle the subscription does not cover:
// status 401, and no data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EVVOTIA.Shared.DataProvider;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.WLTP.Client.UI
{
    public class WltpClient : IDataProvider, IWLTPDataHelper
    {
        public string SubscriptionKey { get; set; }

        public decimal ContractId { get; set; }

        public event Action<ErrorInfo, int> OnError;

        public event Action<ProgressInfo> OnChanged;

        public ErrorInfo Error { get; private set; }

        public int EVVOTIANotificationID { get; private set; }

        public IDictionary<object, object> Data { get; } = new Dictionary<object, object>();

        public Task<bool> GetDataAsync(ISubjectGroup subjectGroup, IEnumerable<IVehicle> vehicles, CancellationTokenSource cancellation, int timeout, int retry)
        {
            Data.Clear();
            foreach (var vehicle in vehicles.Where(v => !cancellation.IsCancellationRequested))
            {
                OnError?.Invoke(new ErrorInfo { StatusCode = 401, ErrorCode = "WLTP401", Index = vehicle.Index, Message = "The WLTP subscription does not cover vehicle " + vehicle.UID + "." }, 0);
            }
            Error = new ErrorInfo { StatusCode = 401, ErrorCode = "WLTP401", Message = "The WLTP API refused the subscription." };
            return Task.FromResult(false);
        }

        public void UpdateVehicles(ISubjectGroup subjectGroup, IEnumerable<IVehicle> vehicles)
        {
        }

        /// <summary>No data is ever given, so none names a colour or trim.</summary>
        public ColourAndTrimDetails GetColourAndTrimDetails(string data)
        {
            return null;
        }
    }
}
