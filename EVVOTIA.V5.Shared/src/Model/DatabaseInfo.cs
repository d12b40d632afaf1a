using System.Runtime.Serialization;

namespace EVVOTIA.V5.Shared.Model
{
    /// <summary>
    /// A vehicle database known by its code: "{type}_{EVVOTIA country code}" (for example
    /// "Cars_Current_UK"), a type name alone ("UK", "JE"), or a country code alone ("DE"), which
    /// gives the Unknown type.
    /// </summary>
    [DataContract]
    public class DatabaseInfo
    {
        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public Country Country { get; set; }

        [DataMember]
        public DatabaseType Type { get; set; }

        public bool IsVolumes
        {
            get { return Type.IsVolumes(); }
        }

        /// <summary>
        /// Reads a database code into a new T; the country is null when the manager is null or
        /// does not know the code's country.
        /// </summary>
        public static T Parse<T>(string code, ICountryManager countryManager) where T : DatabaseInfo, new()
        {
            var info = new T { Code = code, Name = code };
            if (!string.IsNullOrEmpty(code))
            {
                string countryCode;
                info.Type = DatabaseTypeExtensions.FromDatabaseCode(code, out countryCode);
                info.Country = countryManager == null ? null : countryManager.GetCountry(countryCode);
            }
            return info;
        }

        public static DatabaseInfo Parse(string code, ICountryManager countryManager)
        {
            return Parse<DatabaseInfo>(code, countryManager);
        }
    }
}
