/*
 * Declares a disposable downloader for batches of file downloads that supports cancellation.
 */
using System;
using System.Collections.Generic;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.FileDownload
{
    public interface IFileDownloader : IDisposable
    {
        void Download(IEnumerable<FileDownload> fileDownloads);
        void Cancel();
    }
}
