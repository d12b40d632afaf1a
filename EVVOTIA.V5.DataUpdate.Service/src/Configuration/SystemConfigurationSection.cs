namespace EVVOTIA.V5.DataUpdate.Service.Configuration
{
	using EVVOTIA.V5.DataUpdate.Shared;
	using EVVOTIA.V5.Shared.Model.Proxy;
	using EVVOTIA.V5.Shared.Configuration;
    using EVVOTIA.V5.Shared.Settings;
    using System.Configuration;
    using System.IO;
	using System.Reflection;

    /// <summary>
    /// Represents the EVVOTIA data update system configuration section within a configuration file.
    /// </summary>
    public class SystemConfigurationSection : ConfigurationSection
    {
		#region Property names

		private const string RemoteStatusFileNameProperty = "remoteStatusFileName";
		private const string RemoteStatusPathProperty = "remoteStatusPath";
		private const string RemoteServerUserNameProperty = "remoteServerUserName";
		private const string RemoteServerPasswordProperty = "remoteServerPassword";
		private const string RemoteServerPollingIntervalProperty = "remoteServerPollingInterval";
		private const string RemoteServerAuthenticationSchemeProperty = "remoteServerAuthenticationScheme";
		private const string DatabaseDownloadDirectoryProperty = "databaseDownloadDirectory";
		private const string UpdatesDownloadDirectoryProperty = "updatesDownloadDirectory";
		private const string UpdatesInstallDirectoryProperty = "updatesInstallDirectory";
		private const string ReplaceRemoteStatusUpdatePathProperty = "replaceRemoteStatusUpdatePath";
		private const string DatabaseInstallTimeoutSecondsProperty = "databaseInstallTimeoutSeconds";
        private const string DatabasePremarkTimeoutSecondsProperty = "databasePremarkTimeoutSeconds";
        private const string ArchiveMaintenanceJobScheduleProperty = "archiveMaintenanceJobSchedule";
		private const string LicenceJobScheduleProperty = "licenceJobSchedule";
		private const string ArchiveDeleteDayThresholdProperty = "archiveDeleteDayThreshold";
		private const string ServiceEnabledProperty = "serviceEnabled";
        private const string DatabaseUserDataDirectoryProperty = "databaseUserDataDirectory";
        private const string DatabaseUserDataBackUpDirectoryProperty = "databaseUserDataBackUpDirectory";
        private const string BackUpQueriesProperty = "backUpQueries";
        private const string BackUpSegmentsProperty = "backUpSegments";
        private const string BackUpUDVsProperty = "backUpUDVs";
        private const string OfflineModeProperty = "offlineMode";

        #endregion

        /// <summary>
        /// Gets the system configuration.
        /// </summary>
        /// <param name="configSectionName">Name of the configuration section (in the external configuration file).</param>
        /// <returns></returns>
        public static SystemConfigurationSection GetConfig(string configSectionName)
		{
			// Both sections live in the same user configuration returned here, and each Save
			// writes that whole file.
			var config = ConfigurationSystem.GetUserConfiguration();
			var configSettings = (SystemConfigurationSection)config.GetSection(configSectionName);

			// If the section is missing from the file it is created empty and registered, so
			// callers always get an instance and the next save writes the section out.
			if (configSettings == null)
			{
				configSettings = new SystemConfigurationSection();
				config.Sections.Add(configSectionName, configSettings);
			}

			return configSettings;
		}

		#region Configuration Properties

		/// <summary>
		/// Gets the remote status file name.
		/// </summary>
		/// <value>
		/// The remote status file name.
		/// </value>
		[ConfigurationProperty(RemoteStatusFileNameProperty, IsRequired = true)]
		public string RemoteStatusFileName
		{
			get { return (string)base[RemoteStatusFileNameProperty]; }
			set { base[RemoteStatusFileNameProperty] = value; }
		}

		/// <summary>
		/// Gets the remote path.
		/// </summary>
		/// <value>
		/// The remote status path.
		/// </value>
		[ConfigurationProperty(RemoteStatusPathProperty, IsRequired = true)]
		public string RemoteStatusPath
		{
			get { return (string)base[RemoteStatusPathProperty]; }
			set { base[RemoteStatusPathProperty] = value; }
		}

		/// <summary>
		/// Gets the name of the remote server user.
		/// </summary>
		/// <value>
		/// The name of the remote server user.
		/// </value>
		[ConfigurationProperty(RemoteServerUserNameProperty, IsRequired = false)]
		public string RemoteServerUserName
		{
			// The stored attribute holds the encrypted form; the getter decrypts and the setter
			// encrypts, so callers only see plain text.
			get { return Encryption.Decrypt((string)base[RemoteServerUserNameProperty]); }
			set { base[RemoteServerUserNameProperty] = Encryption.Encrypt(value); }
		}

		/// <summary>
		/// Gets the remote server user password.
		/// </summary>
		/// <value>
		/// The remote server user password.
		/// </value>
		[ConfigurationProperty(RemoteServerPasswordProperty, IsRequired = false)]
		public string RemoteServerPassword
		{
			get { return Encryption.Decrypt((string)base[RemoteServerPasswordProperty]); }
			set { base[RemoteServerPasswordProperty] = Encryption.Encrypt(value); }
		}

		/// <summary>
		/// Gets the remote server polling interval.
		/// </summary>
		/// <value>
		/// The remote server polling interval.
		/// </value>
		[ConfigurationProperty(RemoteServerPollingIntervalProperty, IsRequired = false, DefaultValue = 10)]
		public int RemoteServerPollingInterval
		{
			get { return (int)base[RemoteServerPollingIntervalProperty]; }
			set { base[RemoteServerPollingIntervalProperty] = value; }
		}

		/// <summary>
		/// Gets the remote server authentication scheme.
		/// </summary>
		/// <value>
		/// The remote server authentication scheme.
		/// </value>
		[ConfigurationProperty(RemoteServerAuthenticationSchemeProperty, IsRequired = false, DefaultValue = AuthenticationScheme.Ntlm)]
		public AuthenticationScheme RemoteServerAuthenticationScheme
		{
			get { return (AuthenticationScheme)base[RemoteServerAuthenticationSchemeProperty]; }
			set { base[RemoteServerAuthenticationSchemeProperty] = value; }
		}

		/// <summary>
		/// Gets the database download directory.
		/// </summary>
		/// <value>
		/// The database download directory.
		/// </value>
		[ConfigurationProperty(DatabaseDownloadDirectoryProperty, IsRequired = true)]
		public string DatabaseDownloadDirectory
		{
			// Environment variables are expanded on read but the raw value is stored on write, so
			// a value saved from a read stores the expanded path, not the variable.
			get { return System.Environment.ExpandEnvironmentVariables((string)base[DatabaseDownloadDirectoryProperty]); }
			set { base[DatabaseDownloadDirectoryProperty] = value; }
		}

		/// <summary>
		/// Gets the updates download directory.
		/// </summary>
		/// <value>
		/// The updates download directory.
		/// </value>
		[ConfigurationProperty(UpdatesDownloadDirectoryProperty, IsRequired = true)]
		public string UpdatesDownloadDirectory
		{
			get { return System.Environment.ExpandEnvironmentVariables((string)base[UpdatesDownloadDirectoryProperty]); }
			set { base[UpdatesDownloadDirectoryProperty] = value; }
		}

		/// <summary>
		/// Gets the updates install directory.
		/// </summary>
		/// <value>
		/// The updates install directory.
		/// </value>
		[ConfigurationProperty(UpdatesInstallDirectoryProperty, IsRequired = true)]
		public string UpdatesInstallDirectory
		{
			get { return System.Environment.ExpandEnvironmentVariables((string)base[UpdatesInstallDirectoryProperty]); }
			set { base[UpdatesInstallDirectoryProperty] = value; }
		}

		/// <summary>
		/// Gets the replace remote status update path.
		/// </summary>
		/// <value>
		/// The replace remote status update path.
		/// </value>
		[ConfigurationProperty(ReplaceRemoteStatusUpdatePathProperty, IsRequired = false)]
		public string ReplaceRemoteStatusUpdatePath
		{
			get { return (string)base[ReplaceRemoteStatusUpdatePathProperty]; }
			set { base[ReplaceRemoteStatusUpdatePathProperty] = value; }
		}

		/// <summary>
		/// Gets the database installation timeout (seconds).
		/// </summary>
		/// <value>
		/// The database installation timeout (seconds).
		/// </value>
		[ConfigurationProperty(DatabaseInstallTimeoutSecondsProperty, IsRequired = false, DefaultValue = 21600)]
		public int DatabaseInstallTimeoutSeconds
		{
			get { return (int)base[DatabaseInstallTimeoutSecondsProperty]; }
			set { base[DatabaseInstallTimeoutSecondsProperty] = value; }
		}

		/// <summary>
		/// Gets the database premark timeout (seconds).
		/// </summary>
		/// <value>
		/// The database premark timeout (seconds).
		/// </value>
		[ConfigurationProperty(DatabasePremarkTimeoutSecondsProperty, IsRequired = false, DefaultValue = 43200)]
		public int DatabasePremarkTimeoutSeconds
		{
			get { return (int)base[DatabasePremarkTimeoutSecondsProperty]; }
			set { base[DatabasePremarkTimeoutSecondsProperty] = value; }
		}

		/// <summary>
		/// Gets the archive maintenance job schedule.
		/// </summary>
		/// <value>
		/// The archive maintenance job schedule.
		/// </value>
		[ConfigurationProperty(ArchiveMaintenanceJobScheduleProperty, IsRequired = false, DefaultValue = "0 0 12 * * ?")]
		public string ArchiveMaintenanceJobSchedule
		{
			get { return (string)base[ArchiveMaintenanceJobScheduleProperty]; }
			set { base[ArchiveMaintenanceJobScheduleProperty] = value; }
		}

		/// <summary>
		/// Gets the licence job schedule.
		/// </summary>
		/// <value>
		/// The licence job schedule.
		/// </value>
		[ConfigurationProperty(LicenceJobScheduleProperty, IsRequired = false, DefaultValue = "0 0 0 ? * * *")]
		public string LicenceJobSchedule
		{
			get { return (string)base[LicenceJobScheduleProperty]; }
			set { base[LicenceJobScheduleProperty] = value; }
		}

		/// <summary>
		/// Gets the archive delete day threshold.
		/// </summary>
		/// <value>
		/// The archive delete day threshold.
		/// </value>
		[ConfigurationProperty(ArchiveDeleteDayThresholdProperty, IsRequired = false, DefaultValue = 60)]
		public int ArchiveDeleteDayThreshold
		{
			get { return (int)base[ArchiveDeleteDayThresholdProperty]; }
			set { base[ArchiveDeleteDayThresholdProperty] = value; }
		}

		/// <summary>
		/// Gets or sets the service enabled setting
		/// </summary>
		/// <value>
		/// The service enabled setting
		/// </value>
		[ConfigurationProperty(ServiceEnabledProperty, IsRequired = false, DefaultValue = true)]
		public bool ServiceEnabled
		{
			get { return (bool)base[ServiceEnabledProperty]; }
			set { base[ServiceEnabledProperty] = value; }
		}

		#endregion

        #region FIN-6182

        /// <summary>
        /// Gets the database userdata directory.
        /// </summary>
        /// <value>
        /// The database customer userdata directory.
        /// </value>
        [ConfigurationProperty(DatabaseUserDataDirectoryProperty, IsRequired = true)]
        public string DatabaseUserDataDirectory
        {
            get { return System.Environment.ExpandEnvironmentVariables((string)base[DatabaseUserDataDirectoryProperty]); }
            set { base[DatabaseUserDataDirectoryProperty] = value; }
        }

        /// <summary>
        /// Gets the database userdata backup directory.
        /// </summary>
        /// <value>
        /// The database customer userdata backup directory.
        /// </value>
        /// <remarks>
        /// The userdata backup directory is hidden by default.
        /// </remarks>
        [ConfigurationProperty(DatabaseUserDataBackUpDirectoryProperty, DefaultValue = @"%PROGRAMDATA%\EVVOTIA\UserDataBackUp", IsRequired = false)]
        public string DatabaseUserDataBackUpDirectory
        {
            get { return System.Environment.ExpandEnvironmentVariables((string)base[DatabaseUserDataBackUpDirectoryProperty]); }
            set { base[DatabaseUserDataBackUpDirectoryProperty] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether scratchpad queries should be backed up during update.
        /// </summary>
        /// <value>
        ///   <c>true</c> if scratchpad queries should be backed up during update; otherwise, <c>false</c>.
        /// </value>
        [ConfigurationProperty(BackUpQueriesProperty, IsRequired = false, DefaultValue = true)]
        public bool BackUpQueries
        {
            get { return (bool)base[BackUpQueriesProperty]; }
            set { base[BackUpQueriesProperty] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether segments should be backed up during update.
        /// </summary>
        /// <value>
        ///   <c>true</c> if segments should be backed up during update; otherwise, <c>false</c>.
        /// </value>
        [ConfigurationProperty(BackUpSegmentsProperty, IsRequired = false, DefaultValue = true)]
        public bool BackUpSegments
        {
            get { return (bool)base[BackUpSegmentsProperty]; }
            set { base[BackUpSegmentsProperty] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UDVs should be backed up during update.
        /// </summary>
        /// <value>
        ///   <c>true</c> if UDVs should be backed up during update; otherwise, <c>false</c>.
        /// </value>
        [ConfigurationProperty(BackUpUDVsProperty, IsRequired = false, DefaultValue = true)]
        public bool BackUpUDVs
        {
            get { return (bool)base[BackUpUDVsProperty]; }
            set { base[BackUpUDVsProperty] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Cloud systems should be allowed to download updates (and installed later when connected again).
        /// </summary>
        /// <value>
        ///   <c>true</c> if Cloud systems should not allow download/installation; otherwise, <c>false</c>.
        /// </value>
        [ConfigurationProperty(OfflineModeProperty, IsRequired = false, DefaultValue = false)]
        public bool OfflineMode
        {
            get { return (bool)base[OfflineModeProperty]; }
            set { base[OfflineModeProperty] = value; }
        }
        #endregion

        /// <summary>
        /// Converts the internal configuration element to a system configuration DTO object.
        /// </summary>
        /// <returns></returns>
		public SystemConfiguration ToSystemConfiguration()
		{
			// CodeBase is a file URI; converting it through Uri gives a local path, whose folder
			// is the assembly's own directory.
			var asmCurrentFolder = Path.GetDirectoryName(new System.Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            // This provider is built but its result is not placed in the returned configuration.
            var evvotiaSettings = new EVVOTIASettingsProvider(asmCurrentFolder);

            // The proxy fields are left at their defaults here; ConfigurationManager fills them
            // from the user proxy store.
            return new SystemConfiguration()
			{
				RemoteStatusFileName = RemoteStatusFileName,
				RemoteStatusPath = RemoteStatusPath,
				RemoteServerUserName = RemoteServerUserName,
				RemoteServerPassword = RemoteServerPassword,
				RemoteServerPollingInterval = RemoteServerPollingInterval,
				RemoteServerAuthenticationScheme = RemoteServerAuthenticationScheme,
				DatabaseDownloadDirectory = DatabaseDownloadDirectory,
				UpdatesDownloadDirectory = UpdatesDownloadDirectory,
				UpdatesInstallDirectory = UpdatesInstallDirectory,
				ReplaceRemoteStatusUpdatePath = ReplaceRemoteStatusUpdatePath,
				DatabaseInstallTimeoutSeconds = DatabaseInstallTimeoutSeconds,
				DatabasePremarkTimeoutSeconds = DatabasePremarkTimeoutSeconds,
				ArchiveMaintenanceJobSchedule = ArchiveMaintenanceJobSchedule,
				LicenceJobSchedule = LicenceJobSchedule,
				ArchiveDeleteDayThreshold = ArchiveDeleteDayThreshold,
				ServiceEnabled = ServiceEnabled,
                // FIN-6182
                DatabaseUserDataDirectory = DatabaseUserDataDirectory,
                DatabaseUserDataBackUpDirectory = DatabaseUserDataBackUpDirectory,
                BackUpQueries = BackUpQueries,
                BackUpSegments = BackUpSegments,
                BackUpUDVs = BackUpUDVs,
                OfflineMode = OfflineMode
            };
		}

		/// <summary>
		/// Saves the specified system configuration model.
		/// </summary>
		/// <param name="systemConfig">The system configuration DTO.</param>
		public void Save(SystemConfiguration systemConfig)
		{
			// Proxy fields in systemConfig are not written to this section; ConfigurationManager
			// saves them to the user proxy store instead.
			RemoteStatusFileName = systemConfig.RemoteStatusFileName;
			RemoteStatusPath = systemConfig.RemoteStatusPath;
			RemoteServerUserName = systemConfig.RemoteServerUserName;
			RemoteServerPassword = systemConfig.RemoteServerPassword;
			RemoteServerPollingInterval = systemConfig.RemoteServerPollingInterval;
			RemoteServerAuthenticationScheme = systemConfig.RemoteServerAuthenticationScheme;
			DatabaseDownloadDirectory = systemConfig.DatabaseDownloadDirectory;
			UpdatesDownloadDirectory = systemConfig.UpdatesDownloadDirectory;
			UpdatesInstallDirectory = systemConfig.UpdatesInstallDirectory;
			ReplaceRemoteStatusUpdatePath = systemConfig.ReplaceRemoteStatusUpdatePath;
			DatabaseInstallTimeoutSeconds = systemConfig.DatabaseInstallTimeoutSeconds;
			DatabasePremarkTimeoutSeconds = systemConfig.DatabasePremarkTimeoutSeconds;
			ArchiveMaintenanceJobSchedule = systemConfig.ArchiveMaintenanceJobSchedule;
			LicenceJobSchedule = systemConfig.LicenceJobSchedule;
			ArchiveDeleteDayThreshold = systemConfig.ArchiveDeleteDayThreshold;
			ServiceEnabled = systemConfig.ServiceEnabled;
            // FIN-6182
            DatabaseUserDataDirectory = systemConfig.DatabaseUserDataDirectory;
            DatabaseUserDataBackUpDirectory = systemConfig.DatabaseUserDataBackUpDirectory;
            BackUpQueries = systemConfig.BackUpQueries;
            BackUpSegments = systemConfig.BackUpSegments;
            BackUpUDVs = systemConfig.BackUpUDVs;
            OfflineMode = systemConfig.OfflineMode;

            // This saves the whole user configuration file that holds this section (the one it was
            // read from, even after a refresh), including the user section and any pending changes.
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
			// Returning true ignores unknown attributes, so a file written with extra or older
			// attributes loads without a ConfigurationErrorsException.
			return true;
		}
	}
}
