/*
 * Reads and writes Windows INI files by calling the kernel32 profile functions through P/Invoke,
 * so it only works where kernel32 exists. Each reader starts with a 250- or 500-byte buffer and
 * doubles it until the returned length shows that the data fit, then decodes the result as ASCII.
 * Windows returns lists as NUL-separated strings, which are split into arrays.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace EVVOTIA.V5.V5Monitor.Shared.Helper
{
     // compatibility with old methods exist in winapi.

   public static class IniHelper
    {
        const string KernelDll = "kernel32";
        #region External method imports

        /// <summary>
        /// The StringBuilder overload is used by GetEntryValue; strings are marshalled as ANSI by
        /// default.
        /// </summary>
        [DllImport(KernelDll, EntryPoint = "GetPrivateProfileString")]
        extern static int GetPrivateProfileString(string Section, string Key, string Value, StringBuilder Result, int Size, string FileName);
        //http://stackoverflow.com/questions/8055607/how-to-call-getprivateprofilestring-with-a-null-or-empty-entry-key/8069849#8069849
        [DllImport(KernelDll, EntryPoint = "GetPrivateProfileString")]
        extern static int GetPrivateProfileString(string Section, int Key, string Value, [MarshalAs(UnmanagedType.LPArray)] byte[] Result, int Size, string FileName);


        /// <summary>
        /// Passing 0 as Section sends a null pointer, which makes Windows list all section names;
        /// GetSectionNames uses this.
        /// </summary>
        [DllImport(KernelDll, EntryPoint = "GetPrivateProfileString")]
        extern static int GetPrivateProfileString(int Section, string Key, string Value, [MarshalAs(UnmanagedType.LPArray)] byte[] Result, int Size, string FileName);

        /// <summary>
        /// For lists, Windows reports a buffer that was too small as size minus 2, so a length
        /// below capacity − 2 means everything fit.
        /// </summary>
        const int GetPrivateProfileStringInvalidLineSize = 2;
      
        [DllImport(KernelDll, EntryPoint = "GetPrivateProfileString")]
        extern static int GetPrivateProfileString(string Section, string Key, string Value, [MarshalAs(UnmanagedType.LPArray)] byte[] Result, int Size, string FileName);
        /// <summary>
        /// Copies every key=value line of a section, NUL-separated; GetEntryValues uses this.
        /// </summary>
        [DllImport(KernelDll, EntryPoint = "GetPrivateProfileSection")]
        extern static int GetPrivateProfileSection(string Section, [MarshalAs(UnmanagedType.LPArray)] byte[] Result, int Size, string FileName);


        [DllImport(KernelDll, EntryPoint = "WritePrivateProfileString")]
        extern static long WritePrivateProfileString(string section, string key, string val, string filePath);

        #endregion
        /// <summary>
        /// For a file with sections [A] and [B] the buffer holds A\0B\0\0 and the length is 4.
        /// Dropping the last byte leaves "A\0B", which splits into {"A","B"}. An empty or missing
        /// file gives {""}, not an empty array.
        /// </summary>
        public static string[] GetSectionNames(string path)
        {
            int capacity = 500;
            while (true)
            {
                byte[] result = new byte[capacity];
                int resultLength = GetPrivateProfileString(0, "", "", result, capacity, path);
                // buffer needs at least one byte left (last one) to zero-terminate everything.
                if (resultLength < capacity - GetPrivateProfileStringInvalidLineSize)
                {
                    string r = Encoding.ASCII.GetString(result, 0, resultLength - ((resultLength > 0) ? 1 : 0));
                    return r.Split((char)0x0);
                }
                // The capacity goes 500, 1000, 2000 and so on until the list fits.
                capacity *= 2;
            }
        }

        public static string[] GetEntryNames(string section, string path)
        {
            int capacity = 500;
            while (true)
            {
                byte[] result = new byte[capacity];
                // Passing 0 as Key sends a null pointer, which asks for all key names in the
                // section.
                int resultLength = GetPrivateProfileString(section, 0, "", result, capacity, path);
                // buffer needs at least one byte left (last one) to zero-terminate everything.
                if (resultLength < capacity - GetPrivateProfileStringInvalidLineSize)
                {
                    string r = Encoding.ASCII.GetString(result, 0, resultLength - ((resultLength > 0) ? 1 : 0));
                    return r.Split((char)0x0);
                }
                capacity *= 2;
            }
        }

        /// <summary>
        /// Returns a string typed as object. When the key or file is missing, Windows returns
        /// defaultValue's ToString, or an empty string for null.
        /// </summary>
        public static object GetEntryValue(string section, string entry, object defaultValue, string path)
        {
            int capacity = 250;
            while (true)
            {
                StringBuilder result = new StringBuilder(capacity);
                int resultLength = GetPrivateProfileString(section, entry, defaultValue != null ? defaultValue.ToString() : string.Empty, result, capacity, path);
                // A truncated single value makes Windows return size − 1. A 250-character value
                // with capacity 250 returns 249 and doubles the capacity to 500, while a
                // 248-character value returns 248 and is accepted.
                if (resultLength < capacity - 1)
                {
                    return result.ToString();
                }
                capacity *= 2;
            }
        }
        //http://stackoverflow.com/questions/7310934/read-ini-files-with-duplicate-entries
        //http://stackoverflow.com/questions/7310880/how-to-implement-iniparser-class-in-c-sharp-that-can-read-variables-without-sec
        public static object[] GetEntryValues(string section, string entry, object defaultValue, string path)
        {
            // With section lines "x=1", "X=2" and "y=3" and entry "x", the result is {"1","2"},
            // because keys are compared ignoring case.
            int capacity = 500;
            while (true)
            {
                byte[] result = new byte[capacity];
                int resultLength = GetPrivateProfileSection(section, result, capacity, path);
                // buffer needs at least one byte left (last one) to zero-terminate everything.
                if (resultLength < capacity - GetPrivateProfileStringInvalidLineSize)
                {
                    string r = Encoding.ASCII.GetString(result, 0, resultLength - ((resultLength > 0) ? 1 : 0));
                    string[] res = r.Split((char)0x0);
                    // Only lines whose key equals the entry are matched; the whole text after the
                    // first '=' is kept, and a line without '=' is skipped. defaultValue is not used.
                    return res.Where(e => e.IndexOf('=') >= 0 && string.Equals(e.Substring(0, e.IndexOf('=')).Trim(), entry, StringComparison.OrdinalIgnoreCase)).Select(e => e.Substring(e.IndexOf('=') + 1)).ToArray();
                }
                capacity *= 2;
            }
        }

        public static bool SetEntryValue(string section, string entry, object value, string path)
        {
            // Windows returns nonzero on success. A null value is written as an empty string, so
            // the key is kept rather than deleted.
            return WritePrivateProfileString(section, entry, value != null ? value.ToString() : string.Empty, path) != 0;
        }
    }
}
