using log4net;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using EVVOTIA.V5.Shared.Settings.Model;

namespace EVVOTIA.V5.DiagnosticTool
{
    public static class Utility
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private enum ProductContext : uint
        {
            None = 0,
            UserManaged = 1,
            UserUnmanaged = 2,
            Machine = 4
        }

        [Flags]
        private enum PatchState : uint
        {
            Invalid = 0,
            Applied = 1,
            Superseded = 2,
            Obsoleted = 4,
            Registered = 8
        }

        #region Windows Api

        [DllImport("msi.dll", EntryPoint = "MsiEnumRelatedProducts")]
        private static extern uint MsiEnumRelatedProducts(string lpUpgradeCode, uint dwReserved, uint lProductIndex, StringBuilder lpProductBuf);
        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint MsiGetProductInfo(string product, string property, [Out] StringBuilder valueBuf, ref uint cchValueBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint MsiEnumPatchesEx(string szProductCode, string szUserSid,
            uint dwContext, uint dwFilter, uint dwIndex,
            StringBuilder szPatchCode,
            StringBuilder szTargetProductCode,
            out uint pdwTargetProductContext,
            StringBuilder szTargetUserSid,
            ref uint pcchTargetUserSid);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint MsiGetPatchInfoEx(string patchCode, string productCode,
            string userSID, uint context, string attr,
            StringBuilder value, ref uint size);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32.dll")]
        static extern int GetPrivateProfileSection(string section, IntPtr lpReturnedString, UInt32 nSize, string filePath);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int GetBinaryTypeA(string lpApplicationName, ref int lpBinaryType);
        #endregion
        /// <summary>
        /// Returns the VersionString of the first product linked to the upgrade code. It returns an
        /// empty string if no product is found or the lookup fails.
        /// </summary>
        public static string GetVersion(string updgradeCode)
        {
            // 39 characters holds a braced 38-character product GUID plus its terminator.
            StringBuilder pcchValueBuf = new StringBuilder(39);
            if (MsiEnumRelatedProducts(updgradeCode, 0, 0, pcchValueBuf) == 0 && pcchValueBuf.Length > 0)
            {
                var StrBuild = new StringBuilder(1024);
                // This size goes in as the buffer capacity, and the API overwrites it with the
                // length of the value.
                uint cchValueBuf = unchecked((uint)StrBuild.Capacity);
                StrBuild.Length = 0;
                if (MsiGetProductInfo(pcchValueBuf.ToString(), "VersionString", StrBuild, ref cchValueBuf) == 0)
                {
                    return (StrBuild != null) ? StrBuild.ToString() : string.Empty;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Lists the machine-context patches of a product in any of the states applied, superseded
        /// or obsoleted. Indexing stops at the first nonzero return code, which includes the normal
        /// end-of-list code.
        /// </summary>
        public static IEnumerable<PatchInfo> GetPatches(string productCode)
        {
            var PatchInfoList = new List<PatchInfo>();
            var patchCode = new StringBuilder(40);
            var targetProductCode = new StringBuilder(40);
            var targetUserSid = new StringBuilder(300);
            uint targetUserSidLen = 300;
            uint targetProductContext;

            for (uint i = 0; true; i++)
            {
                targetUserSidLen = (uint)targetUserSid.Capacity;
                if (MsiEnumPatchesEx(productCode, null,
                     (uint)Utility.ProductContext.Machine,
                     (uint)
                     (Utility.PatchState.Applied
                      | Utility.PatchState.Superseded
                      | Utility.PatchState.Obsoleted),
                     i, patchCode, targetProductCode, out targetProductContext,
                     targetUserSid, ref targetUserSidLen) > 0)
                {
                    break;
                }
                var patchInfo = new PatchInfo { Code = patchCode.ToString() };
                patchInfo.Name = GetPatchProperty(patchCode, targetProductCode, "DisplayName");
                patchInfo.Url = GetPatchProperty(patchCode, targetProductCode, "MoreInfoURL");
                // InstallDate must be in yyyyMMdd form. When it is missing or malformed, the date
                // is left at DateTime.MinValue instead of dropping the patch.
                try
                {
                    patchInfo.InstallDate = DateTime.ParseExact(GetPatchProperty(patchCode, targetProductCode, "InstallDate"), "yyyyMMdd", CultureInfo.InvariantCulture);
                }
                catch
                {
                }
                PatchInfoList.Add(patchInfo);
            }
            return PatchInfoList;
        }
        /// <summary>
        /// Reads one patch property for the machine context, holding up to 512 characters.
        /// </summary>
        private static string GetPatchProperty(StringBuilder szPatchCode, StringBuilder szTargetProductCode,
            string szProperty)
        {
            uint cchValue = 512;
            var szValue = new StringBuilder((int)cchValue);
            MsiGetPatchInfoEx(szPatchCode.ToString(), szTargetProductCode.ToString(),
                null, (uint)ProductContext.Machine, szProperty, szValue, ref cchValue);

            return cchValue > 0 ? szValue.ToString() : string.Empty;
        }
        public static List<string> GetRunningProcess(string sysquery)
        {
            ManagementObjectCollection collection = SystemQuery(sysquery);
            List<string> Processnames = new List<string>();
            foreach (ManagementObject pagefileasset in collection)
            {
                Processnames.Add(pagefileasset["Name"].ToString());
            }
            return Processnames;
        }
        /// <summary>
        /// Joins every page file's name with its current, peak and allocated sizes, with no
        /// separator between entries.
        /// </summary>
        public static string GetSwapFileValues(string sysquery)
        {
            ManagementObjectCollection collection = SystemQuery(sysquery);
            string Pagefileasset = string.Empty;
            foreach (ManagementObject pagefileasset in collection)
            {
                Pagefileasset = Pagefileasset + pagefileasset["Name"].ToString() + " Used:" + pagefileasset["CurrentUsage"].ToString() + " Peak Used:" + pagefileasset["PeakUsage"].ToString() + " Allocated:" + pagefileasset["AllocatedBaseSize"].ToString();
            }
            return Pagefileasset;
        }

        /// <summary>
        /// Copies only the top level of the source folder, overwriting files of the same name. A
        /// missing source does nothing, while a missing destination makes File.Copy throw.
        /// </summary>
        public static void CopyFilesWithSpecificFormat(string source, string destination, string format)
        {
            if (!Directory.Exists(source))
            {
                return;
            }
            string[] files;
            // "*.*" is treated as "all files" and uses the unfiltered overload.
            if (format == "*.*")
            {
                files = Directory.GetFiles(source);
            }
            else
            {
                files = Directory.GetFiles(source, format);
            }

            foreach (string file in files)
            {
                string fileNamewithext = Path.GetFileName(file);
                string fileName = Path.Combine(destination, fileNamewithext);
                File.Copy(file, fileName, true);
            }
        }

        /// <summary>
        /// The same file name is used on both sides. A missing source file is ignored.
        /// </summary>
        public static void CopyFile(string source, string destination, string fileName)
        {
            source = Path.Combine(source, fileName);
            if (File.Exists(source))
            {
                destination = Path.Combine(destination, fileName);
                File.Copy(source, destination, true);
            }
        }
        public static string GetPhysicalDriveFreeSpace(string sysquery)
        {
            ManagementObjectCollection collection = SystemQuery(sysquery);
            string DriveSpace = string.Empty;
            foreach (ManagementObject pagefileasset in collection)
            {
                // FreeSpace is in bytes and is divided by 2^30. For example, 53687091200 bytes
                // gives "50.0GB". A missing value counts as 0.
                DriveSpace = DriveSpace + ((pagefileasset["DeviceID"] == null) ? "" : pagefileasset["DeviceID"].ToString()) + " " + (float.Parse((pagefileasset["FreeSpace"] == null) ? "0" : pagefileasset["FreeSpace"].ToString()) / 1073741824f).ToString("0.0") + "GB \r\n\t\t\t";
            }
            return DriveSpace;
        }
        public static float GetSystemPhysicalMemory(string sysquery)
        {
            ManagementObjectCollection collection = SystemQuery(sysquery);
            float PhysicalMemory = 0;
            foreach (ManagementObject pagefileasset in collection)
            {
                // Divides by 10^9 rather than 2^30, so 17179869184 bytes reports about 17.18. If
                // several objects come back, the last one wins.
                PhysicalMemory = float.Parse((pagefileasset["TotalPhysicalMemory"] == null) ? "0" : pagefileasset["TotalPhysicalMemory"].ToString()) / 1000000000;
            }
            return PhysicalMemory;
        }
        public static string GetdotNetVersions(string sysquery)
        {
            ManagementObjectCollection collection = SystemQuery(sysquery);
            string menberversions = string.Empty;
            foreach (ManagementObject pagefileasset in collection)
            {
                menberversions = menberversions + " " + ((pagefileasset["Version"] == null) ? "" : pagefileasset["Version"].ToString());
            }
            return menberversions;
        }

        /// <summary>
        /// Collects OS language, locale, MUI languages, country code, time zone offset and service
        /// pack text from the query results. Each value is prefixed with a space.
        /// </summary>
        public static Dictionary<string, string> GetRegionalsettings(string sysquery)
        {
            string Language = string.Empty;
            string LanguageName = string.Empty;
            string Muilanguages = string.Empty;
            string Muilanguagesset = string.Empty;
            string countryCode = string.Empty;
            string currentTimeZone = string.Empty;
            string csdVersion = string.Empty;

            var RegionalSettingsDictionary = new Dictionary<string, string>();
            ManagementObjectCollection _Collection = SystemQuery(sysquery);

            foreach (ManagementObject _variableObj in _Collection)
            {
                Language = Language + " " + ((_variableObj["OSLanguage"] == null) ? "" : _variableObj["OSLanguage"].ToString());
                LanguageName = LanguageName + " " + ((_variableObj["Locale"] == null) ? "" : _variableObj["Locale"].ToString());

                string[] muilanguageslist = (string[])_variableObj["MUILanguages"];

                foreach (var muilanguages in muilanguageslist)
                {
                    Muilanguages = Muilanguages + " " + (string.IsNullOrEmpty(muilanguages) ? "" : muilanguages);
                }
                Muilanguagesset = Muilanguagesset + " " + Muilanguages;

                countryCode = countryCode + " " + ((_variableObj["CountryCode"] == null) ? "" : _variableObj["CountryCode"].ToString());
                currentTimeZone = currentTimeZone + " " + ((_variableObj["CurrentTimeZone"] == null) ? "" : _variableObj["CurrentTimeZone"].ToString());
                csdVersion = csdVersion + " " + ((_variableObj["CSDVersion"] == null) ? "" : _variableObj["CSDVersion"].ToString());

                RegionalSettingsDictionary.Add("language", Language);
                RegionalSettingsDictionary.Add("locale", LanguageName);
                RegionalSettingsDictionary.Add("muiLanguages", Muilanguagesset);
                RegionalSettingsDictionary.Add("countryCode", countryCode);
                RegionalSettingsDictionary.Add("currentTimeZone", currentTimeZone);
                RegionalSettingsDictionary.Add("CSDVersion", csdVersion);
            }
            return RegionalSettingsDictionary;
        }
        /// <summary>
        /// The section is an XPath relative to the root element. Any failure, such as a missing
        /// file, node or attribute, is logged and returns an empty string.
        /// </summary>
        public static string GetValuefromConfig(string configPath, string section, string key)
        {
            var value = "";
            XmlNode node;
            var configXML = new XmlDocument();
            try
            {               
                configXML.Load(configPath);
                node = configXML.DocumentElement.SelectSingleNode(section);
                value = node.Attributes.GetNamedItem(key).Value;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to collect value from the config file", ex);
            }
            return value;
        }
        /// <summary>
        /// Returns "OK" if a TCP connection opens, and otherwise the exception message. The
        /// connection is closed straight away.
        /// </summary>
        public static string GetTCPPing(string address, int port)
        {
            string value = "";
            try
            {
                using (TcpClient client = new TcpClient(address, port))
                {
                    value = "OK";
                }
            }
            catch (Exception ex)
            {
                value = ex.Message;
            }
            return value;
        }
        public static DateTime GetFileLastWriteTimeFromPath(string filePath)
        {
            return File.GetLastWriteTime(filePath);
        }

        public static string GetFileVersionFromPath(string filePath)
        {
            string filever = string.Empty;
            if (File.Exists(filePath))
            {
                System.Diagnostics.FileVersionInfo fileversion = System.Diagnostics.FileVersionInfo.GetVersionInfo(filePath);
                filever = fileversion.FileVersion;
            }
            return filever;
        }

        /// <summary>
        /// Any file that does not report type 6 (a 64-bit Windows binary) is reported as "x86".
        /// This includes missing files and files the API rejects.
        /// </summary>
        public static string GetFileBitnessFromPath(string filePath)
        {
            string filebit = "x86";
            int filearch = 0;
            if (File.Exists(filePath))
            {                
                GetBinaryTypeA(filePath, ref filearch);
                if (filearch == 6)
                {
                    filebit = "x64";
                }
            }
            return filebit;
        }

        /// <summary>
        /// Deletes files throughout the tree but leaves every directory, including the root, in
        /// place. A file that cannot be deleted is logged and skipped.
        /// </summary>
        public static void EmptyFolder(string directoryToDelete)
        {
            DirectoryInfo dir = new DirectoryInfo(directoryToDelete);

            foreach (System.IO.FileInfo file in dir.GetFiles())
            {
                try
                {
                    // Clearing read-only and other attributes first lets protected files be
                    // deleted.
                    file.Attributes = FileAttributes.Normal;
                    file.Delete();
                }
                catch (Exception ex)
                {
                    Log.Error(string.Format("Unable to delete {0}.", file.Name), ex);
                }
            }

            foreach (DirectoryInfo subDirectory in dir.GetDirectories())
            {
                EmptyFolder(subDirectory.FullName);
            }
        }

        /// <summary>
        /// Maps the file's major version to an Excel release name. Version 13 and any unlisted
        /// versions become "Unknown Excel Version". A missing file or a read error gives an empty
        /// string.
        /// </summary>
        public static string GetExcelName(string _path)
        {
            string Excelname = string.Empty;
            if (File.Exists(_path))
            {
                try
                {
                    System.Diagnostics.FileVersionInfo fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(_path);
                    switch (fileInfo.FileMajorPart)
                    {
                        case 11:
                            Excelname = "Microsoft Office Excel 2003";
                            break;
                        case 12:
                            Excelname = "Microsoft Office Excel 2007";
                            break;
                        case 14:
                            Excelname = "Microsoft Office Excel 2010";
                            break;
                        case 15:
                            Excelname = "Microsoft Office Excel 2013";
                            break;
                        case 16:
                            Excelname = "Microsoft Office Excel 2016";
                            break;
                        default:
                            Excelname = "Unknown Excel Version";
                            break;
                    }
                }
                catch { }
            }
            return Excelname;
        }

        public static string GetMajorVersion(string _path)
        {
            string version = string.Empty;
            if (File.Exists(_path))
            {
                try
                {
                    System.Diagnostics.FileVersionInfo fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(_path);
                    version = fileInfo.FileVersion;
                }
                catch { }
            }
            return version;
        }

        /// <summary>
        /// Same lookup as GetVersion, but it reads InstallLocation from the first related product.
        /// </summary>
        public static string GetInstallPath(string updgradeCode)
        {
            StringBuilder pcchValueBuf = new StringBuilder(39);
            if (MsiEnumRelatedProducts(updgradeCode, 0, 0, pcchValueBuf) == 0 && pcchValueBuf.Length > 0)
            {
                var StrBuild = new StringBuilder(1024);
                uint cchValueBuf = unchecked((uint)StrBuild.Capacity);
                StrBuild.Length = 0;
                if (MsiGetProductInfo(pcchValueBuf.ToString(), "InstallLocation", StrBuild, ref cchValueBuf) == 0)
                {
                    return StrBuild.ToString();
                }
            }
            return String.Empty;
        }
        /// <summary>
        /// Turns null into an empty string, and turns anything else into its ToString text.
        /// </summary>
        public static string IsDataNull(object data)
        {
            string _Value = string.Empty;
            if (data != null)
            {
                _Value = data.ToString();
            }
            return _Value;
        }
        /// <summary>
        /// Adds items one at a time in source order, so a collection that rejects duplicates throws
        /// partway through.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> source)
        {
            foreach (var element in source)
            {
                target.Add(element);
            }
        }
        /// <summary>
        /// Returns sDefault when the section or key is absent. Values longer than the
        /// 2000-character buffer are cut short.
        /// </summary>
        public static string GetIniValue(string sSection, string sKey, string sDefault, string sIniPath)
        {
            Encoding utf8 = Encoding.UTF8;
            StringBuilder sbBuffer = new StringBuilder(2000);
            GetPrivateProfileString(sSection, sKey, sDefault, sbBuffer, sbBuffer.Capacity, sIniPath);
            return utf8.GetString(utf8.GetBytes(sbBuffer == null ? "" : sbBuffer.ToString()));
        }
        /// <summary>
        /// Returns every "key=value" line of an INI section, decoded as ANSI. The API fills the
        /// buffer with null-separated strings and returns the character count without the final
        /// null. For "a=1\0b=2\0\0" it returns 8, and the loop reads "a=1" and then "b=2".
        /// </summary>
        public static string[] GetIniSectionsValue(string sSection, string sIniPath)
        {
            string[] strarry = new string[0];
            // The section text is cut short if it is longer than 16384 bytes.
            IntPtr intPtr = Marshal.AllocCoTaskMem(16384);
            int nReturn = GetPrivateProfileSection(sSection, intPtr, 16384, sIniPath);
            long offset = intPtr.ToInt64();
            long endPosition = offset + nReturn;
            while (offset < endPosition)
            {
                int nBYtes = strarry.Length;
                Array.Resize(ref strarry, nBYtes + 1);
                var sRtn = Marshal.PtrToStringAnsi(new IntPtr(offset));
                strarry[nBYtes] = sRtn;
                // Steps over the string and its null separator to reach the next entry.
                offset += sRtn.Length + 1;
            }
            // The unmanaged buffer must be freed here, because nothing else releases it.
            Marshal.FreeCoTaskMem(intPtr);
            intPtr = IntPtr.Zero;
            return strarry;
        }
        /// <summary>
        /// Builds "&lt;Version&gt;_&lt;Licence&gt;_yyyyMMdd_HHmm_DiagnosticFiles.zip". A build
        /// string of "5.2.1 (5.2)" with no licence entry gives "V5.2_NoLicence_..." and so on.
        /// </summary>
        public static string GenerateZipFilename(Dictionary<string, object> diagnostic)
        {
            // Captures the text inside the first pair of parentheses in the build string.
            Regex Regex = new Regex(@"\(([^)]*)\)");
            string Version = "V5";
            string BuildNo = "";
            string LicenceName = "NoLicence";
            // "v5ClientBuild" takes priority over "DUBuild". If neither key exists, the version
            // stays "V5".
            if (diagnostic.ContainsKey("v5ClientBuild"))
            {
                BuildNo = diagnostic["v5ClientBuild"].ToString();
            }
            else if (diagnostic.ContainsKey("DUBuild"))
            {
                BuildNo = diagnostic["DUBuild"].ToString();
            }
            Match matchString = Regex.Match(BuildNo);
            if (matchString.Success)
            {
                Version = matchString.Groups[1].Value;
            }

            if (diagnostic.ContainsKey("LicenceName"))
            {
                LicenceName = diagnostic["LicenceName"].ToString();
            }

            // A "V" is added only when the captured text contains no V in any case.
            if (!Version.ToUpper().Contains("V"))
            {
                Version = "V" + Version;
            }
            return Version + "_" + LicenceName + "_" + DateTime.Now.ToString("yyyyMMdd") + "_" + DateTime.Now.ToString("HHmm") + "_DiagnosticFiles.zip";
        }
        /// <summary>
        /// Runs the WQL query against the local root\cimv2 namespace. Results are fetched on Get,
        /// so query errors surface here or during enumeration.
        /// </summary>
        public static ManagementObjectCollection SystemQuery(string sysquery)
        {
            ManagementScope managementScope = new ManagementScope(@"\\.\ROOT\cimv2");
            ObjectQuery objectQuery = new ObjectQuery(sysquery);
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, objectQuery);
            ManagementObjectCollection collection = searcher.Get();
            return collection;
        }
        /// <summary>
        /// CreateFromDirectory throws if the target zip already exists, so any old archive is
        /// removed first. If that delete fails, the create below will throw.
        /// </summary>
        public static void ArchiveFolder(string sourcePath, string zipfileName)
        {
            if (File.Exists(zipfileName))
            {
                try
                {
                    File.Delete(zipfileName);
                }
                catch (Exception ex)
                {
                    Log.Error(string.Format("Unable to delete {0}.", zipfileName), ex);
                }
            }
            ZipFile.CreateFromDirectory(sourcePath, zipfileName);
        }
        public static DateTime GetLinkerTimestampUtc(Assembly assembly)
        {
            string filePath = assembly.Location;
            return GetLinkerTimestampUtc(filePath);
        }
        /// <summary>
        /// Reads the PE link time. The DOS header stores the PE header offset at byte 60. The
        /// timestamp sits 8 bytes past it, after the 4-byte signature, the 2-byte machine and the
        /// 2-byte section count. With an offset of 128, the timestamp is read from byte 136. Only
        /// the first 2048 bytes are read, so the header must start within them.
        /// </summary>
        public static DateTime GetLinkerTimestampUtc(string filePath)
        {
            byte[] data = new byte[2048];
            using (System.IO.FileStream s = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                s.Read(data, 0, data.Length);

            int PeHeaderOffset = BitConverter.ToInt32(data, 60);
            int LinkerTimestamp = BitConverter.ToInt32(data, PeHeaderOffset + 8);

            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The stored value is seconds since the Unix epoch, so the result is in UTC.
            return epoch.AddSeconds(LinkerTimestamp);
        }
    }
}
