namespace EVVOTIA.V5.Shared.Model
{
    /// <summary>
    /// A vehicle database known by its code.
    /// </summary>
    public class DatabaseInfo
    {
        public string Code { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Reads a database code into a new T.
        /// </summary>
        public static T Parse<T>(string code, ICountryManager countryManager) where T : DatabaseInfo, new()
        {
            return new T { Code = code, Name = code };
        }

        public static DatabaseInfo Parse(string code, ICountryManager countryManager)
        {
            return Parse<DatabaseInfo>(code, countryManager);
        }
    }
}
