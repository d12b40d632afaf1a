namespace EVVOTIA.Shared.DataProvider
{
    /// <summary>An error of the data API, for one vehicle (Index) or the whole request.</summary>
    public class ErrorInfo
    {
        /// <summary>The HTTP status the API answered.</summary>
        public int StatusCode { get; set; }

        /// <summary>The API's response code, such as "WLTP401".</summary>
        public string ErrorCode { get; set; }

        public string Message { get; set; }

        /// <summary>The vehicle's index in the query result; null for the whole request.</summary>
        public int? Index { get; set; }

        /// <summary>The parameters of the EVVOTIA notification the error maps to.</summary>
        public object[] Parameters { get; set; }

        public SpecificErrors SpecificErrors { get; set; }
    }

    /// <summary>The detailed errors a source behind the API gave.</summary>
    public class SpecificErrors
    {
        public string ErrorSource { get; set; }

        public string[] Errors { get; set; }
    }
}
