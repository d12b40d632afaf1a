/*
 * Drives the service lifecycle across a service job controller, a database job controller and a
 * client interface. All of these are required at construction. Start brings up service jobs, then
 * database jobs only if service jobs report Started, and then the client. Stop shuts down database
 * jobs, then service jobs, then the client. Pause and Continue touch only the service job
 * controller. Every entry point first sets FromService on the client.
 */
using EVVOTIA.V5.DataUpdate.Service.Client;
using EVVOTIA.V5.DataUpdate.Service.Controller;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.DataUpdate.Service.Jobs.FileDownload;
using EVVOTIA.V5.DataUpdate.Service.Listener;
using log4net;

namespace EVVOTIA.V5.DataUpdate.Service.Server
{
    public class DataUpdateServer : IDataUpdateServer
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(DataUpdateServer));
        private readonly IServiceJobController _serviceJobController;
        private readonly IDatabaseJobController _databaseJobController;
        private readonly IDataUpdateClient _clientInterface;
        private readonly IStatusListener _statusListener;

        public DataUpdateServer(IServiceJobController serviceJobController,
                                IDatabaseJobController databaseJobController,
                                IDataUpdateClient clientInterface,
                                IStatusListener statusListener)
        {
            // Each dependency is checked here, so a missing registration fails at resolve time
            // rather than at Start.
            Throw.IfNull(serviceJobController, "serviceJobController");
            Throw.IfNull(databaseJobController, "databaseJobController");
            Throw.IfNull(clientInterface, "clientInterface");
            Throw.IfNull(statusListener, "statusListener");

            _serviceJobController = serviceJobController;
            _databaseJobController = databaseJobController;
            _clientInterface = clientInterface;
            _statusListener = statusListener;
        }

        public void Start()
        {
            _clientInterface.FromService = true;
            _serviceJobController.Start();
            // If the service controller did not start, database jobs are skipped but the client is
            // still started.
            if (_serviceJobController.Started)
                _databaseJobController.Start();
            _clientInterface.Start();
        }

        public void Stop()
        {
            _clientInterface.FromService = true;
            // Database jobs stop before service jobs, the reverse of the start order.
            _databaseJobController.Stop();
            _serviceJobController.Stop(true);
            _clientInterface.Stop();
        }

        public void Pause()
        {
            _clientInterface.FromService = true;
            _serviceJobController.Pause();
        }

        public void Continue()
        {
            _clientInterface.FromService = true;
            _serviceJobController.Resume();
        }
    }
}
