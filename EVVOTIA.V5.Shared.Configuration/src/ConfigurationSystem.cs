using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVVOTIA.V5.Shared.Configuration
{
    using Configuration = global::System.Configuration.Configuration;

    /// <summary>
    /// Holds the system and user configurations opened from files named in the main config's
    /// appSettings; the static constructor loads from the executable's config.
    /// </summary>
    public static class ConfigurationSystem
    {
        #region Variables

        private static Configuration _systemConfigInstance;

        private static Configuration _userConfigInstance;

        private static readonly List<WeakReference<Configuration>> _openedConfigurations = new List<WeakReference<Configuration>>();

        #endregion

        #region Constructors

        static ConfigurationSystem()
        {
            LoadDefault();
        }

        #endregion

        #region Methods

        public static Configuration GetSystemConfiguration()
        {
            return _systemConfigInstance;
        }

        public static Configuration GetUserConfiguration()
        {
            return _userConfigInstance;
        }

        public static void LoadDefault()
        {
            Load(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None));
        }

        public static void Load(string configFilename)
        {
            Load(OpenConfig(configFilename));
        }

        /// <summary>
        /// A configuration with no file leaves both instances as they were, which is null on first
        /// load.
        /// </summary>
        internal static void Load(Configuration configuration)
        {
            if (configuration.HasFile)
            {
                string configDirectory = Path.GetDirectoryName(configuration.FilePath);

                // Each child falls back to the main configuration when its key or file is missing,
                // so both getters can return the same object.
                _systemConfigInstance = OpenChildConfig(configuration, "EVVOTIA.System.Config", true, configDirectory);
                _userConfigInstance = OpenChildConfig(configuration, "EVVOTIA.User.Config", false, configDirectory);
            }
        }

        /// <summary>
        /// Reopens from disk so later reads and saves see changes made by other processes; the
        /// system file is skipped when only the user one is asked for.
        /// </summary>
        public static void Refresh(bool onlyUserConfiguration)
        {
            if (!onlyUserConfiguration && _systemConfigInstance != null && _systemConfigInstance.HasFile)
            {
                _systemConfigInstance = OpenConfig(_systemConfigInstance.FilePath);
            }

            if (_userConfigInstance != null && _userConfigInstance.HasFile)
            {
                _userConfigInstance = OpenConfig(_userConfigInstance.FilePath);
            }
        }

        /// <summary>
        /// Access to the given configuration section, after calling RefreshSection on the configuration manager.  
        /// If we do not find the section, we create a new instance and add it to the configuration prior to returning.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="configuration"></param>
        /// <param name="sectionName"></param>
        /// <returns></returns>
        public static T GetSection<T>(this Configuration configuration, string sectionName)
            where T : ConfigurationSection, new()
        {
            T section = null;
            try
            {
                // Drops the cached copy so a value changed on disk is read again.
                ConfigurationManager.RefreshSection(sectionName);
                section = (T)configuration.GetSection(sectionName);
            }
            catch (ConfigurationErrorsException)
            {
                Refresh(configuration.FilePath == _userConfigInstance.FilePath);
                // After the reload, any path other than the user file is treated as the system
                // file.
                var activeConfiguration = configuration.FilePath == _userConfigInstance.FilePath ? _userConfigInstance : _systemConfigInstance;
                section = (T)activeConfiguration.GetSection(sectionName);
            }

            if (section == null)
            {
                section = new T();
                configuration.Sections.Add(sectionName, section);
            }

            return section;
        }

        /// <summary>
        /// If the section has a CurrentConfiguration, then save it.
        /// <exception cref="ConfigurationErrorsException">
        /// If the save fails because the section has already been modified on disk, we refresh, clone the section and then resave.
        /// </exception>
        /// </summary>
        /// <param name="configurationSection"></param>
        public static void Save(this ConfigurationSection configurationSection)
        {
            var currentConfiguration = configurationSection.CurrentConfigurationOf();
            if (currentConfiguration == null)
            {
                return;
            }

            try
            {
                currentConfiguration.SaveWhole();
            }
            catch (ConfigurationErrorsException)
            {
                Refresh(currentConfiguration.FilePath == _userConfigInstance.FilePath);
                var activeConfiguration = currentConfiguration.FilePath == _userConfigInstance.FilePath ? _userConfigInstance : _systemConfigInstance;
                var clonedSection = ConfigurationCloner.CloneSection(configurationSection);
                if (clonedSection != null)
                {
                    activeConfiguration.Sections.Remove(configurationSection.SectionInformation.Name);
                    activeConfiguration.Sections.Add(configurationSection.SectionInformation.Name, clonedSection);
                    activeConfiguration.SaveWhole();

                    // Points the final refresh at the copy that was actually written.
                    configurationSection = clonedSection;
                }
            }

            ConfigurationManager.RefreshSection(configurationSection.SectionInformation.Name);
        }

        /// <summary>
        /// The configuration that holds the section (ConfigurationElement.CurrentConfiguration, which
        /// Mono lacks): a loaded one, or one that a refresh has since replaced; null for a section
        /// that none of them holds. Only the section's own name is asked for where it has one (a
        /// section added in code has none): Mono saves each section a configuration was asked for from
        /// the instance it made, which holds nothing of handler or ignored sections (log4net, runtime).
        /// </summary>
        internal static Configuration CurrentConfigurationOf(this ConfigurationSection configurationSection)
        {
            string sectionName = configurationSection.SectionInformation.Name;
            Configuration opened;
            lock (_openedConfigurations)
            {
                _openedConfigurations.RemoveAll(reference => !reference.TryGetTarget(out opened));
            }

            var configurations = new[] { _userConfigInstance, _systemConfigInstance }
                .Concat(_openedConfigurations.ToArray().Select(reference => reference.TryGetTarget(out opened) ? opened : null));
            foreach (var configuration in configurations.Where(c => c != null))
            {
                foreach (string name in string.IsNullOrEmpty(sectionName) ? configuration.Sections.Keys.Cast<string>() : new[] { sectionName })
                {
                    ConfigurationSection held;
                    try
                    {
                        held = configuration.Sections[name];
                    }
                    catch (ConfigurationErrorsException)
                    {
                        // A section that cannot be read has no instance, so it is not the one looked for.
                        continue;
                    }

                    if (held == configurationSection)
                    {
                        return configuration;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Saves the configuration with every section it holds: Mono writes of the sections it has read
        /// only the values the save mode asks for (Full: all), and drops the dllmaps of the file, which
        /// are put back.
        /// </summary>
        internal static void SaveWhole(this Configuration configuration)
        {
            string dllmaps = File.Exists(configuration.FilePath) ? string.Concat(Regex.Matches(File.ReadAllText(configuration.FilePath), "<dllmap [^>]*>")
                .Cast<Match>().Select(m => "  " + m.Value + Environment.NewLine)) : "";
            configuration.Save(ConfigurationSaveMode.Full);
            string saved = File.ReadAllText(configuration.FilePath);
            if (dllmaps.Length > 0 && !saved.Contains("<dllmap "))
            {
                File.WriteAllText(configuration.FilePath, saved.Replace("</configuration>", Environment.NewLine + dllmaps + "</configuration>"));
            }
        }

        #endregion

        #region Private Methods

        private static Configuration OpenConfig(string configFilename)
        {
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = Environment.ExpandEnvironmentVariables(configFilename) }, ConfigurationUserLevel.None);
            lock (_openedConfigurations)
            {
                _openedConfigurations.Add(new WeakReference<Configuration>(configuration));
            }
            return configuration;
        }

        /// <summary>
        /// When the file may be absent (user settings), the opened configuration is returned even
        /// without a file so it can be created on save; otherwise the file name alone is retried
        /// next to the main config.
        /// </summary>
        private static Configuration OpenChildConfig(Configuration parentConfig, string appSettingsKey, bool fileShouldExist,
            string parentConfigDirectory = "")
        {
            Configuration childConfig = null;
            KeyValueConfigurationElement childConfigKeyValue = parentConfig.AppSettings.Settings[appSettingsKey];

            if (childConfigKeyValue != null)
            {
                string childConfigPath = childConfigKeyValue.Value;
                childConfig = OpenConfig(childConfigPath);

                if (!fileShouldExist)
                {
                    return childConfig;
                }

                if (!childConfig.HasFile && !string.IsNullOrEmpty(parentConfigDirectory))
                {
                    childConfigPath = Path.Combine(parentConfigDirectory, Path.GetFileName(childConfigPath));
                    childConfig = OpenConfig(childConfigPath);
                }
            }

            if (childConfig == null || !childConfig.HasFile)
            {
                return parentConfig;
            }

            return childConfig;
        }

        #endregion
    }
}
