using EVVOTIA.V5.DataUpdate.Service.Configuration;
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.DataUpdate.Shared;
using Quartz;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Database
{
    /// <summary>
    /// Exports user defined data to a file.
    /// </summary>    
    [DisallowConcurrentExecution]
    public class ExportUserDataJob : BaseUserDataJob
    {
        #region Methods

        /// <summary>
        /// Initializes a new instance of <see cref="ExportUserDataJob"/>.
        /// </summary>
        /// <param name="databaseManager">
        /// An instance implementing the <see cref="IDatabaseManager"/> interface.
        /// </param>
        /// <param name="configurationManager">
        /// An instance implementing the <see cref="IConfigurationManager"/> interface.
        /// </param>
        public ExportUserDataJob(IDatabaseManager databaseManager, IConfigurationManager configurationManager)
            : base(databaseManager, configurationManager)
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
            UserDataType userDataType = context.MergedJobDataMap.GetValue<UserDataType>(UserDataType);
            // The as cast gives null when the entry is missing or is another list type, and the
            // null is passed on to the export.
            List<DatabaseUserDataItem> items = context.MergedJobDataMap.Get(UserDataItems) as List<DatabaseUserDataItem>;
            string fileName = context.MergedJobDataMap.GetString(UserDataFilename);

            // Generate a filename if one wasn't passed in
            if (String.IsNullOrEmpty(fileName))
            {
                string userDataDir = _configurationManger.SystemConfiguration.DatabaseUserDataDirectory;

                Directory.CreateDirectory(userDataDir);

                // The name is the database name directly followed by a yyMMdd_HHmmss local-time
                // stamp, with no separator and no extension. The extension is chosen per data type
                // below.
                fileName = Path.Combine(userDataDir, string.Format("{0}{1}", databaseName, DateTime.Now.ToString("yyMMdd_HHmmss")));
            }

            // Any other data type exports nothing, but a result with the filename is still set.
            switch (userDataType)
            {
                case EVVOTIA.V5.DataUpdate.Shared.UserDataType.Vehicles:
                    // An extension the caller passed in is kept. A database name containing a dot
                    // also counts as an extension, so nothing is appended.
                    if (!Path.HasExtension(fileName))
                    {
                        fileName = Path.ChangeExtension(fileName, ".TFF");
                    }

                    _databaseManager.ExportUserDefinedVehicles(databaseName, fileName, items);
                    break;

                case EVVOTIA.V5.DataUpdate.Shared.UserDataType.Queries:
                case EVVOTIA.V5.DataUpdate.Shared.UserDataType.Segments:
                    if (!Path.HasExtension(fileName))
                    {
                        fileName = Path.ChangeExtension(fileName, ".EXP");
                    }

                    _databaseManager.ExportUserQueriesSegments(databaseName, fileName, items);
                    break;
            }

            context.Result = new UserDataJobResult
            {
                UserDataType = userDataType,
                UserDataFilename = fileName
            };
        }

        #endregion
    }
}
