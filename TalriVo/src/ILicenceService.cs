using System.Threading;
using System.Threading.Tasks;
using DocService;
using EVVOTIA.V5.Shared.Model;

namespace TalriVo
{
    /// <summary>
    /// The doc service's licensed components (LicenceService): the WLTP access check, its token and
    /// its package.
    /// </summary>
    public interface ILicenceService
    {
        /// <summary>Whether the last request got an answer from the doc service.</summary>
        bool ConnectedToDocService { get; }

        string ServiceEndPoint { get; }

        int LicenceNo { get; }

        /// <summary>The WLTP component the licence may use; null without access.</summary>
        Task<RemoteFile> CanAccessWLTP(string v5Version = null);

        Task<AccessInfo> GetWLTPToken(string v5Version = null);

        Task<bool> DownloadWLTPComponent(string dirPath, string fileName, CancellationToken token, string v5Version = null);

        bool InstallComponent(string sourcePath, string destPath);
    }
}
