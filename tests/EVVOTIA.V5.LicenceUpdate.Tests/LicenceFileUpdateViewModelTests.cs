/*
 * Sets up a V5 layout under a temporary root, registers it in the local-machine registry and runs
 * LicenceFileUpdateViewModel on a chosen licence file. Meanwhile, a local server on a free port
 * answers the licence validation and statistics addresses. The ini files from the constructor lead
 * the view model to the profile folder and to that server. The view model reports its progress
 * through IsInProgress, so the test waits on that before checking the outcome. Dispose removes the
 * registry key and the root folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using EVVOTIA.V5.LicenceUpdate.ViewModel;
using Microsoft.Win32;
using Xunit;
using static EVVOTIA.Tests.TestPorts;

namespace EVVOTIA.V5.LicenceUpdate.Tests
{
    /// <summary>
    /// A V5 installation in Root/V5 (registered as the V5 client's folder) whose evvotia.ini names
    /// the profile Root/Profile and whose address.ini names the remote-servers stand-in.
    /// </summary>
    public class LicenceFileUpdateViewModelTests : IDisposable
    {
        private readonly string Root = Path.Combine(Path.GetTempPath(), "evvotia-licenceupdate-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The same free port goes into address.ini and to the server the test starts.
        /// </summary>
        private readonly int _port = FreePort();

        public LicenceFileUpdateViewModelTests()
        {
            string v5 = Path.Combine(Root, "V5");
            Directory.CreateDirectory(v5);
            // Username names Root/Profile/USER.INI, which is where the licence file ends up.
            File.WriteAllText(Path.Combine(v5, "evvotia.ini"), "[User]\nUsername=1," + Root + "\\Profile\\USER.INI\n");
            File.WriteAllText(Path.Combine(v5, "address.ini"), "[Licence Server]\nValidationURL=http://127.0.0.1:" + _port + "/Licence/Validate\n"
                + "[EVVOTIAStatsService]\nAddress=http://127.0.0.1:" + _port + "/Statistics\n");
            // V5ClientPath under this key tells the view model which folder holds the V5 ini
            // files.
            using (RegistryKey install = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\EVVOTIA\V5"))
            {
                install.SetValue("V5ClientPath", v5);
            }
        }

        public void Dispose()
        {
            // Passing false means no exception is thrown if the key is already gone.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\EVVOTIA\V5", false);
            Directory.Delete(Root, true);
        }

        [Fact]
        public void LicenceFileGivenIsInstalledAndShownRefusedByTheLicenceServer()
        {
            string file = Path.Combine(Root, "chosen.enc");
            File.WriteAllText(file, "[Licence]\nLicenceNo=1234\nLicenceCode=0123456789ABCDEF0123456789ABCDEF001234\nExpiryDate=2099-12-31\n"
                + "Functionality=3\nAccessDates=2024-01-01\n[Databases]\nCars_Current_UK=2099-12-31,PublicIncentives\n");
            // The using block stops the server even when an assertion fails.
            using (var servers = new RemoteServers.RemoteServers(_port))
            {
                servers.Start();

                var viewModel = LicenceFileUpdateViewModel.Get(file, null);

                // SpinUntil returns false after 60 seconds without completion, which fails the
                // test.
                Assert.True(SpinWait.SpinUntil(() => !viewModel.IsInProgress, TimeSpan.FromSeconds(60)));
                Assert.False(viewModel.IsValid);
                Assert.True(viewModel.IsInError);
                Assert.Equal("The licence server has refused licence 1234.", viewModel.Message);
                // The file is copied into the profile's LICENCE folder as LC plus its licence
                // number, even though the server refused it.
                Assert.True(File.Exists(Path.Combine(Root, "Profile", "LICENCE", "LC1234.enc")));
                // Sorting removes any dependence on the order the two requests arrived in. The
                // validation request carries the licence number, while the statistics request
                // carries nothing after its path.
                Assert.Equal(new[] { "POST /Licence/Validate 1234", "POST /Statistics " }, servers.Requests.OrderBy(r => r).ToArray());
            }
        }
    }
}
