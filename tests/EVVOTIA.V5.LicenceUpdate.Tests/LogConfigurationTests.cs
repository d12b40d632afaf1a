/*
 * Checks that the logging configuration shipped next to the view model's assembly writes
 * LicenceUpdate.log under whatever folder LOCALAPPDATA names. The test points LOCALAPPDATA at a
 * fresh temp folder, loads that .config into a repository of its own, logs one line and reads the
 * file back.
 */
using System;
using System.IO;
using EVVOTIA.V5.LicenceUpdate.ViewModel;
using log4net;
using log4net.Config;
using log4net.Repository;
using Xunit;

namespace EVVOTIA.V5.LicenceUpdate.Tests
{
    public class LogConfigurationTests
    {
        /// <summary>
        /// The program's .config, which its start reads, writes LicenceUpdate.log in the folder the
        /// diagnostic tool (018) collects it from.
        /// </summary>
        [Fact]
        public void ConfigurationWritesLicenceUpdateLogInTheV5LogFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), "evvotia-licenceupdate-log-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("LOCALAPPDATA", root);
            // The repository is named by the unique root, so this configuration never touches the
            // default repository.
            ILoggerRepository repository = LogManager.CreateRepository(root);
            XmlConfigurator.Configure(repository, new FileInfo(typeof(LicenceFileUpdateViewModel).Assembly.Location + ".config"));

            LogManager.GetLogger(root, "App").Info("Licence file update result");
            // Shutdown closes the file appender, which flushes the line and releases the file so
            // it can be read and the folder deleted.
            repository.Shutdown();

            Assert.Contains("Licence file update result", File.ReadAllText(Path.Combine(root, "EVVOTIA", "V5", "LOGS", "LicenceUpdate.log")));
            Directory.Delete(root, true);
        }
    }
}
