// Stands in for the EVVOTIA remote servers, which cannot be reached from here: the licence server,
// whose validation always refuses, the usage statistics service, and the servers of the V5 Monitor
// service (doc service, access token, statistics and alerts APIs) and the Definition of Specifications
// API, which refuse every licence, and
// the update server of the Data Update service, which serves the files of a folder. It listens on
// http://127.0.0.1:{port}/ only.
//
//   mono EVVOTIA.RemoteServers.exe [port (18085)] [seconds to run at most (3600)] [updates folder]
//
// It stops when its standard input closes, on a request to /Stop, or when the time is up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace EVVOTIA.RemoteServers
{
    /// <summary>
    /// The HTTP stand-in:
    /// POST /Licence/Validate answers 401 with "MessageCode=61036" and "MessageInformation={licence number}";
    /// POST /Statistics counts what it gets and answers 200; GET /Statistics answers the count;
    /// /Stop stops it.
    /// The V5 Monitor's servers check the Basic credentials "{LicenceNo}:{LicenceCode}" and refuse the
    /// licence, 401 with "MessageCode=61036" and "MessageInformation={licence number}" (without
    /// credentials: 401 asking for them): the doc service (/DocService/...), the access token of the
    /// statistics and alerts APIs (GET /Licence/Token) and the licence check (/Licence/LimitedCheck);
    /// so does the Definition of Specifications API (GET /DefOfSpecs/Token, POST /DefOfSpecs/Url).
    /// As no token is ever given, the statistics API (POST /UsageStatistics) and the alerts API
    /// (POST /Alerts/notifications, /Alerts/group/notifications) refuse every request, 401.
    /// The update server: GET /Updates/{path} answers the file {path} of UpdatesFolder, its write
    /// time as Last-Modified (404 when there is none).
    /// Requests lists what was asked, "{method} {path} {licence number}".
    /// </summary>
    public class RemoteServers : IDisposable
    {
        public const int DefaultPort = 18085;
        public const int LicenceRefusedCode = 61036;

        private readonly HttpListener _listener = new HttpListener();
        private readonly ManualResetEvent _stopped = new ManualResetEvent(false);
        private int _statistics;
        private readonly List<string> _requests = new List<string>();

        public RemoteServers(int port)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        /// <summary>The folder the update server serves; none when null.</summary>
        public string UpdatesFolder { get; set; }

        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            int seconds = args.Length > 1 ? int.Parse(args[1]) : 3600;
            using (var servers = new RemoteServers(port) { UpdatesFolder = args.Length > 2 ? Path.GetFullPath(args[2]) : null })
            {
                servers.Start();
                Console.WriteLine("EVVOTIA remote servers stand-in on http://127.0.0.1:{0}/ for at most {1} s", port, seconds);
                new Thread(() =>
                {
                    while (Console.In.ReadLine() != null)
                    {
                    }
                    servers.Stop();
                }) { IsBackground = true }.Start();
                servers._stopped.WaitOne(TimeSpan.FromSeconds(seconds));
            }
            Console.WriteLine("EVVOTIA remote servers stand-in stopped");
            return 0;
        }

        /// <summary>The requests received so far, "{method} {path} {licence number of the Basic credentials}".</summary>
        public string[] Requests
        {
            get
            {
                lock (_requests)
                {
                    return _requests.ToArray();
                }
            }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _stopped.Set();
            _listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private void Serve()
        {
            while (!_stopped.WaitOne(0))
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    // Mono's listener answers some requests itself (a POST without a length gets
                    // 411) and hands them on closed; the next request is served all the same.
                    Console.WriteLine("{0} {1}: {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, ex.Message);
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.TrimEnd('/');
            string body;
            using (var reader = new StreamReader(context.Request.InputStream))
            {
                body = reader.ReadToEnd();
            }
            Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, path, body);
            lock (_requests)
            {
                _requests.Add(context.Request.HttpMethod + " " + path + " " + LicenceNumber(context.Request));
            }
            if (path.Equals("/Licence/Validate", StringComparison.OrdinalIgnoreCase))
            {
                Answer(context, 401, "MessageCode=" + LicenceRefusedCode + "\nMessageInformation=" + LicenceNumber(context.Request) + "\n");
            }
            else if (path.Equals("/Statistics", StringComparison.OrdinalIgnoreCase))
            {
                _statistics += context.Request.HttpMethod == "POST" ? 1 : 0;
                Answer(context, 200, context.Request.HttpMethod == "POST" ? "OK" : _statistics.ToString());
            }
            else if (path.StartsWith("/DocService/", StringComparison.OrdinalIgnoreCase)
                || path.Equals("/Licence/Token", StringComparison.OrdinalIgnoreCase)
                || path.Equals("/Licence/LimitedCheck", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/DefOfSpecs/", StringComparison.OrdinalIgnoreCase))
            {
                string licence = LicenceNumber(context.Request);
                bool given = licence.Length > 0 && licence.All(char.IsDigit);
                if (!given)
                {
                    // Asks for them, so that clients holding credentials (WebClient) send them.
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"EVVOTIA\"");
                }
                Answer(context, 401, given
                    ? "MessageCode=" + LicenceRefusedCode + "\nMessageInformation=" + licence + "\n"
                    : "Basic credentials {licence number}:{licence code} required");
            }
            else if (path.Equals("/UsageStatistics", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/Alerts/", StringComparison.OrdinalIgnoreCase))
            {
                Answer(context, 401, "Bearer token required");
            }
            else if (path.StartsWith("/Updates/", StringComparison.OrdinalIgnoreCase) && context.Request.HttpMethod == "GET")
            {
                string file = UpdatesFolder == null ? null : Path.Combine(UpdatesFolder, Uri.UnescapeDataString(path.Substring("/Updates/".Length)));
                if (file == null || !File.Exists(file))
                {
                    Answer(context, 404, "Not found");
                    return;
                }
                byte[] content = File.ReadAllBytes(file);
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/octet-stream";
                context.Response.Headers[HttpResponseHeader.LastModified] = File.GetLastWriteTimeUtc(file).ToString("r");
                context.Response.ContentLength64 = content.Length;
                context.Response.OutputStream.Write(content, 0, content.Length);
                context.Response.Close();
            }
            else if (path.Equals("/Stop", StringComparison.OrdinalIgnoreCase))
            {
                Answer(context, 200, "Stopping");
                Stop();
            }
            else
            {
                Answer(context, 404, "Not found");
            }
        }

        /// <summary>The licence number of the request's Basic authentication "{LicenceNo}:{LicenceCode}".</summary>
        private static string LicenceNumber(HttpListenerRequest request)
        {
            string authorization = request.Headers["Authorization"] ?? string.Empty;
            if (!authorization.StartsWith("Basic "))
            {
                return string.Empty;
            }
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(':')[0];
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }

        private static void Answer(HttpListenerContext context, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
