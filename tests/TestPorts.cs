using System.Net;
using System.Net.Sockets;

namespace EVVOTIA.Tests
{
    /// <summary>Shared by the test projects (tests/Directory.Build.props links it into each).</summary>
    internal static class TestPorts
    {
        /// <summary>A port free on this machine, for a server a test starts.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
