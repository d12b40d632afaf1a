/*
 * Runs the client's own proxy, loaded in a separate application domain, against a
 * DataUpdateService created for each test instance. It checks status callbacks, stopping and
 * starting the service, file upload and download, and saving settings. The constructor builds the
 * client domain in a "client" folder under the service root and connects it. Dispose shuts the
 * client down and unloads its domain first, and the finally block disposes the service even if
 * either of those steps throws.
 */
using System;
using System.IO;
using System.Linq;
using EVVOTIA.V5.Shared.Messaging.MessageCodes;
using EVVOTIA.V5.Shared.Model.Proxy;
using Xunit;

namespace EVVOTIA.V5.DataUpdate.UI.Tests
{
    /// <summary>The client's service proxy and callback against the running Data Update service.</summary>
    public sealed class ServiceProxyTests : IDisposable
    {
        private readonly DataUpdateService _service = new DataUpdateService();
        private readonly ClientDomain _client;
        private readonly AppDomain _domain;

        public ServiceProxyTests()
        {
            _client = ClientDomain.Create(Path.Combine(_service.Root, "client"), out _domain);
            _client.Connect();
        }

        public void Dispose()
        {
            try
            {
                _client.ShutDown();
                AppDomain.Unload(_domain);
            }
            finally
            {
                _service.Dispose();
            }
        }

        [Fact]
        public void ServiceStatusReachesTheControllersMessengerAndServiceControlChangesIt()
        {
            Assert.True(_client.ChannelOK);
            // The refused licence's error is one the main view model re-installs the licence on.
            Assert.Equal("Running " + (int)NotificationCodes.DataUpdateLicenceInvalidForProduct, _client.Status(0));
            _client.StopService();
            // Status messages are counted in arrival order, so index 1 follows the stop and index
            // 2 follows the start; only the state word is checked.
            Assert.StartsWith("Stopped ", _client.Status(1));
            _client.StartService();
            Assert.StartsWith("Running ", _client.Status(2));
        }

        [Fact]
        public void ServiceTakesTheUploadOfADatabaseFile()
        {
            string file = Path.Combine(_service.Root, "UK.DBS");
            File.WriteAllText(file, "database UK");
            Assert.True(_client.Upload(file, "UK"));
            // Single fails unless exactly one UK.DBS exists anywhere under the program-data
            // folder.
            string uploaded = Directory.GetFiles(_service.ProgramData, "UK.DBS", SearchOption.AllDirectories).Single();
            Assert.Equal("database UK", File.ReadAllText(uploaded));
        }

        [Fact]
        public void ExportedUserDataIsDownloadedWhole()
        {
            string folder = Path.Combine(_service.ProgramData, "EVVOTIA", "DataUpdate", "UserData");
            Directory.CreateDirectory(folder);
            // The content is 20000 lines of 18 characters each, 360000 in all, so a download cut
            // short at any point fails the comparison.
            string content = string.Concat(Enumerable.Repeat("query;segment;udv\n", 20000));
            File.WriteAllText(Path.Combine(folder, "UK_export.dat"), content);
            Assert.Equal(content, _client.Download("UK_export.dat"));
        }

        [Fact]
        public void SavedSystemSettingsKeepTheUsersOwnProxyPasswordAndScheme()
        {
            // The returned string is the saved proxy password and scheme joined by a space. The
            // remote server's different password and Basic scheme must not replace them.
            Assert.Equal("proxy secret Ntlm", _client.SaveUserProxy("proxy secret", AuthenticationScheme.Ntlm));
        }
    }
}
