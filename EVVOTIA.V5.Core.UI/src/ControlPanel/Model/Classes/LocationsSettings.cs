/*
 * Reads and writes the control panel's folder locations, user identity and statistics consent
 * through the settings provider kept by SettingsBase. LoadSettings fills the properties from user
 * settings, registry and system queries, and a data-update service config file. SaveSettings
 * writes back only part of them. InstallationDir, LogFilesDir, DBUserDataDir and VersionInfo are
 * only read. Both methods catch any exception, log it and return false, so callers must check the
 * result.
 */
using System;
using System.IO;
using log4net;

using EVVOTIA.V5.Shared.Settings;

using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;


namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
	class LocationsSettings : SettingsBase, ILocationsSettings
	{
		public LocationsSettings(IJATOSettingsProvider provider, bool excelRunning) : base(provider, excelRunning)
		{
		}

		public string InstallationDir { get; set; }

		public string DatabaseDir { get; set; }

		public string SupportFilesDir { get; set; }

		public string LogFilesDir { get; set; }

		public string WorkbooksDir { get; set; }

		public string ExcelDir { get; set; }
        
		public string DBUserDataDir { get; set; }
        
		public string VersionInfo { get; set; }
        
		public string UserName { get; set; }

		public string OrganisationName { get; set; }

		public string EmailAddress { get; set; }

		public bool IsStatsConsented { get; set; }

		protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public bool SaveSettings()
		{
			try
			{
				this.SaveUserSetting<string>("User", "EvvotiaWorkbookPath", this.WorkbooksDir);
				this.SaveUserSetting<string>("User", "DatabasePath", this.DatabaseDir);
				this.SaveUserSetting<string>("User", "SUPPORTFILESPATH", this.SupportFilesDir);
				// SupportFilesDir is stored under two sections so that both keys hold the same
				// folder.
				this.SaveUserSetting<string>("Value Analysis", "LocationOfSupportFiles", this.SupportFilesDir);
				// ExcelDir goes straight to the registry source, the same place LoadSettings
				// queries it from.
				this._settings.Set<String>(SourceSettings.Registry, "Configuration", "EXCELDIR", this.ExcelDir);
				// Name and organisation share one Description value joined by ';'. LoadSettings
				// splits it back apart.
				this.SaveUserSetting<string>("User", "Description", this.UserName + ";" + this.OrganisationName);
				this.SaveUserSetting<string>("Licence Control", "UserMail", this.EmailAddress);
				// The bool is stored as its text "True" or "False" and is read back as bool,
				// defaulting to false.
				this.SaveUserSetting<string>("Statistics", "SENDSTATS", this.IsStatsConsented.ToString());

				return true;
			}
			catch (Exception exc)
			{
				Log.Error("Error Saving Locations Settings Data", exc);
				return false;
			}
		}

		public bool LoadSettings()
		{
			try
			{
				// Taken from the provider, not from a user setting, so SaveSettings has nothing to
				// write for it.
				this.InstallationDir = this._settings.EvvotiaPath;
				this.WorkbooksDir = this.LoadUserSetting<string>("User", "EvvotiaWorkbookPath", null, true);
				this.DatabaseDir = this.LoadUserSetting<string>("User", "DatabasePath", null, true);
				// SupportFilesDir is the only location here that falls back to a non-null default.
				this.SupportFilesDir = this.LoadUserSetting<string>("User", "SUPPORTFILESPATH", this._settings.DefaultSupportFilesPath, true);
				// The ?? keeps null out of ExpandEnvironmentVariables, which throws on null.
				// Variables such as %TEMP% are expanded here.
				string logFileName = Environment.ExpandEnvironmentVariables(this._settings.Query<String>(SourceSettings.Registry, "Debug", "Filename", String.Empty) ?? String.Empty);
				// Keeps only the folder. For example, "C:\Logs\app.log" gives "C:\Logs", and an
				// empty name gives null.
				this.LogFilesDir = String.IsNullOrEmpty(logFileName) ? null : Path.GetDirectoryName(logFileName);
				this.ExcelDir = this._settings.Query<String>(SourceSettings.Registry, "Configuration", "EXCELDIR", null);

				string path = this._settings.GetDUUserPath();

				if (!String.IsNullOrEmpty(path))
				{
					string additionalDatabaseDir = this._settings.GetConfigSetting(Path.Combine(path, "EVVOTIA.V5.DataUpdate.Service.config"), @"//configuration/systemSettings", "databaseUserDataDirectory");
					// DBUserDataDir changes only when the config gives a non-empty folder that
					// exists. Otherwise it keeps its earlier value.
					if (!String.IsNullOrEmpty(additionalDatabaseDir) && Directory.Exists(additionalDatabaseDir))
						this.DBUserDataDir = additionalDatabaseDir;
				}

				string descirption = this.LoadUserSetting<string>("User", "Description", null, true) ?? String.Empty;
				// "A;B" gives UserName "A" and OrganisationName "B". With no ';', the organisation
				// is empty. Parts after the second are ignored.
				string[] descriptionParts = descirption.Split(';');
				this.UserName = descriptionParts[0];
				this.OrganisationName = descriptionParts.Length > 1 ? descriptionParts[1] : String.Empty;
				this.EmailAddress = this.LoadUserSetting<string>("Licence Control", "UserMail", null, true);
				this.VersionInfo = this._settings.Query<String>(SourceSettings.System, "Configuration", "Build", null);
				this.IsStatsConsented = this.LoadUserSetting<bool>("Statistics", "SENDSTATS", false, true);

				return true;
			}
			catch (Exception exc)
			{
				// Properties assigned before the exception keep their new values.
				Log.Error("Error Loading Locations Settings Data", exc);
				return false;
			}
		}
	}
}
