using EVVOTIA.V5.DataUpdate.Service.Configuration;
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.DataUpdate.Shared;
using Quartz;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Database
{
    /// <summary>
    /// Imports user defined data from a file.
    /// </summary>    
    [DisallowConcurrentExecution]
    public class ImportUserDataJob : BaseUserDataJob
    {
        /// <summary>
        /// Job data key. Only queries and segments imports read it; vehicle imports ignore it.
        /// </summary>
        public const string UserDataOverwrite = "User.Data.Overwrite";

        #region Methods

        /// <summary>
        /// Initializes a new instance of <see cref="ImportUserDataJob"/>.
        /// </summary>
        /// <param name="databaseManager">
        /// An instance implementing the <see cref="IDatabaseManager"/> interface.
        /// </param>
        /// <param name="configurationManager">
        /// An instance implementing the <see cref="IConfigurationManager"/> interface.
        /// </param>
        public ImportUserDataJob(IDatabaseManager databaseManager, IConfigurationManager configurationManager)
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
            // Used exactly as given. Unlike export, no filename is generated and no extension is
            // added.
            string fileName = context.MergedJobDataMap.GetValue<string>(UserDataFilename);
            // The as cast gives null when the entry is missing or is another list type.
            List<DatabaseUserDataItem> items = context.MergedJobDataMap.Get(UserDataItems) as List<DatabaseUserDataItem>;
            bool overwrite = context.MergedJobDataMap.GetValue<bool>(UserDataOverwrite);

            // Any other data type imports nothing, but a result with the filename is still set.
            switch (userDataType)
            {
                case EVVOTIA.V5.DataUpdate.Shared.UserDataType.Queries:
                case EVVOTIA.V5.DataUpdate.Shared.UserDataType.Segments:
                    _databaseManager.ImportUserQueriesSegments(databaseName, fileName, overwrite, items);
                    break;

                case EVVOTIA.V5.DataUpdate.Shared.UserDataType.Vehicles:
                    _databaseManager.ImportUserDefinedVehicles(databaseName, fileName, items);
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
