/*
 * Declares licence and procedure operations: asynchronous lookups (a pair of optional dates, the
 * licensed procedures, whether a file may run, a file date, an INI translation by file, method and
 * ISO language), cancellable procedure and V5 update downloads, a V5 update listing, and
 * synchronous zip processing, install and uninstall that report success as bool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using EVVOTIA.V5.V5Monitor.Service.Models;
using DocService;
using System.Collections.Generic;

namespace EVVOTIA.V5.V5Monitor.Service
{
    public interface ILicenceService
    {
        Task<Tuple<DateTime?, DateTime?>> GetProcedureInfo(string procedure);

        Task<IList<ProcedureInfo>> GetLicensedProcedures();

        Task<bool> CanRunProcedure(string fileName);

        Task<DateTime?> GetProcedureFileDate(string filename);

        Task<string> GetProcedureINITranslation(string file, string method, string isoLanguage);

        /// <summary>
        /// v5Version may be omitted and is then null.
        /// </summary>
        Task<bool> DownloadProcedure(string dirPath, string name, CancellationToken token, string v5Version = null);

        List<Manifest> ProcessZipFile(string sourcePath, string name);
        bool InstallProcedure(string sourcePath, string name, string installPath, bool register);
        bool UninstallProcedure(string installPath, string name);

        bool ConnectedToDocService { get; }
        string ServiceEndPoint { get; }

        Task<IList<V5UpdateInfo>> GetAvailableV5Updates(string version, string v5clientpatchcode, string duclientpatchcode, string duservicepatchcode, bool? isx64Bit);
        Task<bool> DownloadV5Update(string dirPath, string name, CancellationToken token, string v5Version = null);
    }
}
