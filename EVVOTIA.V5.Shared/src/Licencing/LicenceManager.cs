using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;

namespace EVVOTIA.V5.Shared.Licencing
{
    /// <summary>
    /// The installed licence: its file in the licence folder, validated through the EVVOTIA licence
    /// server.
    /// <para>
    /// The licence folder is the settings provider's LicencePath, or the folder given to
    /// SetLicencePath. The installed file there is LC{LicenceNo}.enc, LicenceNo being user.ini
    /// [Licence Control] LicenceNo; without it, the first LC*.enc file of the folder. A licence file
    /// holds "key=value" lines in sections (dates yyyy-MM-dd, lists separated by ","):
    /// </para>
    /// <code>
    /// [Licence]
    /// LicenceNo=1234
    /// LicenceCode=0123456789ABCDEF0123456789ABCDEF001234   (32 uppercase hex characters, then LicenceNo in 6 digits)
    /// ExpiryDate=2030-12-31
    /// Functionality=3                                      (FeatureDescription bits)
    /// AccessDates=2024-01-01,2024-02-01
    /// [Databases]
    /// Cars_Current_UK=2030-12-31,PublicIncentives,DealerIncentives,ColourAndTrim   (expiry, then the flags it has)
    /// [Countries]
    /// Volumes=GB,DE                                        (licensed countries of a database type)
    /// </code>
    /// <para>
    /// Validation posts the licence number and code as Basic authentication ("{LicenceNo}:{LicenceCode}")
    /// to the options file's [Licence Server] ValidationURL (SourceSettings.Application). Only a 200
    /// answer makes the licence valid; otherwise the answer's "MessageCode=" and "MessageInformation="
    /// lines give the result's message. The manager remembers the server's answer for that number and
    /// code, and asks the server itself the first time it needs to know. Until the licence is valid
    /// and unexpired, it licenses no database, country, access date or function.
    /// </para>
    /// </summary>
    public class LicenceManager : ILicenceManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const string LicenceServerSection = "Licence Server";
        public const string ValidationUrlKey = "ValidationURL";
        public const string DefaultValidationUrl = "http://127.0.0.1:18085/Licence/Validate";

        /// <summary>The licence is valid; parameter: the licence number.</summary>
        public const int LicenceValidCode = 61035;
        /// <summary>The licence server refused the licence; parameter: the licence number.</summary>
        public const int LicenceRefusedCode = 61036;
        /// <summary>The licence server cannot be reached; parameter: its address.</summary>
        public const int LicenceServerUnreachableCode = 61037;
        /// <summary>The licence file is missing or not a licence; parameter: its path.</summary>
        public const int LicenceFileInvalidCode = 61038;

        /// <summary>
        /// Makes the settings provider of a manager created without one.
        /// </summary>
        internal static Func<IJATOSettingsProvider> CreateSettingsProvider = () => new EVVOTIASettingsProvider();

        private readonly object _sync = new object();
        private IJATOSettingsProvider _settingsProvider;
        private string _licencePath;
        private LicenceFile _licence;
        private bool _loaded;
        private string _answeredFor;
        private bool _answerValid;

        public LicenceManager() : this(null)
        {
        }

        public LicenceManager(IJATOSettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        private IJATOSettingsProvider SettingsProvider
        {
            get { return _settingsProvider ?? (_settingsProvider = CreateSettingsProvider()); }
        }

        private string LicenceFolder
        {
            get { return _licencePath ?? SettingsProvider.LicencePath; }
        }

        /// <summary>The installed licence, read when first needed; null when there is none.</summary>
        private LicenceFile Licence
        {
            get
            {
                lock (_sync)
                {
                    if (!_loaded)
                    {
                        Refresh();
                    }
                    return _licence;
                }
            }
        }

        public bool IsLicenceValid()
        {
            lock (_sync)
            {
                LicenceFile licence = Licence;
                if (licence == null || !licence.IsWellFormed)
                {
                    return false;
                }
                if (_answeredFor != Key(licence))
                {
                    Validate(string.Empty);
                }
                return _answerValid && _answeredFor == Key(licence) && !licence.HasExpired;
            }
        }

        /// <summary>
        /// Reads the installed licence file again; the server's answer still holds for an unchanged
        /// licence number and code.
        /// </summary>
        public void Refresh()
        {
            lock (_sync)
            {
                _loaded = true;
                _licence = null;
                string path = FindInstalledFile();
                if (path != null)
                {
                    _licence = ReadFile(path);
                }
            }
        }

        public bool IsDatabaseLicensed(string databaseCode)
        {
            return GetLicensedDatabases().Contains(databaseCode, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The installed licence's number and code; null when none is installed.</summary>
        public UserLicence GetLicence()
        {
            LicenceFile licence = Licence;
            return licence == null ? null : new UserLicence { LicenceNo = licence.LicenceNo, LicenceCode = licence.LicenceCode };
        }

        public int GetLicenceNumber()
        {
            LicenceFile licence = Licence;
            return licence == null ? 0 : licence.LicenceNo;
        }

        /// <summary>
        /// Asks the licence server about the licence file, or about the installed licence when the
        /// path is empty.
        /// </summary>
        public LicenceValidationResult Validate(string licenceFilePath)
        {
            lock (_sync)
            {
                LicenceFile licence = string.IsNullOrEmpty(licenceFilePath) ? Licence : ReadFile(licenceFilePath);
                if (licence == null || !licence.IsWellFormed)
                {
                    return Result(false, LicenceFileInvalidCode, string.IsNullOrEmpty(licenceFilePath) ? LicenceFolder : licenceFilePath);
                }
                LicenceValidationResult result = AskServer(licence);
                _answeredFor = Key(licence);
                _answerValid = result.IsValid;
                return result;
            }
        }

        /// <summary>
        /// Copies the licence file into the licence folder as LC{LicenceNo}.enc, records its number in
        /// user.ini [Licence Control] LicenceNo and validates it.
        /// </summary>
        public LicenceValidationResult InstallAndValidate(string licenceFilePath)
        {
            lock (_sync)
            {
                LicenceFile licence = ReadFile(licenceFilePath);
                if (licence == null || !licence.IsWellFormed)
                {
                    return Result(false, LicenceFileInvalidCode, licenceFilePath);
                }
                string target = Path.Combine(LicenceFolder, "LC" + licence.LicenceNo + ".enc");
                Directory.CreateDirectory(LicenceFolder);
                if (!string.Equals(Path.GetFullPath(licenceFilePath), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(licenceFilePath, target, true);
                }
                SettingsProvider.Set(SourceSettings.User, "Licence Control", "LicenceNo", licence.LicenceNo);
                Log.InfoFormat("Licence {0} installed as {1}", licence.LicenceNo, target);
                Refresh();
                return Validate(string.Empty);
            }
        }

        /// <summary>Uses the folder for the licence files from now on, instead of the settings'.</summary>
        public bool SetLicencePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            lock (_sync)
            {
                _licencePath = path;
                Refresh();
            }
            return true;
        }

        public bool IsLicencedCountry(DatabaseType type, string countryCode)
        {
            string[] countries;
            return IsLicenceValid() && Licence.Countries.TryGetValue(type, out countries)
                && countries.Contains(countryCode, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Whether a licence file is installed whose number and code have the right form.</summary>
        public bool IsLicenceNumberValid()
        {
            LicenceFile licence = Licence;
            return licence != null && licence.IsWellFormed;
        }

        /// <summary>Whether the installed licence file lists a database that has not expired.</summary>
        public bool HasLicencedDatabases()
        {
            LicenceFile licence = Licence;
            return licence != null && licence.Databases.Values.Any(d => d.ExpiryDate >= DateTime.Today);
        }

        /// <summary>Whether the installed licence file's expiry date has passed.</summary>
        public bool HasLicenceExpired()
        {
            LicenceFile licence = Licence;
            return licence != null && licence.HasExpired;
        }

        public IEnumerable<string> GetLicensedDatabases()
        {
            if (!IsLicenceValid())
            {
                return Enumerable.Empty<string>();
            }
            return Licence.Databases.Values.Where(d => d.ExpiryDate >= DateTime.Today).Select(d => d.DBCode).ToList();
        }

        public int GetLicenceFunctionality()
        {
            return IsLicenceValid() ? Licence.Functionality : 0;
        }

        public Dictionary<string, DBLicenceSettings> GetDatabaseLicencedDetails()
        {
            return IsLicenceValid() ? new Dictionary<string, DBLicenceSettings>(Licence.Databases) : new Dictionary<string, DBLicenceSettings>();
        }

        public List<DateTime> GetDatabaseAccessDates()
        {
            return IsLicenceValid() ? new List<DateTime>(Licence.AccessDates) : new List<DateTime>();
        }

        private string FindInstalledFile()
        {
            string folder = LicenceFolder;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return null;
            }
            int licenceNo = SettingsProvider.Query(SourceSettings.User, "Licence Control", "LicenceNo", 0);
            string path = Path.Combine(folder, "LC" + licenceNo + ".enc");
            return File.Exists(path) ? path : Directory.GetFiles(folder, "LC*.enc").OrderBy(f => f).FirstOrDefault();
        }

        private static LicenceFile ReadFile(string path)
        {
            try
            {
                return LicenceFile.Read(path);
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Cannot read the licence file {0}", path), ex);
                return null;
            }
        }

        private LicenceValidationResult AskServer(LicenceFile licence)
        {
            string url = SettingsProvider.Query(SourceSettings.Application, LicenceServerSection, ValidationUrlKey, DefaultValidationUrl);
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentLength = 0;
            request.Timeout = 30000;
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(licence.LicenceNo + ":" + licence.LicenceCode));
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    Log.InfoFormat("Licence {0} validated by {1}", licence.LicenceNo, url);
                    return Answer(response, true, LicenceValidCode, licence);
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (var response = (HttpWebResponse)ex.Response)
                {
                    Log.WarnFormat("Licence {0} refused by {1}: {2}", licence.LicenceNo, url, (int)response.StatusCode);
                    return Answer(response, false, LicenceRefusedCode, licence);
                }
            }
            catch (WebException ex)
            {
                Log.Error(string.Format("Cannot reach the licence server {0}", url), ex);
                return Result(false, LicenceServerUnreachableCode, url);
            }
        }

        private static LicenceValidationResult Answer(HttpWebResponse response, bool isValid, int defaultCode, LicenceFile licence)
        {
            string body;
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                body = reader.ReadToEnd();
            }
            var lines = LicenceFile.ReadSections(body.Split('\n'))[string.Empty];
            var result = Result(isValid, defaultCode);
            int code;
            if (int.TryParse(lines.Where(p => p.Key == "MessageCode").Select(p => p.Value).FirstOrDefault(), out code))
            {
                result.MessageCode = code;
            }
            result.MessageInformation.AddRange(lines.Where(p => p.Key == "MessageInformation").Select(p => p.Value));
            if (result.MessageInformation.Count == 0)
            {
                result.MessageInformation.Add(licence.LicenceNo.ToString());
            }
            return result;
        }

        private static LicenceValidationResult Result(bool isValid, int messageCode, params string[] information)
        {
            return new LicenceValidationResult { IsValid = isValid, MessageCode = messageCode, MessageInformation = information.ToList() };
        }

        private static string Key(LicenceFile licence)
        {
            return licence.LicenceNo + ":" + licence.LicenceCode;
        }
    }
}
