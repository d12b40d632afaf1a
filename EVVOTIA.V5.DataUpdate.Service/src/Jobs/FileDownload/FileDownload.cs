/*
 * Defines an exception that keeps a caller-supplied HRESULT code, plus a plain holder for one
 * download's source and destination paths.
 */
namespace EVVOTIA.V5.DataUpdate.Service.Jobs.FileDownload
{
    public class FileDownloaderException : System.Exception
    {
        /// <summary>
        /// The hresult argument defaults to 0 and is written into the inherited HResult property.
        /// </summary>
        public FileDownloaderException(string message, int hresult = 0) : base(message)
        {
            this.HResult = hresult;
        }

        public FileDownloaderException(string message, System.Exception innerException, int hresult = 0) : base(message, innerException)
        {
            this.HResult = hresult;
        }
    }

    public class FileDownload
    {
        public string SourcePath { get; set; }

        public string DestinationPath { get; set; }
    }
}
