using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using EVVOTIA.V5.DataUpdate.Service.Configuration;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.Shared.Model.Proxy;
using log4net;
using SharpBits.Base;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.FileDownload
{
	/// <summary>
	/// The file downloader class
	/// </summary>
	public class BitsFileDownloader : IFileDownloader
	{
		#region Members

		/// <summary>
		/// The BITS manager which is used to create the BITS job
		/// </summary>
		private readonly BitsManager _bitsManager = new BitsManager();

		/// <summary>
		/// Manual reset event used to signal that the BITS job has completed
		/// </summary>
		private ManualResetEvent _jobCompleted = new ManualResetEvent( false );

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of BITS FileDownloader
		/// </summary>
		/// <param name="configManager"></param>
		public BitsFileDownloader(IConfigurationManager configManager)
		{
			Throw.IfNull( configManager, "configManager" );

			_configManager = configManager;

			// Events are registered once per instance. Each handler checks the event's job against
			// _bitsJobName, so events for other BITS jobs are ignored.
			_bitsManager.OnInterfaceError += OnInterfaceError;

			_bitsManager.OnJobModified += OnJobModified;
			_bitsManager.OnJobTransferred += OnJobTransferred;
			_bitsManager.OnJobError += OnJobError;

			// 0 is cast straight to JobPriority in Download, where it means Foreground.
			Priority = 0;
			// BITS takes both retry values in seconds: a 60 s minimum between retries and 600 s
			// without progress.
			MinimumRetryDelay = 60;
			NoProgressTimeout = 600;
			// Seconds: 12 * 3600 = 43,200, which Download turns into 43,200,000 ms. Keep this
			// below 2,147,483 so that the millisecond product stays within int.
			DownloadWaitTimeout = 12*3600;
		}

		#endregion

		#region IFileDownloader Members

		/// <summary>
		/// Gets or sets the priority of the download
		/// </summary>
		/// <remarks>
		/// Possible values
		/// - 0: Foreground
		/// - 1: High
		/// - 2: Normal
		/// - 3: Low
		/// </remarks>
		public int Priority { get; set; }

		/// <summary>
		/// Gets or sets the minimum retry delay between job retries
		/// </summary>
		public uint MinimumRetryDelay { get; set; }

		/// <summary>
		/// Gets or sets the timeout between attempts to retry job
		/// if the consecutive attempts fail without transfer progress
		/// </summary>
		public uint NoProgressTimeout { get; set; }

		/// <summary>
		/// Gets or sets the BITS download timeout value (in seconds). 
		/// If the BITS download fails to complete within this time interval, a TimeoutException is thrown
		/// </summary>
		public int DownloadWaitTimeout { get; set; }

		/// <summary>
		/// Downloads providied files
		/// </summary>
		/// <param name="fileDownloads">The files to download</param>
		public void Download(IEnumerable<FileDownload> fileDownloads)
		{
			Throw.IfNull( fileDownloads, "fileDownloads" );

			_jobCompleted.Reset();

			// Get the file name to use as the BITS job name
			_bitsJobName = fileDownloads.First().SourcePath;

			// The job name is the first file's source path. IsExpectedJob matches events by this
			// name. First() throws InvalidOperationException on an empty sequence.
			var job = _bitsManager.CreateJob( _bitsJobName, JobType.Download );

			// The cast relies on 0-3 following JobPriority's order.
			job.Priority = (JobPriority)Priority;

			job.MinimumRetryDelay = MinimumRetryDelay;
			job.NoProgressTimeout = NoProgressTimeout;

			// Add user credentials to the BITS job
			AddCredentials( job, 
			                _configManager.SystemConfiguration.RemoteServerUserName,
			                _configManager.SystemConfiguration.RemoteServerPassword,
			                _configManager.SystemConfiguration.RemoteServerAuthenticationScheme,
			                AuthenticationTarget.Server);

			// Add proxy credentials to the BITS job
			AddCredentials( job,
			                _configManager.SystemConfiguration.ProxyUserName,
						    _configManager.SystemConfiguration.ProxyPassword,
						    _configManager.SystemConfiguration.ProxyAuthenticationScheme,
			                AuthenticationTarget.Proxy );

			// Set the proxy information for the job
			if ( _configManager.SystemConfiguration.ProxyType == ProxyType.NoProxy )
			{
				// A configured NoProxy lets BITS auto-detect. The BITS NoProxy setting is used
				// only for other proxy types, or for an HTTP/SOCKS proxy without a host or with a
				// port of 0 or less.
				job.ProxySettings.ProxyUsage = SharpBits.Base.ProxyUsage.AutoDetect;
			}
			else if ( ( _configManager.SystemConfiguration.ProxyType == ProxyType.HttpProxy ||
			            _configManager.SystemConfiguration.ProxyType == ProxyType.SocksProxy ) &&
			            !string.IsNullOrEmpty( _configManager.SystemConfiguration.ProxyHost ) &&
			            _configManager.SystemConfiguration.ProxyPort > 0 )
			{
				job.ProxySettings.ProxyUsage = SharpBits.Base.ProxyUsage.Override;
				// For example, host "proxy" and port 8080 give "proxy:8080".
				job.ProxySettings.ProxyList = string.Format( "{0}:{1}", _configManager.SystemConfiguration.ProxyHost,
				                                             _configManager.SystemConfiguration.ProxyPort );
			}
			else
			{
				job.ProxySettings.ProxyUsage = SharpBits.Base.ProxyUsage.NoProxy;
			}

			// Writes the usage and list chosen above to the job.
			job.ProxySettings.Update();

			// Select is lazy. ToList makes each file log once, here.
			var files = fileDownloads.Select( f =>
				{
					_log.InfoFormat( "Downloading file {0} to {1}", f.SourcePath, f.DestinationPath );
					return new BitsFileInfo( f.SourcePath, f.DestinationPath );
				} ).ToList();
			
			job.AddFiles( new Collection<BitsFileInfo>( files ) );

			// Without these flags BITS raises none of the three job events this class subscribes
			// to, and the wait below could only end by timeout or Cancel.
			job.NotificationFlags = NotificationFlags.JobTransferred |
			                        NotificationFlags.JobErrorOccured |
			                        NotificationFlags.JobModified;

			// A new BITS job starts suspended. No transfer begins until this call.
			job.Resume();

			// Wait for download to complete
			if ( !_jobCompleted.WaitOne( DownloadWaitTimeout * 1000 ) )
			{
				// Replaces any error recorded by the handlers.
				_exception = new TimeoutException( "Timed out waiting for download to complete" );
			}

			// Runs whether the wait ended by success, error, cancel or timeout, and before any
			// stored exception is thrown.
			job.Complete();

			// Throw exception if error occurred in event handling
			if ( _exception != null )
			{
				// Handler failures are recorded on BITS callback threads and only surface here, on
				// the caller's thread.
				throw _exception;
			}
		}

		/// <summary>
		/// Cancels all the downloads
		/// </summary>
		public void Cancel()
		{
			_jobCompleted.Set();
		}

		#endregion

		#region BITS Event Handlers

		/// <summary>
		/// Handles any BITS interface errors
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">The BITS interface notification event args</param>
		private void OnInterfaceError( object sender, BitsInterfaceNotificationEventArgs e )
		{
			var job = e.Job;

			if ( !IsExpectedJob( job ) ) return;

			// HResult and error codes are formatted as hexadecimal.
			_exception = new FileDownloaderException( string.Format("BITS interface error for job {0}. HResult=0x{1:X}. {2}. {3}",
			                                          job.DisplayName, e.HResult, e.Message, e.Description), e.HResult);

			_jobCompleted.Set();
		}

		/// <summary>
		/// Handles any BITS job modified events
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">The BITS event args</param>
		private void OnJobModified( object sender, NotificationEventArgs e )
		{
			try
			{
				var job = e.Job;

				if (!IsExpectedJob(job)) return;

				var state = job.State;

				_log.DebugFormat( "Job {0} updated. State={1}", job.DisplayName, state );

				// Only a final Error ends the wait.
				if (state == JobState.Error)
				{
					HandleJobError( job );
				}
				else if (state == JobState.TransientError)
				{
					// BITS keeps retrying after a transient error. The recorded exception is
					// thrown only if the job does not later report Transferred, which clears it.
					LogJobError( job );
				}
			}
			catch (NullReferenceException nex)
			{
				// This can occur when the job has been cancelled and disposed of but our exception handlers get called afterwards
				if (!_disposed)
				{
					// After Dispose this is expected, so it is not logged.
					_log.Warn("Unable to get job state as job is invalid", nex);
				}
			}
		}

		/// <summary>
		/// Handles any BITS job transferred events
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">The BITS event args</param>
		private void OnJobTransferred(object sender, NotificationEventArgs e)
		{
			var job = e.Job;

			if (!IsExpectedJob(job)) return;

			_log.InfoFormat( "Job {0} has completed successfully", job.DisplayName );

			// Clear the exception as we may have transient errors before we finally complete successfully
			_exception = null;

			_jobCompleted.Set();
		}

		/// <summary>
		/// Handles any BITS job error events
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">The BITS event args</param>
		private void OnJobError(object sender, ErrorNotificationEventArgs e)
		{
			var job = e.Job;

			if (!IsExpectedJob(job)) return;
				
			HandleJobError( job );
		}

		#endregion

		#region Private Methods
		/// <summary>
		/// Adds the specified credentials to the BITS job
		/// </summary>
		/// <param name="job">The BITS job</param>
		/// <param name="userName">The user name</param>
		/// <param name="password">The password</param>
		/// <param name="authenticationScheme">The authentication scheme</param>
		/// <param name="authenticationTarget">The authentication target</param>
		private static void AddCredentials(BitsJob job, string userName, string password, 
		                                   AuthenticationScheme authenticationScheme, AuthenticationTarget authenticationTarget)
		{
			// Credentials are added only when a scheme is set and both user name and password are
			// non-empty. Otherwise the job has no credentials for that target.
			if ( authenticationScheme == AuthenticationScheme.NoAuthentication ||
			     string.IsNullOrEmpty( userName ) || 
			     string.IsNullOrEmpty( password ) )
			{
				return;
			}

			job.AddCredentials( new BitsCredentials
				{
					AuthenticationTarget = authenticationTarget,
					AuthenticationScheme = authenticationScheme,
					UserName = userName,
					Password = password
				} );
		}

		/// <summary>
		/// Determines whether or not provided job is the expected job
		/// </summary>
		/// <param name="job">The job to check</param>
		/// <returns><c>true</c> if the the job is the expected job; otherwise <c>false</c></returns>
		private bool IsExpectedJob(BitsJob job)
		{
			// Null jobs never match.
			return !( job == null ) && job.DisplayName == _bitsJobName; 
		}

		/// <summary>
		/// Handles any BITS job error
		/// </summary>
		/// <param name="job">The BITS job</param>
		private void HandleJobError( BitsJob job )
		{
			LogJobError( job );

			_jobCompleted.Set();
		}

		/// <summary>
		/// Logs any errors associated with provided BITS job
		/// </summary>
		/// <param name="job">The BITS job</param>
		private void LogJobError( BitsJob job )
		{
			// With no error details, _exception is left as it was.
			if (job != null && job.Error != null)
			{
				_exception = new FileDownloaderException( string.Format( "Job {0} has failed {1} time(s). Error code=0x{2:X}. Context: {3} Description: {4}",
				                                                      job.DisplayName, job.ErrorCount, job.Error.ErrorCode,
				                                                      string.IsNullOrEmpty( job.Error.ContextDescription ) ? "N/A." : job.Error.ContextDescription,
				                                                      string.IsNullOrEmpty( job.Error.Description ) ? "N/A." : job.Error. Description ), job.Error.ErrorCode );

				_log.Error(_exception.Message);
			}
		}
		#endregion

		#region Dispose

		/// <summary>
		/// Disposes of any resources
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Disposes of any resources
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose( bool disposing )
		{
			// Check to see if Dispose has already been called
			if ( _disposed ) return;

			// Both the manager and the event belong to this instance, and each is disposed once.
			if ( disposing )
			{
				if (_bitsManager != null)
				{
					_bitsManager.Dispose();
				}

				if ( _jobCompleted != null )
				{
					_jobCompleted.Dispose();
				}
			}

			// Indicate that the instance has been disposed.
			_disposed = true;
		}

		#endregion

		#region Members

		/// <summary>
		/// Configuration manager
		/// </summary>
		private readonly IConfigurationManager _configManager;

		/// <summary>
		/// BITS job name, currently this equals the file being downloaded by the job
		/// </summary>
		private string _bitsJobName;

		/// <summary>
		/// Any exception thrown within the BITS event handlers that are called outside the
		/// main execution thread. If an exception is thrown the _jobCompleted event will 
		/// be set and the exception re-thrown within the main execution thread.
		/// </summary>
		private Exception _exception;

		/// <summary>
		/// Flag to determine if object has been disposed of
		/// </summary>
		private bool _disposed;

		/// <summary>
		/// Get an instance of the logger
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger( typeof ( BitsFileDownloader ) );

		#endregion
	}
}
