using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Xml;
using EVVOTIA.V5.Shared.Settings.Model;
using log4net;
using Microsoft.Win32;

namespace EVVOTIA.V5.Shared.Settings
{
    /// <summary>
    /// Reads and writes the EVVOTIA settings in the stores SourceSettings names: user.ini in
    /// UserPath, evvotia.ini and the options file address.ini in EvvotiaPath, the registry
    /// (HKEY_CURRENT_USER\Software\EVVOTIA\V5\{section}) and the template profile's USER.ini. A
    /// read falls back from the user settings to the installation's and from those to the options
    /// file; a write goes to the source's own store.
    /// The facts the installer records are read from HKEY_LOCAL_MACHINE\SOFTWARE\EVVOTIA\V5: the
    /// string values V5ClientPath, DUPath and DUSPath (install folders) and IsV5x64 ("True" or
    /// "False"), and one subkey per installed patch under Patches\V5, Patches\DU and Patches\DS,
    /// named by the patch code (Mono keeps key names in lower case), with the values Name,
    /// InstallDate (yyyyMMdd) and Url.
    /// </summary>
    public class EVVOTIASettingsProvider : IJATOSettingsProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string UserKey = @"Software\EVVOTIA\V5\";
        private const string InstallKey = @"SOFTWARE\EVVOTIA\V5";

        /// <summary>Stands for the registry in a list of stores, whose other items are INI files.</summary>
        private const string RegistryStore = "HKEY_CURRENT_USER";

        public EVVOTIASettingsProvider() : this(null, null)
        {
        }

        public EVVOTIASettingsProvider(string evvotiaPath) : this(evvotiaPath, null)
        {
        }

        /// <summary>
        /// A null or empty folder gives the default: for evvotiaPath the V5 client's folder, else
        /// the program's own; for userPath the folder evvotia.ini's [User] Username names, else
        /// %APPDATA%\EVVOTIA\V5.
        /// </summary>
        public EVVOTIASettingsProvider(string evvotiaPath, string userPath)
        {
            EvvotiaPath = !string.IsNullOrEmpty(evvotiaPath) ? evvotiaPath
                : !string.IsNullOrEmpty(V5ClientPath) ? V5ClientPath : AppDomain.CurrentDomain.BaseDirectory;
            UserPath = !string.IsNullOrEmpty(userPath) ? userPath : DefaultUserPath();
        }

        public string EvvotiaPath { get; }

        public string UserPath { get; }

        public string V5ClientPath
        {
            get { return InstallFolder("V5ClientPath"); }
        }

        public string DUPath
        {
            get { return InstallFolder("DUPath"); }
        }

        public string DUSPath
        {
            get { return InstallFolder("DUSPath"); }
        }

        public bool? IsV5x64
        {
            get { return Convert<bool?>(InstallValue("IsV5x64"), null); }
        }

        public string SupportFilesPath
        {
            get { return Query(SourceSettings.User, "User", "SUPPORTFILESPATH", DefaultSupportFilesPath); }
            set { Set(SourceSettings.User, "User", "SUPPORTFILESPATH", value); }
        }

        /// <summary>Documents\EVVOTIA\V5.</summary>
        public string DefaultSupportFilesPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "EVVOTIA", "V5"); }
        }

        public string WorkbookPath
        {
            get { return Query(SourceSettings.User, "User", "EvvotiaWorkbookPath", Path.Combine(SupportFilesPath, "Workbooks")); }
        }

        public string VFReportsPath
        {
            get { return Query<string>(SourceSettings.User, "User", "VFReportsPath"); }
            set { Set(SourceSettings.User, "User", "VFReportsPath", value); }
        }

        /// <summary>[Licence Control] LicencePath, else the LICENCE folder of the user's profile.</summary>
        public string LicencePath
        {
            get { return Query(SourceSettings.User, "Licence Control", "LicencePath", Path.Combine(UserPath, "LICENCE")); }
        }

        public string WLTPPath
        {
            get { return Query(SourceSettings.User, "User", "WLTPPath", Path.Combine(DefaultSupportFilesPath, "WLTP")); }
        }

        /// <summary>The Build of the V5 client's evvotia.ini; null when the client is not installed.</summary>
        public string V5ClientVersion
        {
            get { return Build(V5ClientPath); }
        }

        public string DUVersion
        {
            get { return Build(DUPath); }
        }

        public IEnumerable<PatchInfo> GetV5Patches
        {
            get { return Patches("V5"); }
        }

        public IEnumerable<PatchInfo> GetDUPatches
        {
            get { return Patches("DU"); }
        }

        /// <summary>The code of the patch installed last on the V5 client; null when there is none.</summary>
        public string GetLatestV5PatchCode
        {
            get { return LatestPatchCode("V5"); }
        }

        public string GetLatestDUPatchCode
        {
            get { return LatestPatchCode("DU"); }
        }

        public string GetLatestDSPatchCode
        {
            get { return LatestPatchCode("DS"); }
        }

        /// <summary>The template profile's folder, from evvotia.ini [User] UserTemplate; null when not set.</summary>
        public string TemplateProfilePath
        {
            get
            {
                string template = new IniFile(IniFile.Find(EvvotiaPath, "evvotia.ini")).Get("User", "UserTemplate");
                return string.IsNullOrEmpty(template) ? null : Path.Combine(LocalPath(template), "UserProfileFolder");
            }
        }

        public string GetLicencePath()
        {
            return LicencePath;
        }

        /// <summary>The Data Update service's folder, which holds its .config.</summary>
        public string GetDUUserPath()
        {
            return DUSPath;
        }

        /// <summary>
        /// The attribute of the first node the XPath selects in the XML file; null when the file,
        /// the node or the attribute is missing.
        /// </summary>
        public string GetConfigSetting(string configFile, string xpath, string attribute)
        {
            if (!File.Exists(configFile))
            {
                return null;
            }
            var document = new XmlDocument();
            document.Load(configFile);
            return document.SelectSingleNode(xpath)?.Attributes?[attribute]?.Value;
        }

        public T Query<T>(SourceSettings source, string section, string key, T defaultValue = default(T))
        {
            foreach (string store in Stores(source))
            {
                foreach (var entry in Entries(store, section))
                {
                    if (string.Equals(entry.Key, key, StringComparison.OrdinalIgnoreCase))
                    {
                        return Convert(entry.Value, defaultValue);
                    }
                }
            }
            // As an INI read: a missing string without a default is "".
            return defaultValue == null && typeof(T) == typeof(string) ? (T)(object)string.Empty : defaultValue;
        }

        public string[] Query(SourceSettings source, string section)
        {
            return Merged(source, section).Select(e => e.Key + "=" + e.Value).ToArray();
        }

        public SortedList<string, string> QueryList(SourceSettings source, string section)
        {
            var list = new SortedList<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var entry in Merged(source, section))
            {
                list.Add(entry.Key, entry.Value);
            }
            return list;
        }

        /// <summary>
        /// Writes the value to the source's own store, or removes the key when the value is null;
        /// false when the store can't be written (or, for the template, is not set). "" for a key no
        /// store holds is not written: the key reads as "" already, and written it would hide the
        /// default another caller gives.
        /// </summary>
        public bool Set<T>(SourceSettings source, string section, string key, T value)
        {
            string store = Stores(source).FirstOrDefault();
            string text = value == null ? null : System.Convert.ToString(value, CultureInfo.InvariantCulture);
            if (text == string.Empty && !Merged(source, section).Any(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase)))
            {
                return store != null;
            }
            try
            {
                if (store == RegistryStore && text == null)
                {
                    using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(UserKey + section, true))
                    {
                        registryKey?.DeleteValue(key, false);
                    }
                }
                else if (store == RegistryStore)
                {
                    using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(UserKey + section))
                    {
                        registryKey.SetValue(key, text);
                    }
                }
                else if (store != null)
                {
                    new IniFile(store).Set(section, key, text);
                }
                return store != null;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is SecurityException)
            {
                Log.Error(string.Format("Unable to write {0}/{1} to {2}", section, key, store), e);
                return false;
            }
        }

        /// <summary>The stores a read looks in, nearest first; a write goes to the first.</summary>
        private string[] Stores(SourceSettings source)
        {
            string user = IniFile.Find(UserPath, "user.ini");
            string system = IniFile.Find(EvvotiaPath, "evvotia.ini");
            string options = IniFile.Find(EvvotiaPath, "address.ini");
            switch (source)
            {
                case SourceSettings.User:
                    return new[] { user, system, options };
                case SourceSettings.System:
                    return new[] { system, options };
                case SourceSettings.Registry:
                    return new[] { RegistryStore };
                case SourceSettings.RegAndThenOptFile:
                    return new[] { RegistryStore, options };
                case SourceSettings.Template:
                    string template = TemplateProfilePath;
                    return template == null ? new string[0] : new[] { IniFile.Find(template, "USER.ini") };
                default:
                    return new[] { options };
            }
        }

        /// <summary>The section's entries from all the source's stores, a nearer store's winning.</summary>
        private List<KeyValuePair<string, string>> Merged(SourceSettings source, string section)
        {
            var merged = new List<KeyValuePair<string, string>>();
            foreach (string store in Stores(source))
            {
                foreach (var entry in Entries(store, section))
                {
                    if (!merged.Any(m => string.Equals(m.Key, entry.Key, StringComparison.OrdinalIgnoreCase)))
                    {
                        merged.Add(entry);
                    }
                }
            }
            return merged;
        }

        private static List<KeyValuePair<string, string>> Entries(string store, string section)
        {
            if (store != RegistryStore)
            {
                return new IniFile(store).Section(section);
            }
            using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(UserKey + section))
            {
                return registryKey == null ? new List<KeyValuePair<string, string>>()
                    : registryKey.GetValueNames().Select(n => new KeyValuePair<string, string>(
                        n, System.Convert.ToString(registryKey.GetValue(n), CultureInfo.InvariantCulture))).ToList();
            }
        }

        /// <summary>
        /// The text as a T ("1" and "0" also count as booleans); the default when it does not read
        /// as one.
        /// </summary>
        private static T Convert<T>(string text, T defaultValue)
        {
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (text == null || (text.Length == 0 && type != typeof(string)))
            {
                return defaultValue;
            }
            if (type == typeof(bool) && (text == "1" || text == "0"))
            {
                return (T)(object)(text == "1");
            }
            try
            {
                return (T)System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// evvotia.ini's [User] Username holds "n,path\USER.INI": the folder is the text after the
        /// last comma, less "\USER.INI", with environment variables expanded.
        /// </summary>
        private string DefaultUserPath()
        {
            string userName = new IniFile(IniFile.Find(EvvotiaPath, "evvotia.ini")).Get("User", "Username") ?? string.Empty;
            string path = LocalPath(userName.Substring(userName.LastIndexOf(',') + 1).Replace("\\USER.INI", ""));
            return path.Length > 0 ? path : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EVVOTIA", "V5");
        }

        /// <summary>A Windows path as written in an INI file, for this system.</summary>
        private static string LocalPath(string path)
        {
            return Environment.ExpandEnvironmentVariables(path).Replace('\\', Path.DirectorySeparatorChar);
        }

        private static string InstallValue(string name)
        {
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(InstallKey))
            {
                object value = registryKey?.GetValue(name);
                return value == null ? null : System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>An install folder, ending in a separator as callers append file names to it; "" when not installed.</summary>
        private static string InstallFolder(string name)
        {
            string folder = InstallValue(name) ?? string.Empty;
            return string.IsNullOrEmpty(folder) || folder.EndsWith("\\") || folder.EndsWith("/")
                ? folder : folder + Path.DirectorySeparatorChar;
        }

        private static string Build(string folder)
        {
            return string.IsNullOrEmpty(folder) ? null : new IniFile(IniFile.Find(folder, "evvotia.ini")).Get("Configuration", "Build");
        }

        /// <summary>The patches installed on a product: V5 (the client), DU or DS.</summary>
        internal static List<PatchInfo> Patches(string product)
        {
            var patches = new List<PatchInfo>();
            using (RegistryKey productKey = Registry.LocalMachine.OpenSubKey(InstallKey + @"\Patches\" + product))
            {
                foreach (string code in productKey == null ? new string[0] : productKey.GetSubKeyNames())
                {
                    using (RegistryKey patchKey = productKey.OpenSubKey(code))
                    {
                        DateTime installDate;
                        DateTime.TryParseExact(patchKey.GetValue("InstallDate") as string, "yyyyMMdd",
                            CultureInfo.InvariantCulture, DateTimeStyles.None, out installDate);
                        patches.Add(new PatchInfo
                        {
                            Code = code,
                            Name = patchKey.GetValue("Name") as string,
                            Url = patchKey.GetValue("Url") as string,
                            InstallDate = installDate
                        });
                    }
                }
            }
            return patches;
        }

        private static string LatestPatchCode(string product)
        {
            return Patches(product).OrderBy(p => p.InstallDate).LastOrDefault()?.Code;
        }
    }
}
