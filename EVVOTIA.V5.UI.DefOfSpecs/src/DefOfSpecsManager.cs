/*
 * Reads the API and licence URLs from the viewer executable's config file and builds a
 * SpecificationDetails from the caller's ids. It asks DefOfSpecsClient for a viewer URL and, when
 * one comes back, starts the viewer executable with it. Both URLs sit in static fields, so each
 * call overwrites the values the previous call read.
 */
using EVVOTIA.V5.UI.DefOfSpecs.Model;
using log4net;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace EVVOTIA.V5.UI.DefOfSpecs
{
    public class DefOfSpecsManager
    {
        private const string LAUNCH_APPLICATION_NAME = "EVVOTIA.V5.UI.DefOfSpecs.exe";
        private const string LAUNCH_APPLICATION_CONFIG = "EVVOTIA.V5.UI.DefOfSpecs.exe.config";
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static string _dosbaseUrl;
        private static string _licUrl;

        /// <summary>
        /// Opens the viewer executable's config file rather than the running process's own. It maps
        /// a file of that name in the directory this assembly was loaded from.
        /// </summary>
        public static Configuration DefOfSpecsConfiguration()
        {
            var path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            string dosConfigPath = Path.Combine(path, LAUNCH_APPLICATION_CONFIG);
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap { ExeConfigFilename = dosConfigPath };
            return ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
        }


        /// <summary>
        /// As an async void method, it returns to its caller at the first await and gives no task
        /// to wait on.
        /// </summary>
        public static async void SendRequestToDoS(short langId, int dataType, int catId, int itemId, int attribId, int licenceNum)
        {
            Configuration config = DefOfSpecsConfiguration();

            AppSettingsSection config2 = (AppSettingsSection)config.GetSection("appSettings");
            _dosbaseUrl = config2.Settings["DefOfSpecsAPIUrl"].Value;
            _licUrl = config2.Settings["DefOfSpecsLicUrl"].Value;

            // RelativeOrAbsolute accepts relative strings as well. These checks only reject text
            // that is not a well-formed URI of either kind.
            if (!Uri.IsWellFormedUriString(_dosbaseUrl, UriKind.RelativeOrAbsolute))
            {
                Log.Error("DefOfSpecs Url not formatted correctly");
                return;
            }

            if (!Uri.IsWellFormedUriString(_licUrl, UriKind.RelativeOrAbsolute))
            {
                Log.Error("DefOfSpecs LicUrl not formatted correctly");
                return;
            }


            var manager = new DefOfSpecsClient(_licUrl, _dosbaseUrl);

            // dataType is cast directly to the Type enum. licenceNum is sent as decimal text in
            // UserName, and the client parses it back to an int.
            var specDetails = new SpecificationDetails()
            {
                Type = (Model.Type)dataType,
                CategorySchemaId = catId,
                ItemSchemaId = itemId,
                AttributeSchemaId = attribId,
                LanguageId = langId,
                UserName = licenceNum.ToString()
            };

            var content = await manager.GetDefOfSpecsUrl(specDetails);

            if (content != null)
            {
                var path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                LaunchWebView(content, path);
            }
        }

        /// <summary>
        /// Does nothing when the executable is not in the directory. Otherwise the URI is its
        /// single command-line argument, which App reads as its first argument.
        /// </summary>
        private static void LaunchWebView(Uri uri, string strPath)
        {
            string strFilePath = Path.Combine(strPath, LAUNCH_APPLICATION_NAME);
            if (File.Exists(strFilePath))
            {
                Process.Start(strFilePath, uri.ToString());
            }
        }
    }
}
