/*
 * Checks that ServiceLocator.GetInstance finds an implementation of each requested contract in a
 * plugin assembly beside the test binaries, and returns null rather than throwing when the file is
 * missing or holds no implementation.
 */
using System.IO;
using Xunit;

namespace EVVOTIA.Shared.DataProvider.Tests
{
    public class ServiceLocatorTests
    {
        /// <summary>
        /// The plugin is looked up in the test assembly's own directory, so the plugin DLL must be
        /// copied there with the build output.
        /// </summary>
        private static readonly string Folder = Path.GetDirectoryName(typeof(ServiceLocatorTests).Assembly.Location);

        [Fact]
        public void PluginIsFoundByItsContractsAndNoneWhereTheAssemblyIsMissingOrHoldsNone()
        {
            string plugin = Path.Combine(Folder, "EVVOTIA.WLTP.Client.UI.dll");

            Assert.NotNull(ServiceLocator.GetInstance<IDataProvider>(plugin));
            Assert.NotNull(ServiceLocator.GetInstance<IWLTPDataHelper>(plugin));
            Assert.Null(ServiceLocator.GetInstance<IDataProvider>(Path.Combine(Folder, "missing.dll")));
            Assert.Null(ServiceLocator.GetInstance<IDataProvider>(Path.Combine(Folder, "EVVOTIA.Shared.DataProvider.dll")));
        }
    }
}
