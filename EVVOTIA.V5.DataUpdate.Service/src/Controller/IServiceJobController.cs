namespace EVVOTIA.V5.DataUpdate.Service.Controller
{
    using System;
    using System.Collections.Generic;
    using EVVOTIA.V5.DataUpdate.Shared;

    /// <summary>
    /// Controller defining the methods required for checking for service updates.
    /// </summary>
    public interface IServiceJobController
    {
        #region Events

        /// <summary>
        /// Event emitted whenever the service begins and ends retrieval of update status
        /// </summary>
        event Action RemoteStatusUpdate;

        /// <summary>
        /// Event that is triggered when status updates occur.
        /// </summary>
        event Action<ServiceStatus> ServiceStatusUpdate;

        #endregion

        #region Member methods

        /// <summary>
        /// Starts the data update job controller.
        /// </summary>
        /// <remarks>Might yield an exception on startup as well.</remarks>
        void Start();

        /// <summary>
        /// Stops the job controller.
        /// </summary>
        void Stop(bool shutdownScheduler);

        /// <summary>
        /// Pauses the data update job controller
        /// </summary>
        void Pause();

        /// <summary>
        /// Resumes the data update job controller.
        /// </summary>
        void Resume();

        /// <summary>
        /// Determines whether the data update job controller started successfully.
        /// </summary>
        /// <value><c>true</c> if the service started successfully, otherwise <c>false</c></value>
        bool Started { get; }

        /// <summary>
        /// Determines whether the data update job controller has received updates.
        /// </summary>
        /// <value><c>true</c> if there are updates, otherwise <c>false</c>.</value>
        bool HasUpdates { get; }

        /// <summary>
        /// Retrieves updates from remote server.
        /// </summary>
        /// <value>The updates.</value>
        IEnumerable<IUpdateItem> Updates { get; }


        /// <summary>
        /// Converts into service status.
        /// </summary>
        /// <returns>ServiceStatus.</returns>
        ServiceStatus Status { get; }

        /// <summary>
        /// Indicates whether the status event listeners are notified of service status updates
        /// </summary>
        /// <value><c>true</c> if the status event listeners are notified; otherwise, <c>false</c>.</value>
        bool SkipStatusChange { get; set; }
        #endregion
    }

}
