namespace EVVOTIA.V5.DataUpdate.Service.Configuration
{
	using EVVOTIA.V5.DataUpdate.Service.Helpers;
	using EVVOTIA.V5.DataUpdate.Shared;
	using EVVOTIA.V5.Shared.Model;
	using EVVOTIA.V5.Shared.Model.Proxy;
	using EVVOTIA.V5.Shared.Settings;
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;

    /// <summary>
    /// Handles data update user and system configuations provided by the configuration provider (sections and files).
    /// </summary>
    public class ConfigurationManager : IConfigurationManager
    {
		#region Private variables

		private readonly UserConfigurationSection _userConfigSection;
		private readonly SystemConfigurationSection _systemConfigurationSection;
		private readonly IUserProxyConfiguration _userProxyConfiguration;
		private readonly IJATOSettingsProvider _settingsProvider;

		// Used for caching the returned configurations (to cut down the file access).
		private UserConfiguration _cachedUserConfiguration = null;
		private SystemConfiguration _cachedSystemConfiguration = null;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the country manager.
        /// </summary>
        /// <value>
        /// The country manager.
        /// </value>
        public ICountryManager CountryManager { get; private set; }

		/// <summary>
		/// Gets the user configuration.
		/// </summary>
		/// <value>
		/// The user configuration (configured databases).
		/// </value>
		public UserConfiguration UserConfiguration
        {
            get
            {
                // Double-checked lazy load: the outer test skips the lock once cached, and the
                // inner test stops a second thread that waited on the lock from rebuilding a
                // configuration the first thread already built.
                if (_cachedUserConfiguration == null)
                {
					lock (_configLock)
					{
						if (_cachedUserConfiguration == null)
						{
							var userConfiguration = _userConfigSection.ToUserConfiguration();

							// Descriptions come from the shared database settings rather than the
							// user section, so the cached copy shows the current description for
							// each configured database code.
							var databaseConfiguration = DatabaseSettings.Get(this.CountryManager);
							foreach (var dbConfig in userConfiguration.Databases)
							{
								// Codes are matched ignoring case; a configured database with no
								// matching entry keeps whatever description the user section gave
								// it.
								var db = databaseConfiguration.FirstOrDefault(p => p.Code.Equals(dbConfig.DatabaseInfo.Code, System.StringComparison.OrdinalIgnoreCase));
                                if (db != null)
                                {
                                    dbConfig.DatabaseInfo.Description = db.Description;
                                }
                            }

							_cachedUserConfiguration = userConfiguration;
						}
					}
                }

                return _cachedUserConfiguration;
            }
        }

		/// <summary>
		/// Gets the system configuration.
		/// </summary>
		/// <value>
		/// The system configuration.
		/// </value>
		public SystemConfiguration SystemConfiguration
		{
			get
			{
				if (_cachedSystemConfiguration == null)
				{
					lock (_configLock)
					{
						if (_cachedSystemConfiguration == null)
						{
							// The proxy fields are overwritten after conversion, so proxy values
							// in the system section never reach callers; the user proxy
							// configuration is the only source.
							var systemConfiguration = _systemConfigurationSection.ToSystemConfiguration();

							// Get up-to-date proxy settings.
							_userProxyConfiguration.Refresh();

							systemConfiguration.ProxyType = _userProxyConfiguration.ProxyType;
							systemConfiguration.ProxyHost = _userProxyConfiguration.ProxyHost;
							systemConfiguration.ProxyPort = _userProxyConfiguration.ProxyPort;
							systemConfiguration.ProxyUserName = _userProxyConfiguration.ProxyUserName;
							systemConfiguration.ProxyPassword = _userProxyConfiguration.ProxyPassword;
							systemConfiguration.ProxyAuthenticationScheme = _userProxyConfiguration.ProxyAuthenticationScheme;

							_cachedSystemConfiguration = systemConfiguration;
						}
					}
				}

				return _cachedSystemConfiguration;
			}
		}

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfigurationManager"/> class.
		/// </summary>
		/// <param name="userProxyConfiguration">The user proxy configuration.</param>
		/// <param name="countryManager">The country manager.</param>
		/// <param name="settingsProvider">The settings provider.</param>
		/// <param name="systemSettingsSection">Name of the system settings section (from config file).</param>
		/// <param name="userSettingsSection">Name of the user settings section (from config file).</param>
		/// <exception cref="System.Exception"></exception>
		public ConfigurationManager(IUserProxyConfiguration userProxyConfiguration, ICountryManager countryManager, IJATOSettingsProvider settingsProvider, string systemSettingsSection, string userSettingsSection)
        {
			// Every dependency is checked before any field is set, so a failed argument leaves no
			// global state changed.
			Throw.IfNull(userProxyConfiguration, nameof(userProxyConfiguration));
			Throw.IfNull(countryManager, nameof(countryManager));
            Throw.IfNull(settingsProvider, nameof(settingsProvider));
            Throw.If(string.IsNullOrWhiteSpace(systemSettingsSection), nameof(systemSettingsSection));
            Throw.If(string.IsNullOrWhiteSpace(userSettingsSection), nameof(userSettingsSection));

            _userProxyConfiguration = userProxyConfiguration;
			this.CountryManager = countryManager;

			_settingsProvider = settingsProvider;
			// This sets a static provider shared by all DatabaseSettings users; it must happen
			// before the sections load or the first configuration read, both of which go through
			// DatabaseSettings.
			EVVOTIA.V5.Shared.Settings.DatabaseSettings.SettingsProvider = _settingsProvider;

			// These configuration sections will only be read when needed and then refreshed as necessary.
			_systemConfigurationSection = SystemConfigurationSection.GetConfig(systemSettingsSection);
			// The country manager is passed in here so every database element loaded from the
			// section gets it; this is why CountryManager is assigned above.
			_userConfigSection = UserConfigurationSection.GetConfig(userSettingsSection, this.CountryManager);
		}

		/// <summary>
		/// Saves the database configuration.
		/// </summary>
		/// <param name="databaseConfiguration">The database configuration.</param>
		public void SaveDatabaseConfiguration(DatabaseConfiguration databaseConfiguration)
        {
            // Adding with an existing Id replaces that element in place, so this both inserts and
            // updates.
            _userConfigSection.AddDatabaseConfiguration(databaseConfiguration);
            _userConfigSection.Save();

			if (databaseConfiguration.DatabaseInfo != null)
			{
                var databaseConfigurations = DatabaseSettings.Get(this.CountryManager);
                var dbConfig = databaseConfigurations.FirstOrDefault(p => p.Code.Equals(databaseConfiguration.DatabaseInfo.Code, System.StringComparison.OrdinalIgnoreCase));
                // An empty description never overwrites the shared one, and nothing is written
                // when the code is unknown to the shared settings.
                if (dbConfig != null && !string.IsNullOrEmpty(databaseConfiguration.DatabaseInfo.Description))
                {
                    dbConfig.Description = databaseConfiguration.DatabaseInfo.Description;
                    DatabaseSettings.Set(databaseConfigurations);
                }
            }

            // Cleared last so the next read rebuilds from the saved section and the updated
            // descriptions.
            _cachedUserConfiguration = null; // Reset cache.
        }

		/// <summary>
		/// Permanently deletes a database configuration.
		/// </summary>
		/// <param name="databaseConfigurationId">The database configuration key.</param>
		public void DeleteDatabaseConfiguration(string databaseConfigurationId)
		{
            _userConfigSection.RemoveDatabaseConfiguration(databaseConfigurationId);
			_userConfigSection.Save();

			_cachedUserConfiguration = null; // Reset cache.
		}

		/// <summary>
		/// Saves the system configuration.
		/// </summary>
		/// <param name="systemConfiguration">The system configuration.</param>
		public void SaveSystemConfiguration(SystemConfiguration systemConfiguration)
		{
            // The system section and the user proxy store are saved separately; the proxy values
            // must go to the user proxy store because the getter reads proxy settings only from
            // there. The store's file (ProxyConfigurationPath) is the user configuration's own and
            // cannot be set.
            _systemConfigurationSection.Save(systemConfiguration);

            _userProxyConfiguration.ProxyType = systemConfiguration.ProxyType;
            _userProxyConfiguration.ProxyHost = systemConfiguration.ProxyHost;
            _userProxyConfiguration.ProxyPort = systemConfiguration.ProxyPort;
            _userProxyConfiguration.ProxyUserName = systemConfiguration.ProxyUserName;
            _userProxyConfiguration.ProxyPassword = systemConfiguration.ProxyPassword;
            _userProxyConfiguration.ProxyAuthenticationScheme = systemConfiguration.ProxyAuthenticationScheme;
            _userProxyConfiguration.Save();

            // Dropping the cache makes the next read refresh the proxy store and convert the
            // section again.
            _cachedSystemConfiguration = null; // Reset cache.
        }

		/// <summary>
		/// Refreshes this instance.
		/// </summary>
		public void Refresh()
		{
            // Reset cache, lazy reload.
            _cachedUserConfiguration = null;
			// Neither reset takes the lock; a read already in progress may still store the
			// configuration it was building.
			_cachedSystemConfiguration = null;
        }

        // Cache of the countries configured per database.
        private ConcurrentDictionary<string, List<string>> _databaseCountryGroups = new ConcurrentDictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

		// Object to lock on when reading user or system configuration.
		private object _configLock = new object();

		/// <summary>
		/// Determines whether a database is configured for a specific country (ISO code).
		/// </summary>
		/// <param name="countryCode">The country code.</param>
		/// <param name="databaseCode">The database code.</param>
		/// <returns><c>true</c> if the database is configured for the country; otherwise, <c>false</c>.</returns>
		public bool IsCountryConfiguredForDatabase(string countryCode, string databaseCode)
        {
            List<string> countries = null;

            // Entries are never removed, not even by Refresh, so a country list is read once per
            // database code for the life of this instance.
            if (_databaseCountryGroups.TryGetValue(databaseCode, out countries) == false) // Caching for performance.
            {
                // The value is a comma-separated list of country codes, for example "GB,DE" gives
                // ["GB", "DE"].
                var result = _settingsProvider.Query<string>(EVVOTIA.V5.Shared.Settings.SourceSettings.System, "QUpdates", databaseCode);

                if (!string.IsNullOrEmpty(result))
                {
                    countries = result.Split(',').ToList();
                }

                // A null list is cached too, so a database with no setting is not queried again;
                // TryAdd keeps the first result if two threads race.
                _databaseCountryGroups.TryAdd(databaseCode, countries);
            }

            // A database with no country setting counts as configured for every country. Parts
            // after the split are not trimmed, so "GB, DE" does not match "DE".
            return countries == null || countries.Any(c => c.Equals(countryCode, StringComparison.OrdinalIgnoreCase));
        }
    }
}
