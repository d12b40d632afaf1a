using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EVVOTIA.Shared.Stats;
using EVVOTIA.V5.Shared.Licencing.Settings;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.V5Monitor.Shared;
using Xunit;

namespace EVVOTIA.V5.V5Monitor.Service.Tests
{
    /// <summary>
    /// The jobs that go to the remote servers, which check the licence and refuse it: each runs up
    /// to that check. Also the settings clients load and save.
    /// </summary>
    [Collection("V5 Monitor service")]
    public class LicensedJobTests : IDisposable
    {
        private readonly MonitorService _service;

        public LicensedJobTests(MonitorService service)
        {
            _service = service;
        }

        public void Dispose()
        {
            _service.CloseChannels();
        }

        /// <summary>
        /// The code is a fixed 32-character prefix followed by the licence number padded to six
        /// digits, so 4713 gives a code ending in 004713.
        /// </summary>
        private static string Code(int licence)
        {
            return "0123456789ABCDEF0123456789ABCDEF" + licence.ToString("D6");
        }

        [Fact]
        public void StatisticsAreKeptAndSentOnlyPastTheLicenceToken()
        {
            // The stats client calls below name no licence; the later token request for 4711 shows
            // they are filed under the licence stored here, with statistics switched on.
            var settings = new EVVOTIASettingsProvider();
            settings.Set(SourceSettings.User, "Licence Control", "LicenceNo", 4711);
            new StatisticsSettings(settings).Set(true);

            Assert.True(new StatsClient().AddStatsVBA("Report.Run"));
            Assert.True(new StatsClient().AddStatsVBAWithDetails("Report.Export", "{\"Rows\":3}"));
            Assert.True(Client.AddStats(4712, "Query.Run", new { Vehicles = 12 }));
            // Details that are not JSON make this send return false.
            Assert.False(Client.AddStatsWCF(4711, "Report.Broken", "no JSON", "127.0.0.1", _service.Port));

            // The daily tasks run at the start: the statistics wait for an access token per licence.
            _service.Restart();
            // Requested looks only at requests made since the restart and polls for up to 20 s.
            Assert.True(_service.Requested("GET /Licence/Token 4711"));
            Assert.True(_service.Requested("GET /Licence/Token 4712"));
            Assert.DoesNotContain(_service.Servers.Requests, r => r.StartsWith("POST /UsageStatistics"));
        }

        [Fact]
        public void LicenceCodeStartsTheProcedureAndUpdateChecksThatTheDocServiceRefuses()
        {
            Assert.True(Client.SendLicenceCode(4713, Code(4713), "127.0.0.1", _service.Port));
            Assert.True(_service.Requested("GET /DocService/DocService.svc/procedure 4713"));
            Assert.True(_service.Requested("GET /DocService/DocService.svc/v5update 4713"));
            Assert.Empty(Client.GetLicensedProcedures("127.0.0.1", _service.Port));

            // The same procedure starts when the code comes as JSON through the notification
            // listener; the NotificationTests object on the shared service is built only for its
            // Exchange helper.
            Assert.Equal("+OK", new NotificationTests(_service).Exchange("{\"LicNo\":4714,\"LicenceCode\":\"" + Code(4714) + "\"}"));
            Assert.True(_service.Requested("GET /DocService/DocService.svc/procedure 4714"));
        }

        [Fact]
        public void AlertsWaitForConsentAndStopAtTheLicenceToken()
        {
            var monitor = _service.Monitor();
            var refused = NotificationTests.Note(61036, NotificationType.Error, "alert-test");

            Assert.Equal(4, monitor.TestAPIConnectivity().Count);
            // With consent off, the alert for 4715 is still accepted, yet no token request is made
            // for it, as the last assertion checks against the whole log.
            monitor.SaveNotificationConsentSettings(false);
            refused.Licence = "4715";
            Assert.True(monitor.SendNotification(refused));
            monitor.SaveNotificationConsentSettings(true);
            Assert.True(monitor.LoadSettings().NotificationConsent);
            refused.Licence = "4716";
            Assert.True(monitor.SendNotification(refused));
            // A success alert under 4717 returns false, but its token request is still made.
            var testAlert = NotificationTests.Note(61124, NotificationType.Success, "alert-test");
            testAlert.Licence = "4717";
            Assert.False(monitor.SendNotification(testAlert));
            // Consent is set back to off, as it was at the start of this test, because the service
            // is shared.
            monitor.SaveNotificationConsentSettings(false);

            Assert.True(_service.Requested("GET /Licence/Token 4716"));
            Assert.True(_service.Requested("GET /Licence/Token 4717"));
            Assert.DoesNotContain("GET /Licence/Token 4715", _service.Servers.Requests);
        }

        [Fact]
        public void SettingsSavedByAClientAreLoadedBackAndKeepTheLastValidation()
        {
            var monitor = _service.Monitor();
            string file = Path.Combine(_service.ServiceFolder, "V5MonitorSettings.config");
            string lastValidation = null;
            // The service writes lastValidation some time after it starts, so this polls the file
            // up to 100 times and sleeps 200 ms after each miss.
            for (int i = 0; i < 100 && lastValidation == null; i++, System.Threading.Thread.Sleep(200))
            {
                lastValidation = (string)XDocument.Load(file).Root.Element("serviceSettings").Attribute("lastValidation");
            }
            var settings = monitor.LoadSettings();
            settings.KeepNotifications = "1 month";
            settings.PopupWLTPNotification = true;

            // Saving rewrites the file, and the last assertion checks that the lastValidation the
            // service wrote survives unchanged.
            Assert.True(monitor.SaveSettings(settings));

            var loaded = monitor.LoadSettings();
            Assert.Equal("1 month", loaded.KeepNotifications);
            Assert.True(loaded.PopupWLTPNotification);
            var saved = XDocument.Load(file).Root.Element("serviceSettings");
            Assert.Equal("1 month", (string)saved.Attribute("keepNotifications"));
            Assert.Equal(lastValidation, (string)saved.Attribute("lastValidation"));
        }
    }
}
