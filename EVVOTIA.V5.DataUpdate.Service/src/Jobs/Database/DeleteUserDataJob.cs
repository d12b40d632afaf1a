/*
 * Deletes the user data items named in the job data (user-defined vehicles, or queries and
 * segments) from a named database. Before deleting, it exports a backup to a timestamped file when
 * the system configuration asks for one. The inputs come from the merged job data map, and the
 * result records the data type that was handled.
 */
using System;
using System.Collections.Generic;
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.DataUpdate.Shared;
using Quartz;
using Quartz.Util;
using EVVOTIA.V5.DataUpdate.Service.Configuration;
using System.Linq;
using System.IO;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Database
{
    /// <summary>
    /// The inputs are read from MergedJobDataMap, so the trigger's data map can supply or override
    /// them.
    /// </summary>
    [DisallowConcurrentExecution]
    public class DeleteUserDataJob : BaseUserDataJob
    {
        #region Constructors

        public DeleteUserDataJob(IDatabaseManager databaseManager, IConfigurationManager configurationManager) : base(databaseManager, configurationManager)
        {
        }

        #endregion

        #region Overrides of BaseUserDataJob
        
        public override async Task Execute(IJobExecutionContext context)
        {
            var databaseName = context.MergedJobDataMap.GetValue<string>(DatabaseName);
            var userDataType = context.MergedJobDataMap.GetValue<UserDataType>(UserDataType);
            var userDataItems = context.MergedJobDataMap.Get(UserDataItems) as List<DatabaseUserDataItem>;
            
            // Refresh so changes can be picked up
            _configurationManger.Refresh();
            // The base name is the database name followed straight away by a local yyMMdd_HHmmss
            // stamp with no separator. The cases below add .TFF or .EXP to it with
            // ChangeExtension.
            var exportFile = Path.Combine(_configurationManger.SystemConfiguration.DatabaseUserDataBackUpDirectory, string.Format("{0}{1}", databaseName, DateTime.Now.ToString("yyMMdd_HHmmss")));

            // Any data type not listed here does nothing in the switch, but still gets a result.
            switch (userDataType)
            {
                case EVVOTIA.V5.DataUpdate.Shared.UserDataType.UserDefinedVehicle:
                    // BackUpUDVs only controls the export; the vehicles are deleted in every case.
                    if (_configurationManger.SystemConfiguration.BackUpUDVs)
                    {
                        var tffFile = Path.ChangeExtension(exportFile, ".TFF");
                        _log.InfoFormat("Exporting user data from database {0}", databaseName);
                        // CreateDirectory does nothing when the directory already exists.
                        Directory.CreateDirectory(_configurationManger.SystemConfiguration.DatabaseUserDataBackUpDirectory);
                        _databaseManager.ExportUserDefinedVehicles(databaseName, tffFile, userDataItems);
                    }

                    _databaseManager.DeleteUserDefinedVehicles(databaseName, userDataItems);
                    break;

                case EVVOTIA.V5.DataUpdate.Shared.UserDataType.UserQuery:
                case EVVOTIA.V5.DataUpdate.Shared.UserDataType.UserSegment:
                    // The methods to delete queries and segments will delete the segments and queries 
                    // that are child items, therefore make sure that the parents are exported if available
                    List<DatabaseUserDataItem> exportUserDataItems = null;
                    // The export set depends on two flags. Both flags set gives every item,
                    // queries only gives the query items, segments only gives the segment items,
                    // and neither gives null, so nothing is exported.
                    if (_configurationManger.SystemConfiguration.BackUpQueries)
                    {
                        // Do not include child items if the parent item has already been exported
                        if (_configurationManger.SystemConfiguration.BackUpSegments)
                        {
                            exportUserDataItems = userDataItems;
                        }
                        else
                        {
                            exportUserDataItems = userDataItems.Where(udi => udi.DataType == EVVOTIA.V5.DataUpdate.Shared.UserDataType.UserQuery).ToList();
                        }
                    }
                    else if (_configurationManger.SystemConfiguration.BackUpSegments)
                    {
                        // Only export the child items
                        exportUserDataItems = userDataItems.Where(udi => udi.DataType == EVVOTIA.V5.DataUpdate.Shared.UserDataType.UserSegment).ToList();
                    }

                    // Export the items requested
                    if (exportUserDataItems != null)
                    {
                        var expFile = Path.ChangeExtension(exportFile, ".EXP");
                        _log.InfoFormat("Exporting user data from database {0}", databaseName);
                        Directory.CreateDirectory(_configurationManger.SystemConfiguration.DatabaseUserDataBackUpDirectory);
                        _databaseManager.ExportUserQueriesSegments(databaseName, expFile, exportUserDataItems);
                    }

                    // The full item list is deleted no matter which subset was exported.
                    _databaseManager.DeleteUserQueriesSegments(databaseName, userDataItems);
                    break;
            }

            // Update the job data map to give us something to log
            context.Result = new UserDataJobResult() { UserDataType = userDataType };
        }

        #endregion
    }
}
