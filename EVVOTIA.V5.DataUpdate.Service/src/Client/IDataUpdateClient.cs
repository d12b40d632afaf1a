namespace EVVOTIA.V5.DataUpdate.Service.Client
{
    public interface IDataUpdateClient
    {
        /// <summary>
        /// Flags whether the client acts for the service; status ids 22090 and 22092 are remapped
        /// only when this flag is false.
        /// </summary>
        bool FromService { get; set; }

        /// <summary>
        /// Starts the data update controller.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the data update controller.
        /// </summary>
        void Stop();
    }
}
