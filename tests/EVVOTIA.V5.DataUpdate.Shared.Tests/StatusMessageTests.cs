/*
 * Checks that StatusMessage.Resolve turns service and database statuses into notification Ids, and
 * that NotificationManager has English text for each Id it returns. Each test builds ServiceStatus
 * or DatabaseStatus values directly and reads the resolved Id and Parameters. The licence manager
 * is built over an empty temporary folder. The constructor creates that folder for each test
 * instance, and Dispose deletes it with everything written into it.
 */
using System;
using System.IO;
using System.Linq;
using EVVOTIA.V5.Shared.Licencing;
using EVVOTIA.V5.Shared.Messaging;
using EVVOTIA.V5.Shared.Messaging.MessageCodes;
using EVVOTIA.V5.Shared.Settings;
using Xunit;

namespace EVVOTIA.V5.DataUpdate.Shared.Tests
{
    public sealed class StatusMessageTests : IDisposable
    {
        /// <summary>
        /// A GUID in its 32-digit "N" form makes the folder unique per test instance, so repeated
        /// or parallel runs do not share settings.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "evvotia-status-" + Guid.NewGuid().ToString("N"));

        private readonly LicenceManager _noLicence;

        public StatusMessageTests()
        {
            Directory.CreateDirectory(_root);
            // Both settings paths point at the same empty folder, so this manager starts with no
            // licence files to read.
            _noLicence = new LicenceManager(new EVVOTIASettingsProvider(_root, _root));
        }

        public void Dispose()
        {
            // The recursive delete also removes anything the settings provider wrote under the
            // folder.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// The UI restarts the service on the null-licence message and shows the downloading
        /// message its own way; both are told by their NotificationCodes.
        /// </summary>
        [Fact]
        public void ServiceMessagesAreTheOnesTheUINames()
        {
            var licenceError = new ServiceStatus { State = ServiceStatus.ServiceState.Running, Error = ErrorCode.LicenceInvalid };
            var downloading = new ServiceStatus { State = ServiceStateEnum.Downloading, Error = ErrorCode.NoError };

            // The same licence error resolves to two different Ids: the empty-folder manager gives
            // DataUpdateNullLicence, while a null manager gives
            // DataUpdateLicenceInvalidForProduct.
            Assert.Equal((int)NotificationCodes.DataUpdateNullLicence, StatusMessage.Resolve(licenceError, _noLicence).Id);
            Assert.Equal((int)NotificationCodes.DataUpdateLicenceInvalidForProduct, StatusMessage.Resolve(licenceError, null).Id);
            Assert.Equal((int)NotificationCodes.SystemDownloading, StatusMessage.Resolve(downloading, _noLicence).Id);
        }

        [Fact]
        public void EveryServiceAndDatabaseStatusHasItsText()
        {
            var texts = new NotificationManager();
            // All database statuses share one database whose info carries the code "UK".
            var database = new Database { DatabaseInfo = new EVVOTIA.V5.Shared.Model.DatabaseInfo { Code = "UK" } };
            // Every ErrorCode is crossed with every service state and then with every database
            // update state. For example, 5 error codes and 4 states would give 20 service
            // messages.
            var messages = Enum.GetValues(typeof(ErrorCode)).Cast<ErrorCode>()
                .SelectMany(error => Enum.GetValues(typeof(ServiceStatus.ServiceState)).Cast<ServiceStatus.ServiceState>()
                    .Select(state => StatusMessage.Resolve(new ServiceStatus { State = state, Error = error }, _noLicence)))
                .Concat(Enum.GetValues(typeof(ErrorCode)).Cast<ErrorCode>()
                    .SelectMany(error => Enum.GetValues(typeof(DatabaseUpdateState)).Cast<DatabaseUpdateState>()
                        .Select(state => StatusMessage.Resolve(new DatabaseStatus { Database = database, State = state, Error = error }))));

            foreach (var message in messages)
            {
                // The test treats "Message " followed by the Id as the answer for an Id without
                // text, so any combination whose Id lacks English text fails here.
                Assert.NotEqual("Message " + message.Id, texts.GetNotificationText(message.Id, "en", message.Parameters));
            }
        }

        [Fact]
        public void UserDataStatesTellTheWorkAndWhetherItIsDone()
        {
            var exported = new DatabaseStatus
            {
                Database = new Database { DatabaseInfo = new EVVOTIA.V5.Shared.Model.DatabaseInfo { Code = "UK", Description = "United Kingdom" } },
                State = DatabaseUpdateState.ExportingQueriesFinished,
                DatabaseUserDataFile = "UK240131_101500.EXP"
            };

            StatusMessage message = StatusMessage.Resolve(exported);

            // The text uses the database's Description rather than its Code, together with the
            // user-data file name.
            Assert.Equal("User data of database United Kingdom has been exported to UK240131_101500.EXP.", new NotificationManager().GetNotificationText(message.Id, "en", message.Parameters));
            // ExportingQueriesFinished counts as an export and not as an import.
            Assert.True(exported.IsExport());
            Assert.False(exported.IsImport());
        }
    }
}
