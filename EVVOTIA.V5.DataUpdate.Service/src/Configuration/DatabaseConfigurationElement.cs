/*
 * Maps one database entry of the service's configuration section to and from a
 * DatabaseConfiguration. Each setting is an XML attribute read through the ConfigurationElement
 * indexer, and the declared default applies when an attribute is absent; the download and install
 * schedules are nested group elements. Reading from the file uses the parameterless constructor,
 * while the other constructor copies an existing DatabaseConfiguration so it can be written back.
 * ToDatabaseConfiguration turns the stored values back into the model, with DatabaseInfo parsed
 * lazily from Id and cached.
 */
using System.Configuration;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.Shared.Model;

namespace EVVOTIA.V5.DataUpdate.Service.Configuration
{
    public class DatabaseConfigurationElement : ConfigurationElement
    {
        private const string IdProperty = "id";
        private const string PriorityProperty = "priority";
        private const string InstallTypeProperty = "installType";
        private const string UpdateTypeProperty = "updateType";
        private const string PremarkProperty = "premark";
        private const string ApplyVolumesUpdatesProperty = "applyVolumesUpdates";
        private const string MinimumVolumesResearchLevelProperty = "minimumVolumesResearchLevel";
        private const string ArchiveFilesProperty = "archiveFiles";
        private const string DescriptionProperty = "description";
        private const string DownloadScheduleProperty = "downloadSchedule";
        private const string InstallScheduleProperty = "installSchedule";

        /// <summary>
        /// Cache for the parsed database info; null means it is parsed again on the next read of
        /// DatabaseInfo.
        /// </summary>
        private DatabaseInfo _dbInfo;

        /// <summary>
        /// Passed to DatabaseInfo.Parse only at the first read of DatabaseInfo, so once a value is
        /// cached, assigning a different manager does not change it. The parameterless constructor
        /// leaves it null, so unless it is assigned first, Parse receives null.
        /// </summary>
        public ICountryManager CountryManager { get; set; }

        public DatabaseInfo DatabaseInfo
        {
            get
            {
                // Parsing happens once per Id, and the Description attribute is copied onto the
                // result at that moment, so later changes to Description do not reach the cached
                // object.
                if (_dbInfo == null)
                {
                    _dbInfo = DatabaseInfo.Parse(Id, CountryManager);
                    _dbInfo.Description = Description;
                }
                return _dbInfo;
            }
        }

        [ConfigurationProperty(IdProperty, IsRequired = true)]
        public string Id
        {
            get { return (string) this[IdProperty]; }
            set
            {
                this[IdProperty] = value;
                // Drops the cached info so the next DatabaseInfo read parses the new id.
                _dbInfo = null;
            }
        }

        /// <summary>
        /// When the attribute is missing, the getter returns the DefaultValue, here None; the other
        /// optional enum and bool settings below behave the same way with their own defaults.
        /// </summary>
        [ConfigurationProperty(PriorityProperty, IsRequired = false, DefaultValue = DatabaseConfiguration.InstallPriority.None)]
        public DatabaseConfiguration.InstallPriority Priority
        {
            get { return (DatabaseConfiguration.InstallPriority) this[PriorityProperty]; }
            set { this[PriorityProperty] = value; }
        }

        [ConfigurationProperty(InstallTypeProperty, IsRequired = false, DefaultValue = DatabaseConfiguration.DatabaseInstallType.Online)]
        public DatabaseConfiguration.DatabaseInstallType InstallType
        {
            get { return (DatabaseConfiguration.DatabaseInstallType) this[InstallTypeProperty]; }
            set { this[InstallTypeProperty] = value; }
        }

        [ConfigurationProperty(UpdateTypeProperty, IsRequired = false, DefaultValue = DatabaseConfiguration.DatabaseUpdateType.FullPackage)]
        public DatabaseConfiguration.DatabaseUpdateType UpdateType
        {
            get { return (DatabaseConfiguration.DatabaseUpdateType) this[UpdateTypeProperty]; }
            set { this[UpdateTypeProperty] = value; }
        }

        [ConfigurationProperty(PremarkProperty, IsRequired = false, DefaultValue = false)]
        public bool Premark
        {
            get { return (bool) this[PremarkProperty]; }
            set { this[PremarkProperty] = value; }
        }

        [ConfigurationProperty(ApplyVolumesUpdatesProperty, IsRequired = false, DefaultValue = false)]
        public bool ApplyVolumesUpdates
        {
            get { return (bool) this[ApplyVolumesUpdatesProperty]; }
            set { this[ApplyVolumesUpdatesProperty] = value; }
        }

        [ConfigurationProperty(MinimumVolumesResearchLevelProperty, IsRequired = false, DefaultValue = DatabaseConfiguration.VolumesResearchLevel.None)]
        public DatabaseConfiguration.VolumesResearchLevel MinimumVolumesResearchLevel
        {
            get { return (DatabaseConfiguration.VolumesResearchLevel) this[MinimumVolumesResearchLevelProperty]; }
            set { this[MinimumVolumesResearchLevelProperty] = value; }
        }

        [ConfigurationProperty(ArchiveFilesProperty, IsRequired = false, DefaultValue = false)]
        public bool ArchiveFiles
        {
            get { return (bool) this[ArchiveFilesProperty]; }
            set { this[ArchiveFilesProperty] = value; }
        }

        [ConfigurationProperty(DescriptionProperty, IsRequired = false)]
        public string Description
        {
            get { return (string) this[DescriptionProperty]; }
            set { this[DescriptionProperty] = value; }
        }

        [ConfigurationProperty(DownloadScheduleProperty, IsRequired = false, IsKey = false, IsDefaultCollection = true)]
        internal ScheduleGroupConfigurationElement DownloadSchedule
        {
            get { return (ScheduleGroupConfigurationElement) this[DownloadScheduleProperty]; }
            set { this[DownloadScheduleProperty] = value; }
        }

        [ConfigurationProperty(InstallScheduleProperty, IsRequired = false, IsKey = false, IsDefaultCollection = true)]
        internal ScheduleGroupConfigurationElement InstallSchedule
        {
            get { return (ScheduleGroupConfigurationElement) this[InstallScheduleProperty]; }
            set { this[InstallScheduleProperty] = value; }
        }

        /// <summary>
        /// Used by the configuration system when it reads elements from the file; no values and no
        /// CountryManager are set here.
        /// </summary>
        public DatabaseConfigurationElement()
        {
        }

        /// <summary>
        /// Copies a model object into attribute values so the element can be saved. Description is
        /// written only when the source has a DatabaseInfo with a non-empty description; otherwise
        /// the attribute stays unset. Both schedule groups are always created, even when a source
        /// schedule is null, in which case the group constructor keeps its defaults.
        /// </summary>
        public DatabaseConfigurationElement(DatabaseConfiguration databaseConfig, ICountryManager countryManager)
        {
            // Setting Id also clears the cache, so a later DatabaseInfo read parses this id again
            // rather than reusing databaseConfig.DatabaseInfo.
            Id = databaseConfig.Id;
            InstallType = databaseConfig.InstallType;
            UpdateType = databaseConfig.UpdateType;
            Priority = databaseConfig.Priority;
            Premark = databaseConfig.Premark;
            ApplyVolumesUpdates = databaseConfig.ApplyVolumesUpdates;
            MinimumVolumesResearchLevel = databaseConfig.MinimumVolumesResearchLevel;
            ArchiveFiles = databaseConfig.ArchiveFiles;
            if (databaseConfig.DatabaseInfo != null)
            {
                if (!string.IsNullOrEmpty(databaseConfig.DatabaseInfo.Description))
                {
                    Description = databaseConfig.DatabaseInfo.Description;
                }
            }
            InstallSchedule = new ScheduleGroupConfigurationElement(databaseConfig.InstallSchedule);
            DownloadSchedule = new ScheduleGroupConfigurationElement(databaseConfig.DownloadSchedule);
            CountryManager = countryManager;
        }

        /// <summary>
        /// Builds a new model object from the current attribute values. Reading DatabaseInfo here
        /// triggers the lazy parse with CountryManager if nothing is cached yet, and each schedule
        /// group is converted into its own ScheduleConfiguration.
        /// </summary>
        public DatabaseConfiguration ToDatabaseConfiguration()
        {
            return new DatabaseConfiguration
            {
                Id = Id,
                DatabaseInfo = DatabaseInfo,
                InstallType = InstallType,
                UpdateType = UpdateType,
                Priority = Priority,
                Premark = Premark,
                ApplyVolumesUpdates = ApplyVolumesUpdates,
                MinimumVolumesResearchLevel = MinimumVolumesResearchLevel,
                ArchiveFiles = ArchiveFiles,
                InstallSchedule = InstallSchedule.ToScheduleConfiguration(),
                DownloadSchedule = DownloadSchedule.ToScheduleConfiguration()
            };
        }

        /// <summary>
        /// Returning true marks any unknown attribute as handled, so extra attributes on the
        /// element are ignored instead of making the load fail.
        /// </summary>
        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            return true;
        }
    }
}
