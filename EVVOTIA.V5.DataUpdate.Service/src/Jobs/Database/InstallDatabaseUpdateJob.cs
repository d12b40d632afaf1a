using EVVOTIA.V5.DataUpdate.Service.Configuration;
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.DataUpdate.Shared;
using Quartz;
using System;
using System.IO;
using System.ServiceModel;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.Shared.Model;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Database
{
    /// <summary>
    /// Installs database updates.
    /// </summary>    
    [DisallowConcurrentExecution]
    public class InstallDatabaseUpdateJob : BaseInstallJob
    {
        #region Methods

        /// <summary>
        /// Initializes a new instance of <see cref="InstallDatabaseUpdateJob"/>.
        /// </summary>
        /// <param name="databaseManager">
        /// An instance implementing the <see cref="IDatabaseManager"/> interface.
        /// </param>
        /// <param name="configurationManager">
        /// An instance implementing the <see cref="IConfigurationManager"/> interface.
        /// </param>
        /// <param name="licManager"></param>
        public InstallDatabaseUpdateJob(IDatabaseManager databaseManager, IConfigurationManager configurationManager, ILicenceManager licManager)
            : base(databaseManager, configurationManager, licManager)
        {
        }

        /// <summary>
        /// Implementation of <see cref="IJob"/>.
        /// Called by the <see cref="IScheduler" /> when a
        /// <see cref="ITrigger" /> fires that is associated with the
        /// <see cref="IJob" />.
        /// </summary>
        public override async Task Execute(IJobExecutionContext context)
        {
            string databaseName = context.MergedJobDataMap.GetValue<string>(DatabaseName);
            // Files are installed in array order. A failed file throws and the later files are not
            // attempted.
            string[] fileNames = context.MergedJobDataMap.GetValue<string[]>(InstallFiles);
            bool deleteFiles = context.MergedJobDataMap.GetValue<bool>(ArchiveFiles);
            bool autoInstall = context.MergedJobDataMap.GetBoolean(AutoInstall);

            string updatesPath = _configurationManger.SystemConfiguration.UpdatesInstallDirectory;

            Directory.CreateDirectory(updatesPath); // Ensure that the directory exists

            foreach(string file in fileNames)
            {
                // The copy keeps only the file name, so two sources with the same name overwrite
                // each other's copy.
                string filename = Path.GetFileName(file);
                string fullName = Path.Combine(updatesPath, filename);

                // The copy is outside the try, so a failed copy skips the cleanup and the
                // exception propagates.
                File.Copy(file, fullName, true);            
                try
                {
                    _log.InfoFormat("Installing update {0} on database {1}", fullName, databaseName);

                    // A false return becomes a JobExecutionException, which stops the loop.
                    if (!_databaseManager.InstallUpdate(databaseName, fullName, _configurationManger.SystemConfiguration.DatabaseInstallTimeoutSeconds, autoInstall))
                    {
                        throw new JobExecutionException(string.Format("Failed to install update {0} on database {1}", fullName, databaseName));
                    }
                }
                finally
                {
                    // Runs after success or failure. Only the copy is removed; the source file
                    // stays.
                    DeleteFile(fullName);
                }
            }                             
        }

        
        /// <summary>
        /// Logs instead of throwing, so a delete failure inside the finally cannot replace the
        /// install exception.
        /// </summary>
        private void DeleteFile(string fileName)
        {
            try
            {
                File.Delete(fileName);
            }
            catch (Exception e)
            {
                _log.Warn(string.Format("Failed to delete file {0}", fileName), e);
            }
        }
        #endregion
    }
}
