/*
 * Maps the monitor service's configuration section onto typed properties. Each key name is held in
 * a constant that both the ConfigurationProperty attribute and the indexer lookups use. Getters
 * mostly read through GetValue, which converts the stored value to the property type and returns a
 * per-getter fallback when reading or converting throws. Setters write straight into the element
 * indexer with no conversion. NotificationConsent and InstallationId have no ConfigurationProperty
 * attribute, and InstallationId has no setter.
 */
using log4net;
using System;
using System.Configuration;
using System.Reflection;

namespace EVVOTIA.V5.V5Monitor.Service.Configuration
{
	public class V5MonitorConfigurationSection : ConfigurationSection
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// A getter, its setter and its attribute must all use the same constant, or the read and
		/// the write hit different keys.
		/// </summary>
		private const string ShowTimeProperty = "showTime";
		private const string PopupLicenceNotificationProperty = "popupLicenceNotification";
		private const string PopupDataUpdateNotificationProperty = "popupDataUpdateNotification";
		private const string PopupQuickUpdateNotificationProperty = "popupQuickUpdateNotification";
        private const string PopupSystemNotificationProperty = "popupSystemNotification";
		private const string PopupWLTPNotificationProperty = "popupWLTPNotification";
        private const string PopupLicensedProcedureNotificationProperty = "popupLicensedProcedureNotification";
		private const string PopupV5UpdateNotificationProperty = "popupV5UpdateNotification";
		private const string ValidateTimeProperty = "validateTime";
		private const string LastValidationProperty = "lastValidation";
		private const string KeepNotificationsProperty = "keepNotifications";
		private const string CheckForV5UpdatesProperty = "checkForV5Updates";
		private const string RelayNotificationsProperty = "relayNotifications";
		private const string RelayServerProperty = "relayServer";
		private const string RelayPortProperty = "relayPort";
		private const string RelayRetryIntervalProperty = "relayRetryInterval";
		private const string RelayLicenceNotificationProperty = "relayLicenceNotification";
		private const string RelayDataUpdateNotificationProperty = "relayDataUpdateNotification";
		private const string RelayQuickUpdateNotificationProperty = "relayQuickUpdateNotification";
        private const string RelaySystemNotificationProperty = "relaySystemNotification";
		private const string RelayWLTPNotificationProperty = "relayWLTPNotification";
		private const string RelayLicensedProcedureNotificationProperty = "relayLicensedProcedureNotification";
		private const string RelayV5UpdateNotificationProperty = "relayV5UpdateNotification";
		private const string IsAdminProperty = "isAdmin";
		private const string NotificationConsentProperty = "NOTIFICATIONCONSENT";
		private const string InstallationIdProperty = "InstallationId";

		/// <summary>
		/// The attribute default and the GetValue fallback are both 10000, so an absent key and an
		/// unconvertible value read the same.
		/// </summary>
		[ConfigurationProperty(ShowTimeProperty, DefaultValue = 10000)]
		public int ShowTime
		{
			get { return GetValue(ShowTimeProperty,10000); }
			set { this[ShowTimeProperty] = value; }
		}

		[ConfigurationProperty(PopupLicenceNotificationProperty, DefaultValue = true)]
		public bool PopupLicenceNotification
		{
			get { return GetValue(PopupLicenceNotificationProperty,true); }
			set { this[PopupLicenceNotificationProperty] = value; }
		}

		[ConfigurationProperty(PopupDataUpdateNotificationProperty, DefaultValue = true)]
		public bool PopupDataUpdateNotification
		{
			get { return GetValue(PopupDataUpdateNotificationProperty,true); }
			set { this[PopupDataUpdateNotificationProperty] = value; }
		}

		[ConfigurationProperty(PopupQuickUpdateNotificationProperty, DefaultValue = false)]
		public bool PopupQuickUpdateNotification
		{
			get { return GetValue(PopupQuickUpdateNotificationProperty,false); }
			set { this[PopupQuickUpdateNotificationProperty] = value; }
		}

        [ConfigurationProperty(PopupSystemNotificationProperty, DefaultValue = true)]
		public bool PopupSystemNotification
		{
            get { return GetValue(PopupSystemNotificationProperty, true); }
            set { this[PopupSystemNotificationProperty] = value; }
		}

		/// <summary>
		/// The attribute default is false, but the GetValue fallback is true. An absent key yields
		/// the attribute default false, so true is returned only when reading or converting throws.
		/// </summary>
		[ConfigurationProperty(PopupWLTPNotificationProperty, DefaultValue = false)]
		public bool PopupWLTPNotification
		{
			get { return GetValue(PopupWLTPNotificationProperty,true); }
			set { this[PopupWLTPNotificationProperty] = value; }
		}

        [ConfigurationProperty(PopupLicensedProcedureNotificationProperty, DefaultValue = false)]
        public bool PopupLicensedProcedureNotification
        {
            // Uses the same split as PopupWLTPNotification: the attribute default is false, and
            // the fallback true applies only when GetValue throws.
            get { return GetValue(PopupLicensedProcedureNotificationProperty, true); }
            set { this[PopupLicensedProcedureNotificationProperty] = value; }
        }

		[ConfigurationProperty(PopupV5UpdateNotificationProperty, DefaultValue = false)]
		public bool PopupV5UpdateNotification
		{
			// Uses the same split again: an absent key reads false, and true is returned only if
			// GetValue throws.
			get { return GetValue(PopupV5UpdateNotificationProperty,true); }
			set { this[PopupV5UpdateNotificationProperty] = value; }
		}

		[ConfigurationProperty(ValidateTimeProperty, DefaultValue = "00:00")]
		public string ValidateTime
		{
			// The attribute default is the text 00:00. A string converts to string unchanged, so
			// the fallback 00::00 is only returned if the indexer throws.
			get { return GetValue(ValidateTimeProperty,"00::00"); }
			set { this[ValidateTimeProperty] = value; }
		}

		[ConfigurationProperty(LastValidationProperty, IsRequired = false)]
		public string LastValidation
		{
			// Bypasses GetValue: the indexer result is cast straight to string, so a failure
			// reaches the caller instead of becoming a default.
			get { return (string)this[LastValidationProperty]; }
			set { this[LastValidationProperty] = value; }
		}

		[ConfigurationProperty(KeepNotificationsProperty, DefaultValue = "3 months")]
		public string KeepNotifications
		{
			// Stored and returned as free text such as 3 months; nothing here parses it into a
			// duration.
			get { return GetValue(KeepNotificationsProperty,"3 months"); }
			set { this[KeepNotificationsProperty] = value; }
		}

		[ConfigurationProperty(CheckForV5UpdatesProperty, DefaultValue = true)]
		public bool CheckForV5Updates
		{
			get { return GetValue(CheckForV5UpdatesProperty, true); }
			set { this[CheckForV5UpdatesProperty] = value; }
		}

		[ConfigurationProperty(RelayNotificationsProperty, IsRequired = false)]
		public bool RelayNotifications
		{
			// Declared with IsRequired false and no DefaultValue. The GetValue fallback false
			// covers a null, unreadable or unconvertible value, because converting null to bool
			// throws inside GetValue.
			get { return GetValue(RelayNotificationsProperty,false); }
			set { this[RelayNotificationsProperty] = value; }
		}

		[ConfigurationProperty(RelayServerProperty, IsRequired = false)]
		public string RelayServer
		{
			// Cast directly like LastValidation, so a missing server name is not replaced by any
			// fallback here.
			get { return (string)this[RelayServerProperty]; }
			set { this[RelayServerProperty] = value; }
		}

		[ConfigurationProperty(RelayPortProperty, DefaultValue = 10117)]
		public int RelayPort
		{
			// Port 10117 is used both as the attribute default and as the GetValue fallback.
			get { return GetValue(RelayPortProperty,10117); }
			set { this[RelayPortProperty] = value; }
		}

		[ConfigurationProperty(RelayRetryIntervalProperty, DefaultValue = 5)]
		public int RetryInterval
		{
			// Exposed as RetryInterval but stored under the relayRetryInterval key, with 5 as both
			// the default and the fallback.
			get { return GetValue(RelayRetryIntervalProperty, 5); }
			set { this[RelayRetryIntervalProperty] = value; }
		}

		[ConfigurationProperty(RelayLicenceNotificationProperty, IsRequired = false)]
		public bool RelayLicenceNotification
		{
			// Like every relay flag here, a value that is null or fails conversion reads as false.
			get { return GetValue(RelayLicenceNotificationProperty,false); }
			set { this[RelayLicenceNotificationProperty] = value; }
		}

		[ConfigurationProperty(RelayDataUpdateNotificationProperty, IsRequired = false)]
		public bool RelayDataUpdateNotification
		{
			get { return GetValue(RelayDataUpdateNotificationProperty,false); }
			set { this[RelayDataUpdateNotificationProperty] = value; }
		}

		[ConfigurationProperty(RelayQuickUpdateNotificationProperty, IsRequired = false)]
		public bool RelayQuickUpdateNotification
		{
			get { return GetValue(RelayQuickUpdateNotificationProperty,false); }
			set { this[RelayQuickUpdateNotificationProperty] = value; }
		}

		[ConfigurationProperty(RelaySystemNotificationProperty, IsRequired = false)]
		public bool RelaySystemNotification
		{
            get { return GetValue(RelaySystemNotificationProperty, false); }
            set { this[RelaySystemNotificationProperty] = value; }
		}

		[ConfigurationProperty(RelayWLTPNotificationProperty, IsRequired = false)]
		public bool RelayWLTPNotification
		{
			get { return GetValue(RelayWLTPNotificationProperty,false); }
			set { this[RelayWLTPNotificationProperty] = value; }
		}

        [ConfigurationProperty(RelayLicensedProcedureNotificationProperty, IsRequired = false)]
        public bool RelayLicensedProcedureNotification
        {
            get { return GetValue(RelayLicensedProcedureNotificationProperty, false); }
            set { this[RelayLicensedProcedureNotificationProperty] = value; }
        }

		[ConfigurationProperty(RelayV5UpdateNotificationProperty, IsRequired = false)]
		public bool RelayV5UpdateNotification
		{
			get { return GetValue(RelayV5UpdateNotificationProperty,false); }
			set { this[RelayV5UpdateNotificationProperty] = value; }
		}

		[ConfigurationProperty(IsAdminProperty, IsRequired = false)]
		public bool IsAdmin
		{
			// Reads false unless the stored value converts to true; a null or unconvertible value
			// also gives false.
			get { return GetValue(IsAdminProperty, false); }
			set { this[IsAdminProperty] = value; }
		}

		public bool? NotificationConsent
		{
			// GetValue converts to the underlying bool. A null, unreadable or unconvertible value
			// makes the conversion or lookup throw, so the result is null, which callers can tell
			// apart from an explicit false.
			get { return GetValue<bool?>(NotificationConsentProperty); }
			set { this[NotificationConsentProperty] = value; }
		}

		public string InstallationId
		{
			get
			{
				// Read-only and cast directly, so a non-string value or an indexer exception
				// reaches the caller rather than a default.
				return (string)this[InstallationIdProperty];
			}
		}

		/// <summary>
		/// Reads the raw value through the indexer and converts it to T. Any exception from the
		/// lookup or the conversion is swallowed and defaultValue is returned. For example, raw
		/// text abc read as int throws FormatException, and ShowTime then returns 10000. A null raw
		/// value throws for value-type targets, so it also yields defaultValue. For a string
		/// target, though, null comes back as null, not as the fallback.
		/// </summary>
		private T GetValue<T>(string propertyName, T defaultValue = default(T))
		{
            try { 
                object val = this[propertyName];
                // Convert.ChangeType handles "true" to bool and "10" to int. Nullable<T> targets
                // are converted to their underlying type first.
                return (T)Convert.ChangeType(val, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
            catch (Exception)
            {
            }

            return defaultValue;
		}
	}
}
