using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using log4net;
using Quartz;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.FileDownload
{
	/// <summary>
	/// Quartz job to download providied files using provided file downloader
	/// </summary>
	[DisallowConcurrentExecution]
	public class FileDownloadJob : IJob, IDisposable
	{
		#region Constants

		/// <summary>
		/// Key to obtain list of files to download from job data map
		/// </summary>
		public const string FileDownloadList = "File.Download.List";

		/// <summary>
		/// Key to determine if existing files should be overwritten
		/// </summary>
		public const string OverwriteFiles = "Overwrite.Files";
		#endregion

		#region Constructors

		/// <summary>
		/// Initialises this instance of FileDownloadJob
		/// </summary>
		/// <param name="fileDownloader">The file downloader to use</param>
		public FileDownloadJob( IFileDownloader fileDownloader )
		{
			Throw.IfNull( fileDownloader, "fileDownloader" );

			_fileDownloader = fileDownloader;
		}

		#endregion

		#region Implementation of IJob

		/// <summary>
		/// Called when Quartz scheduler attempts to run the job
		/// </summary>
		/// <param name="context">The job execution context</param>
		public async Task Execute(IJobExecutionContext context)
		{
			// The map must hold a FileDownload[] under FileDownloadList.
			var fileDownloads = context.MergedJobDataMap.GetValue<FileDownload[]>( FileDownloadList );

			var overwriteFiles = context.MergedJobDataMap.GetBoolean( OverwriteFiles );

            //determine if we are overwriting files or not
            if (!overwriteFiles)
            {
                // ToArray evaluates File.Exists once per file, before the directories are
                // prepared.
                fileDownloads = fileDownloads.Where(f => !File.Exists(f.DestinationPath)).ToArray();
            }

            fileDownloads = fileDownloads.Where(x => x.DestinationPath != string.Empty).ToArray();

            //check to make sure there is at least one file to download
            if (!fileDownloads.Any())
			{
				_log.Info("No files to download");
				return;
			}

			// Determine if any directories / files need to be created / deleted before we can carry out the download
			foreach ( var fileDownload in fileDownloads )
			{
				// Ensure the destination directory exists
				string dir = Path.GetDirectoryName(fileDownload.DestinationPath);
				// GetDirectoryName gives an empty string for a bare file name and null for a root,
				// so no directory is created for either.
				if (!string.IsNullOrEmpty(dir))
				{
                    // Creates any missing parent folders and does nothing when the folder already
                    // exists.
                    Directory.CreateDirectory(dir);
				}

                // Check if existing file is 'readonly'
                if (File.Exists(fileDownload.DestinationPath) && (File.GetAttributes(fileDownload.DestinationPath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // An overwrite of a read-only file fails, so the flag is cleared first. Normal
                    // also clears every other attribute, such as Hidden or Archive.
                    File.SetAttributes(fileDownload.DestinationPath, FileAttributes.Normal);
                }
			}

			// Download files; an interrupt from the scheduler arrives through the context's token
            using (context.CancellationToken.Register(Interrupt))
            {
                _fileDownloader.Download(fileDownloads);
            }
		}

		/// <summary>
		/// Called through the job's cancellation token when the scheduler interrupts the job.
		/// </summary>
		public void Interrupt()
		{
			// Runs on the thread that interrupts the job, while Execute may still be blocked
			// inside Download.
			_fileDownloader.Cancel();
			_log.Warn("Job has been interrupted");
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

			// The job owns the downloader it was given and disposes it, so one downloader must not
			// be shared between jobs.
			if ( disposing && _fileDownloader != null )
			{
				_fileDownloader.Dispose();
			}

			// Indicate that the instance has been disposed.
			_disposed = true;
		}

		#endregion

		#region Members

		/// <summary>
		/// Flag to determine if object has been disposed of
		/// </summary>
		private bool _disposed;
		
		/// <summary>
		/// The file downloader to use
		/// </summary>
		private readonly IFileDownloader _fileDownloader;
		
		/// <summary>
		/// Get an instance of the logger
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger( typeof ( FileDownloadJob ) );

		#endregion
	}
}
