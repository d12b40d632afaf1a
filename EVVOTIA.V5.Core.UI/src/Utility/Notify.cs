/*
 * Reports a failure to retrieve subject groups: it first logs an info line naming the database,
 * then sends an error notification carrying the database name through the monitor client.
 */
using EVVOTIA.V5.Core.UI.ErrorHandling;
using EVVOTIA.V5.V5Monitor.Shared;

namespace EVVOTIA.V5.Core.UI.Utility
{
    public static class Notify
    {
        public static void ErrorWhileRetrievingSubjectGroups(string databaseName = "")
        {
            ExecuteSafely.LogInfo(string.Format("Subject group is null for {0}. Core Api is being snobbish... or DB became unavailable for license or being uninstalled...", databaseName), "ErrorWhileRetrievingSubjectGroups");
            ExecuteSafely.Catch(() => { Client.Send(61045, new[] { databaseName }, NotificationType.Error, NotificationSource.Product); }, "ErrorWhileRetrievingSubjectGroups");
        }
    }
}
