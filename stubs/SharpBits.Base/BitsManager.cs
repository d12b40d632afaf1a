// Stands in for SharpBITS.Base, the .NET wrapper of the Windows Background Intelligent Transfer
// Service (BITS), which neither is served nor exists off Windows. A job's files are transferred in
// this process, one after the other on a background thread, once the job is resumed:
//   http:// and https:// with a GET (the server's Last-Modified becomes the file's write time, as
//   BITS does; credentials and proxy as the job says);
//   file:// and plain paths with a copy that keeps the write time.
// Then the job is Transferred, or in Error with the HRESULT BITS would give (an HTTP status s
// gives 0x80190000 + s, e.g. 0x80190194 for 404); the events the job's NotificationFlags ask for
// are raised on that thread.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace SharpBits.Base
{
    public enum JobType
    {
        Download,
        Upload,
        UploadReply
    }

    public enum JobPriority
    {
        ForeGround,
        High,
        Normal,
        Low
    }

    public enum JobState
    {
        Queued,
        Connecting,
        Transferring,
        Suspended,
        Error,
        TransientError,
        Transferred,
        Acknowledged,
        Cancelled
    }

    public enum ProxyUsage
    {
        Preconfig,
        NoProxy,
        Override,
        AutoDetect
    }

    [Flags]
    public enum NotificationFlags
    {
        JobTransferred = 1,
        JobErrorOccured = 2,
        NotificationDisabled = 4,
        JobModified = 8
    }

    public enum AuthenticationTarget
    {
        Server = 1,
        Proxy = 2
    }

    /// <summary>
    /// Creates the jobs and raises their events.
    /// </summary>
    public class BitsManager : IDisposable
    {
        public event EventHandler<BitsInterfaceNotificationEventArgs> OnInterfaceError;
        public event EventHandler<NotificationEventArgs> OnJobModified;
        public event EventHandler<NotificationEventArgs> OnJobTransferred;
        public event EventHandler<ErrorNotificationEventArgs> OnJobError;

        public BitsJob CreateJob(string displayName, JobType jobType)
        {
            // Only download jobs are made here. An upload or upload-reply job raises
            // OnInterfaceError and gives null, unlike BITS, which runs those job types too.
            if (jobType != JobType.Download)
            {
                OnInterfaceError?.Invoke(this, new BitsInterfaceNotificationEventArgs(null, unchecked((int)0x80070032), "Not supported", "The stand-in only downloads"));
                return null;
            }
            return new BitsJob(this, displayName);
        }

        internal void Raise(BitsJob job, bool failed)
        {
            if ((job.NotificationFlags & NotificationFlags.JobModified) != 0)
            {
                OnJobModified?.Invoke(this, new NotificationEventArgs(job));
            }
            if (failed && (job.NotificationFlags & NotificationFlags.JobErrorOccured) != 0)
            {
                OnJobError?.Invoke(this, new ErrorNotificationEventArgs(job));
            }
            if (!failed && (job.NotificationFlags & NotificationFlags.JobTransferred) != 0)
            {
                OnJobTransferred?.Invoke(this, new NotificationEventArgs(job));
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A download job: its files, credentials and proxy.
    /// </summary>
    public class BitsJob
    {
        private readonly BitsManager _manager;
        private readonly List<BitsFileInfo> _files = new List<BitsFileInfo>();
        private readonly List<BitsCredentials> _credentials = new List<BitsCredentials>();

        internal BitsJob(BitsManager manager, string displayName)
        {
            _manager = manager;
            DisplayName = displayName;
            State = JobState.Suspended;
            ProxySettings = new ProxySettings();
        }

        public string DisplayName { get; private set; }

        /// <summary>
        /// Priority, MinimumRetryDelay and NoProgressTimeout are only stored and are never read by
        /// the transfer. BITS uses them to schedule jobs and to retry after transient errors.
        /// </summary>
        public JobPriority Priority { get; set; }

        public uint MinimumRetryDelay { get; set; }

        public uint NoProgressTimeout { get; set; }

        public NotificationFlags NotificationFlags { get; set; }

        public ProxySettings ProxySettings { get; private set; }

        public JobState State { get; private set; }

        public BitsError Error { get; private set; }

        public uint ErrorCount { get; private set; }

        public void AddFiles(Collection<BitsFileInfo> files)
        {
            _files.AddRange(files);
        }

        public void AddCredentials(BitsCredentials credentials)
        {
            _credentials.Add(credentials);
        }

        /// <summary>Starts the transfer on a background thread.</summary>
        public void Resume()
        {
            // The job goes straight to Transferring and starts at once. BITS queues a resumed job
            // and transfers it within its own service.
            State = JobState.Transferring;
            new Thread(Transfer) { IsBackground = true, Name = "BITS " + DisplayName }.Start();
        }

        /// <summary>Ends the job; its files are in place already.</summary>
        public void Complete()
        {
            // BITS downloads to temporary files and renames them into place only on Complete. Here
            // each file is written under its final name as it arrives, so Complete only changes
            // the state.
            if (State == JobState.Transferred)
            {
                State = JobState.Acknowledged;
            }
        }

        public void Cancel()
        {
            // Only the state changes, and a running transfer goes on. BITS stops the transfer and
            // deletes the job's temporary files.
            State = JobState.Cancelled;
        }

        private void Transfer()
        {
            BitsFileInfo current = null;
            try
            {
                foreach (var file in _files)
                {
                    current = file;
                    Uri remote;
                    if (Uri.TryCreate(file.RemoteName, UriKind.Absolute, out remote) && (remote.Scheme == Uri.UriSchemeHttp || remote.Scheme == Uri.UriSchemeHttps))
                    {
                        Get(remote, file.LocalName);
                    }
                    else
                    {
                        string source = remote != null && remote.IsFile ? remote.LocalPath : file.RemoteName;
                        File.Copy(source, file.LocalName, true);
                        File.SetLastWriteTimeUtc(file.LocalName, File.GetLastWriteTimeUtc(source));
                    }
                }
                State = JobState.Transferred;
            }
            catch (Exception ex)
            {
                var status = (ex as WebException)?.Response as HttpWebResponse;
                Error = new BitsError(status != null ? unchecked((int)0x80190000) + (int)status.StatusCode : ex.HResult, ex.Message, current?.RemoteName);
                ErrorCount++;
                // Any failure ends the job in Error at once. BITS marks network failures as
                // TransientError and retries them.
                State = JobState.Error;
            }
            _manager.Raise(this, State == JobState.Error);
        }

        private void Get(Uri remote, string localName)
        {
            var request = (HttpWebRequest)WebRequest.Create(remote);
            var server = _credentials.FirstOrDefault(c => c.AuthenticationTarget == AuthenticationTarget.Server);
            if (server != null)
            {
                request.Credentials = new NetworkCredential(server.UserName, server.Password);
            }
            if (ProxySettings.ProxyUsage == ProxyUsage.NoProxy)
            {
                request.Proxy = null;
            }
            else if (ProxySettings.ProxyUsage == ProxyUsage.Override)
            {
                var proxy = new WebProxy("http://" + ProxySettings.ProxyList);
                var proxyCredentials = _credentials.FirstOrDefault(c => c.AuthenticationTarget == AuthenticationTarget.Proxy);
                if (proxyCredentials != null)
                {
                    proxy.Credentials = new NetworkCredential(proxyCredentials.UserName, proxyCredentials.Password);
                }
                request.Proxy = proxy;
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var body = response.GetResponseStream())
            {
                using (var local = File.Create(localName))
                {
                    body.CopyTo(local);
                }
                string modified = response.Headers[HttpResponseHeader.LastModified];
                DateTime written;
                if (modified != null && DateTime.TryParse(modified, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out written))
                {
                    File.SetLastWriteTimeUtc(localName, written);
                }
            }
        }
    }

    public class ProxySettings
    {
        public ProxyUsage ProxyUsage { get; set; }

        public string ProxyList { get; set; }

        public string ProxyBypassList { get; set; }

        /// <summary>Applies the settings to the job; here the job reads them when it transfers.</summary>
        public void Update()
        {
        }
    }

    public class BitsFileInfo
    {
        public BitsFileInfo(string remoteName, string localName)
        {
            RemoteName = remoteName;
            LocalName = localName;
        }

        public string RemoteName { get; private set; }

        public string LocalName { get; private set; }
    }

    public class BitsCredentials
    {
        public AuthenticationTarget AuthenticationTarget { get; set; }

        /// <summary>The scheme (Basic, NTLM, ...); any enum naming it, as the caller has one.</summary>
        public Enum AuthenticationScheme { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }

    public class BitsError
    {
        internal BitsError(int errorCode, string description, string contextDescription)
        {
            ErrorCode = errorCode;
            Description = description;
            ContextDescription = contextDescription;
        }

        public int ErrorCode { get; private set; }

        public string Description { get; private set; }

        public string ContextDescription { get; private set; }
    }

    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(BitsJob job)
        {
            Job = job;
        }

        public BitsJob Job { get; private set; }
    }

    public class ErrorNotificationEventArgs : NotificationEventArgs
    {
        public ErrorNotificationEventArgs(BitsJob job) : base(job)
        {
        }
    }

    public class BitsInterfaceNotificationEventArgs : NotificationEventArgs
    {
        public BitsInterfaceNotificationEventArgs(BitsJob job, int hresult, string message, string description) : base(job)
        {
            HResult = hresult;
            Message = message;
            Description = description;
        }

        public int HResult { get; private set; }

        public string Message { get; private set; }

        public string Description { get; private set; }
    }
}
