namespace EVVOTIA.V5.DataUpdate.Service.Configuration
{
	using EVVOTIA.V5.DataUpdate.Shared;
	using EVVOTIA.V5.Shared.Model;
	using EVVOTIA.V5.Shared.Configuration;
	using System.Configuration;

	/// <summary>
	/// Represents the EVVOTIA data update user configuration section within a configuration file.
	/// </summary>
	public class UserConfigurationSection : ConfigurationSection
    {
		#region Property names
		
		private const string DatabasesProperty = "databases";

		#endregion
		
		// This is set internally in the static GetConfig method.
		internal ICountryManager CountryManager { get; set; }

        /// <summary>
        /// Gets the user configuration.
        /// </summary>
        /// <param name="configSectionName">Name of the configuration section (from external config file).</param>
        /// <param name="countryManager">The country manager.</param>
        /// <returns></returns>
        public static UserConfigurationSection GetConfig(string configSectionName, ICountryManager countryManager)
		{
			var config = ConfigurationSystem.GetUserConfiguration();
			var configSettings = (UserConfigurationSection)config.GetSection(configSectionName);

			// As in the system section, a missing section is created and registered so a later
			// save adds it to the file.
			if (configSettings == null)
			{
				configSettings = new UserConfigurationSection();
				config.Sections.Add(configSectionName, configSettings);
			}

			// CountryManager is not persisted, so it must be attached on every load; elements read
			// from the file get it in the loop below, and new ones get it through
			// AddDatabaseConfiguration.
			configSettings.CountryManager = countryManager;

			foreach (DatabaseConfigurationElement dbConfigElement in configSettings.Databases)
				dbConfigElement.CountryManager = countryManager;

			return configSettings;
		}

		#region Configuration Properties

		/// <summary>
		/// Gets the databases.
		/// </summary>
		/// <value>
		/// The configured databases.
		/// </value>
		[ConfigurationProperty(DatabasesProperty, IsRequired = false, IsKey = false, IsDefaultCollection = true)]
		internal DatabaseConfigurationCollection Databases
		{
			get { return (DatabaseConfigurationCollection)base[DatabasesProperty]; }
			set { base[DatabasesProperty] = value; }
		}
		#endregion

		/// <summary>
		/// Converts the internal configuration element to a user configuration DTO object.
		/// </summary>
		/// <returns></returns>
		public UserConfiguration ToUserConfiguration()
		{
			return new UserConfiguration()
			{
				Databases = Databases.ToDatabaseConfigurationList()
			};
		}

		/// <summary>
		/// Adds a database configuration to the Databases collection.
		/// </summary>
		/// <param name="databaseConfiguration">The database configuration.</param>
		public void AddDatabaseConfiguration(DatabaseConfiguration databaseConfiguration)
		{
			// The element takes the country manager set by GetConfig; a section created without
			// GetConfig would pass null here.
			var databaseElement = new DatabaseConfigurationElement(databaseConfiguration, CountryManager);
			this.Databases.Add(databaseElement);
		}

		/// <summary>
		/// Removes the database configuration.
		/// </summary>
		/// <param name="databaseConfigurationKey">The database configuration key.</param>
		public void RemoveDatabaseConfiguration(string databaseConfigurationKey)
		{
			// A key that is not in the collection changes nothing.
			this.Databases.Remove(databaseConfigurationKey);
		}

		/// <summary>
		/// Saves this instance.
		/// </summary>
		public void Save()
		{
			// Changes stay in memory until this writes the whole user configuration file that
			// holds this section.
			ConfigurationSystem.Save(this);
		}

		/// <summary>
		/// Accepts any unrecognized attribute encountered during deserialization.
		/// </summary>
		/// <param name="name">The name of the unrecognized attribute.</param>
		/// <param name="value">The value of the unrecognized attribute.</param>
		/// <returns>
		/// true if the unrecognized attribute was deserialized; otherwise, false.
		/// </returns>
		/// <exception cref="T:System.Configuration.ConfigurationErrorsException">
		/// An element is present multiple times and cannot be overridden.-or- An attempt was made to lock an attribute on an element.-or-The attribute is unrecognized, or not valid in this position.-or-The <see cref="T:System.Configuration.ConfigurationElement"/> object is read only.
		/// </exception>
		protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
		{
			// Returning true ignores unknown attributes so the load does not throw on them.
			return true;
		}
	}
}
