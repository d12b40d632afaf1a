using System.Runtime.Serialization;

namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// The state of the Data Update service as a whole.
    /// </summary>
    [DataContract]
    public class ServiceStatus
    {
        /// <summary>
        /// The service's states. The parts also spell them as ServiceState, ServiceUpdateState,
        /// DataUpdateServiceState and ServiceStateEnum members, which are constants of this type.
        /// </summary>
        public enum ServiceState
        {
            Stopped = 0,
            Running = 1,
            Paused = 2,
            Downloading = 3,
            Installing = 4
        }

        [DataMember]
        public ServiceState State { get; set; }

        [DataMember]
        public ErrorCode Error { get; set; }

        public bool HasError
        {
            get { return Error != ErrorCode.NoError; }
        }

        [DataMember]
        public bool HasWarning { get; set; }

        /// <summary>Whether the service works without the remote update server.</summary>
        [DataMember]
        public bool IsOffline { get; set; }

        /// <summary>Whether the change came from the service itself rather than from a user.</summary>
        [DataMember]
        public bool FromService { get; set; }
    }

    /// <summary>The service states as the service's client interface spells them.</summary>
    public static class ServiceState
    {
        public const ServiceStatus.ServiceState ServiceStopped = ServiceStatus.ServiceState.Stopped;
    }

    /// <summary>The service states as the database job controller spells them.</summary>
    public static class ServiceUpdateState
    {
        public const ServiceStatus.ServiceState Stopped = ServiceStatus.ServiceState.Stopped;
    }

    /// <summary>The service states as the UI's system settings spell them.</summary>
    public static class DataUpdateServiceState
    {
        public const ServiceStatus.ServiceState STOPPED = ServiceStatus.ServiceState.Stopped;
        public const ServiceStatus.ServiceState RUNNING = ServiceStatus.ServiceState.Running;
        public const ServiceStatus.ServiceState PAUSED = ServiceStatus.ServiceState.Paused;
    }

    /// <summary>The service states as the UI's main window spells them.</summary>
    public static class ServiceStateEnum
    {
        public const ServiceStatus.ServiceState Running = ServiceStatus.ServiceState.Running;
        public const ServiceStatus.ServiceState Downloading = ServiceStatus.ServiceState.Downloading;
        public const ServiceStatus.ServiceState Installing = ServiceStatus.ServiceState.Installing;
    }
}
