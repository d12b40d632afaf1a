namespace EVVOTIA.V5.DataUpdate.Service.Configuration
{
    using EVVOTIA.V5.DataUpdate.Shared;
    using EVVOTIA.V5.Shared.Model;

    /// <summary>
    /// Manages configuration for the data update service.
    /// </summary>
    public interface IConfigurationManager
    {
        /// <summary>
        /// Gets the user configuration.
        /// </summary>
        UserConfiguration UserConfiguration { get; }

        /// <summary>
        /// Gets the system configuration.
        /// </summary>
        SystemConfiguration SystemConfiguration { get; }

        /// <summary>
        /// Gets the country manager used to resolve country codes.
        /// </summary>
        ICountryManager CountryManager { get; }

        /// <summary>
        /// Saves the specified database configuration.
        /// </summary>
        /// <param name="databaseConfiguration">The database configuration.</param>
        /// <remarks>
        /// If the database configuration does not already exist, it will be added.
        /// </remarks>
        void SaveDatabaseConfiguration(DatabaseConfiguration databaseConfiguration);

        /// <summary>
        /// Deletes the specified database configuration from the configuration.
        /// </summary>
        /// <param name="databaseConfigurationId">The database configuration id.</param>
        void DeleteDatabaseConfiguration(string databaseConfigurationId);

        /// <summary>
        /// Saves the specified system configuration.
        /// </summary>
        /// <param name="systemConfiguration">The system configuration.</param>
        void SaveSystemConfiguration(SystemConfiguration systemConfiguration);


        /// <summary>
        /// Reloads the service configuration.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Determines whether a country is specified for a specified database.
        /// </summary>
        /// <param name="countryCode">The Evvotia country code.</param>
        /// <param name="databaseCode">The database code.</param>
        /// <returns>
        ///   <c>true</c> if the specified country is configured for the specified database, otherwise <c>false</c>.
        /// </returns>
        bool IsCountryConfiguredForDatabase(string countryCode, string databaseCode);
    }
}
