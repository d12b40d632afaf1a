using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.DataUpdate.UI.Helper;
using EVVOTIA.V5.DataUpdate.UI.Interface;
using EVVOTIA.V5.Shared.Model.Proxy;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.Settings.Proxy;
using EVVOTIA.V5.Shared.UI.BaseVM.VMMessenger;

namespace EVVOTIA.V5.DataUpdate.UI.Tests
{
    /// <summary>
    /// The client's own classes in an application domain whose configuration is the program's
    /// EVVOTIA.V5.DataUpdate.UI.exe.config: DependencyFactory builds the container from its
    /// &lt;unity&gt; section, and the service proxy finds the service's endpoints there. What crosses
    /// to the tests are plain values.
    /// </summary>
    public sealed class ClientDomain : MarshalByRefObject
    {
        private readonly List<ServiceStatus> _statuses = new List<ServiceStatus>();
        private IDataUpdateServiceProxy _proxy;

        /// <summary>
        /// A new domain in a copy of the tests' folder (Mono does not run the same files loaded
        /// in two domains reliably), with this class loaded in it.
        /// </summary>
        public static ClientDomain Create(string folder, out AppDomain domain)
        {
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(typeof(ClientDomain).Assembly.Location)))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            var setup = new AppDomainSetup
            {
                ApplicationBase = folder,
                ConfigurationFile = Path.Combine(folder, "EVVOTIA.V5.DataUpdate.UI.exe.config")
            };
            domain = AppDomain.CreateDomain("EVVOTIA.V5.DataUpdate.UI", null, setup);
            return (ClientDomain)domain.CreateInstanceFromAndUnwrap(Path.Combine(folder, Path.GetFileName(typeof(ClientDomain).Assembly.Location)), typeof(ClientDomain).FullName);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// As the main view model does: the controller's messenger takes the service's status
        /// messages, then the data layer's proxy is resolved, which connects and subscribes.
        /// </summary>
        public void Connect()
        {
            DependencyFactory.Resolve<IDataUpdateController>().Messenger.Register(MessageTypes.MSG_SYSTEMSTATUSCHANGE, m =>
            {
                lock (_statuses)
                {
                    _statuses.Add((ServiceStatus)m.Payload);
                    Monitor.PulseAll(_statuses);
                }
            });
            _proxy = DependencyFactory.Resolve<IDataUpdateServiceProxy>();
        }

        public bool ChannelOK => _proxy.IsChannelStateOK();

        public void StopService() => _proxy.StopDataUpdateService();

        public void StartService() => _proxy.StartDataUpdateService();

        /// <summary>The state and error (as the number the main view model compares) of the status message number <paramref name="index"/> (from 0) that reached the messenger.</summary>
        public string Status(int index)
        {
            lock (_statuses)
            {
                while (_statuses.Count <= index)
                {
                    if (!Monitor.Wait(_statuses, 10000))
                    {
                        return "none";
                    }
                }
                return _statuses[index].State + " " + (int)_statuses[index].Error;
            }
        }

        /// <summary>The manual install's upload of a database file the service cannot reach.</summary>
        public bool Upload(string file, string databaseCode)
        {
            return _proxy.FileUpload(new UploadFile
            {
                Filename = Path.GetFileName(file),
                Path = Path.GetDirectoryName(file),
                Type = FileType.DatabaseFile,
                DatabaseCode = databaseCode,
                LastWriteTimeUtc = File.GetLastWriteTimeUtc(file),
                FileStream = File.OpenRead(file)
            });
        }

        /// <summary>The export's download of a user-data file, read to its end.</summary>
        public string Download(string fileName)
        {
            using (var reader = new StreamReader(_proxy.DownloadFile(fileName)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The system settings saved with the user's own proxy, whose password and scheme differ
        /// from the remote server's: the proxy password and scheme the user's profile then holds.
        /// </summary>
        public string SaveUserProxy(string password, AuthenticationScheme scheme)
        {
            SystemConfiguration configuration = _proxy.GetSystemSettings();
            configuration.ProxyType = ProxyType.User;
            configuration.ProxyPassword = password;
            configuration.ProxyAuthenticationScheme = scheme;
            configuration.RemoteServerPassword = "server " + password;
            configuration.RemoteServerAuthenticationScheme = AuthenticationScheme.Basic;
            _proxy.SaveSystemConfiguration(configuration);
            var saved = new UserProxySettings(new EVVOTIASettingsProvider(null, UserProfileManager.GetUserProfilePath()), true, true);
            return saved.ProxyPassword + " " + saved.ProxyAuthenticationScheme;
        }

        public void ShutDown() => _proxy.ShutDown();
    }
}
