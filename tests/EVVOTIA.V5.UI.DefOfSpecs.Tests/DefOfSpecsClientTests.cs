using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using EVVOTIA.V5.UI.DefOfSpecs.Model;
using Microsoft.Win32;
using Xunit;
using static EVVOTIA.Tests.TestPorts;

namespace EVVOTIA.V5.UI.DefOfSpecs.Tests
{
    public class DefOfSpecsClientTests
    {
        [Fact]
        public void RefusedLicenceGetsNoPageAddressAndTheMonitorIsTold()
        {
            // The V5 Monitor's listener, on the port the V5 client's evvotia.ini gives.
            string v5 = Path.Combine(Path.GetTempPath(), "evvotia-defofspecs-" + Guid.NewGuid().ToString("N"));
            // Port 0 lets the system pick a port, and the ini written below gives that port to the
            // client as its notification port.
            var monitor = new TcpListener(IPAddress.Loopback, 0);
            monitor.Start();
            Directory.CreateDirectory(v5);
            File.WriteAllText(Path.Combine(v5, "evvotia.ini"), "[Configuration]\nBuild=5.2.1.0\n[V5Monitor]\nListenNotificationPort="
                + ((IPEndPoint)monitor.LocalEndpoint).Port + "\n");
            using (RegistryKey install = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\EVVOTIA\V5"))
            {
                install.SetValue("V5ClientPath", v5);
            }
            int port = FreePort();
            try
            {
                using (var servers = new RemoteServers.RemoteServers(port))
                {
                    servers.Start();
                    // The listener runs on its own task because the request below blocks; a single
                    // Read of up to 64 KB takes the notification.
                    Task<string> notification = Task.Run(() =>
                    {
                        using (TcpClient client = monitor.AcceptTcpClient())
                        {
                            var buffer = new byte[65536];
                            string text = Encoding.UTF8.GetString(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length));
                            client.GetStream().Write(Encoding.UTF8.GetBytes("+OK"), 0, 3);
                            return text;
                        }
                    });

                    string url = Request.InNewDomain().Send("http://127.0.0.1:" + port + "/DefOfSpecs/Token", "http://127.0.0.1:" + port + "/DefOfSpecs/Url");

                    Assert.Null(url);
                    // The user name 1234 is logged as the licence number, and no page address
                    // request follows the refusal.
                    Assert.Equal(new[] { "GET /DefOfSpecs/Token 1234" }, servers.Requests);
                    Assert.True(notification.Wait(TimeSpan.FromSeconds(30)));
                    Assert.Contains("<MessageId>61119</MessageId>", notification.Result);
                }
            }
            finally
            {
                monitor.Stop();
                // With false, DeleteSubKeyTree does not throw when the key is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\EVVOTIA\V5", false);
                Directory.Delete(v5, true);
            }
        }

        /// <summary>
        /// The request, in a domain of its own: the V5 Monitor client keeps the settings of the
        /// first domain that uses it, which the other tests of this process do not share.
        /// </summary>
        public class Request : MarshalByRefObject
        {
            public static Request InNewDomain()
            {
                string folder = Path.GetDirectoryName(typeof(Request).Assembly.Location);
                // The new domain's base folder is this assembly's folder, so the domain loads this
                // assembly and its references from there.
                AppDomain domain = AppDomain.CreateDomain("EVVOTIA.V5.UI.DefOfSpecs", null, new AppDomainSetup { ApplicationBase = folder });
                // Request derives from MarshalByRefObject, so the caller gets a proxy and Send
                // runs inside the new domain.
                return (Request)domain.CreateInstanceFromAndUnwrap(typeof(Request).Assembly.Location, typeof(Request).FullName);
            }

            public string Send(string licUrl, string baseUrl)
            {
                var details = new SpecificationDetails { UserName = "1234", Type = Model.Type.Cars, ItemSchemaId = 7, LanguageId = 19 };
                // Result blocks until the client's task ends, and ?. turns a null address into
                // null instead of throwing.
                return new DefOfSpecsClient(licUrl, baseUrl).GetDefOfSpecsUrl(details).Result?.ToString();
            }
        }
    }
}
