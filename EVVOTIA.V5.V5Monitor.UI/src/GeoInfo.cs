/*
 * Reads country information for the current user from Windows through kernel32 calls, and maps geo
 * ids to English country names. The names are loaded lazily from an XML file embedded in this
 * assembly, built once on first successful use and cached in a static dictionary. Lookups that
 * cannot be answered return "Default" instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using log4net;

namespace EVVOTIA.V5.V5Monitor.UI
{
    public class GeoInfo
    {
        //Geo Type
        public const int GEOCLASS_NATION = 16;

        //API constants
        private const int GEO_NATION = 0x0001;
        /// <summary>
        /// Values of the Windows GEOTYPE enumeration, passed as the GeoType argument of GetGeoInfo.
        /// </summary>
        private const int GEO_LATITUDE = 0x0002;
        private const int GEO_LONGITUDE = 0x0003;
        private const int GEO_ISO2 = 0x0004;
        private const int GEO_ISO3 = 0x0005;
        private const int GEO_RFC1766 = 0x0006;
        private const int GEO_LCID = 0x0007;
        private const int GEO_FRIENDLYNAME = 0x0008;
        private const int GEO_OFFICIALNAME = 0x0009;
        private const int GEO_TIMEZONES = 0x000A;
        private const int GEO_OFFICIALLANGUAGES = 0x000B;

        /// <summary>
        /// The argument is a geo class such as GEOCLASS_NATION, and the result is the current
        /// user's geo id for that class.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetUserGeoID(int geoId);


        /// <summary>
        /// Writes the requested piece of information for a geo id into lpGeoData, at most cchData
        /// characters, in the language given by langid.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetGeoInfo(int geoid,
           int GeoType,
           StringBuilder lpGeoData,
           int cchData,
           int langid); ////Language identifier

        [DllImport("kernel32.dll")]
        private static extern int GetUserDefaultLCID();

        public static string GetGeoFriendlyName(int geoId)
        {
            int lcid = GetUserDefaultLCID();
            var geoName = new StringBuilder(50);
            // The name is in the user's default locale language and limited by the 50-character
            // buffer. The API's return value is not read, so whatever the builder holds afterwards
            // is returned.
            GetGeoInfo(geoId, GEO_FRIENDLYNAME, geoName, geoName.Capacity, lcid);

            return geoName.ToString();
        }

        public static string GetGeoEnglishName(int geoId)
        {
            // Loading happens on the first call. A failed load returns "Default" and is tried
            // again on a later call only if the dictionary was never created.
            if (_geoIdCountryEnglishNames == null)
            {
                if (!InitGeoEnglishName())
                    return "Default";
            }
         
            if (_geoIdCountryEnglishNames == null || !_geoIdCountryEnglishNames.ContainsKey(geoId))
                return "Default";

            return _geoIdCountryEnglishNames[geoId];
        }
        
        private static bool InitGeoEnglishName()
        {
            try
            {
                // A missing resource gives a null stream, which makes the StreamReader constructor
                // throw into the catch below.
                var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("EVVOTIA.V5.V5Monitor.UI.Helper.GeoIdCountryEnglishNames.xml");
                using (var reader = new StreamReader(stream))
                {
                    // The dictionary is assigned before parsing, so if parsing throws later it
                    // stays set, possibly partly filled, and is not reloaded.
                    _geoIdCountryEnglishNames = new Dictionary<int, string>();
                    var file = XDocument.Load(reader);
                    foreach (var names in file.Descendants("GeoIdCountryEnglishName"))
                    {
                        int id = -1;
                        // Elements without a parseable Id are skipped. A duplicate Id or a missing
                        // Name attribute throws and ends the load through the catch.
                        if (names.Attribute("Id") != null && Int32.TryParse(names.Attribute("Id").Value, out id))
                            _geoIdCountryEnglishNames.Add(id, names.Attribute("Name").Value);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to init english country names. " + ex.Message, ex);
                return false;
            }
        }
        #region private member variables
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static Dictionary<int, string> _geoIdCountryEnglishNames = null;
        #endregion
    }
}
