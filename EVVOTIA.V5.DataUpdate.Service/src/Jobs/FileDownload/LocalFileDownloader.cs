using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.FileDownload
{
	/// <summary>
	///     File downloader used to copy files from one destination to another. Note that it does not check or asses
	///     the data in any way. 
	/// </summary>
	public class LocalFileDownloader : IFileDownloader
	{
		#region Implementation of IFileDownloader
		/// <summary>
		/// Created per Download call. Cancel before the first Download does nothing.
		/// </summary>
		private CancellationTokenSource cts;
		/// <summary>
		///     Copies provided files
		/// </summary>
		/// <param name="fileDownloads">The files to copy</param>
		public void Download( IEnumerable<FileDownload> fileDownloads )
		{
			cts = new CancellationTokenSource();
			var options = new ParallelOptions();
			options.CancellationToken = cts.Token;
			// Files are copied concurrently. Cancelling stops new copies from starting and throws
			// OperationCanceledException; copies already running finish. Copy failures arrive
			// wrapped in an AggregateException.
			Parallel.ForEach( fileDownloads, options, fd =>
				{
					// Overwrites existing files. The destination directory must already exist.
					File.Copy( fd.SourcePath, fd.DestinationPath, true );
					_log.InfoFormat( "Copied file from: {0} to {1}", fd.SourcePath, fd.DestinationPath );
				} );
		}

		public void Cancel()
		{
			if (cts != null)
			{
				cts.Cancel();
			}
		}

		#endregion

		#region IDisposable

		/// <summary>
		///     Disposes of any resources
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		///     Disposes of any resources
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose( bool disposing )
		{
			// Check to see if Dispose has already been called
			if ( _disposed )
				return;

			if ( disposing )
			{
				if (cts != null)
				{
					cts.Dispose();
				}
			}

			// Indicate that the instance has been disposed.
			_disposed = true;
		}

		#endregion

		#region Members

		/// <summary>
		///     Flag to determine if object has been disposed of
		/// </summary>
		private bool _disposed;

		/// <summary>
		///     Get an instance of the logger
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger( typeof ( LocalFileDownloader ) );

		#endregion
	}
}
